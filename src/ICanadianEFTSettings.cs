using System.Runtime.InteropServices;

namespace Sage.Business.CRE.CommFinInterfaces
{
    /// <summary>
    /// The company's EFT settings, which the host program implements and hands in through
    /// CanadianEFT.SetEFTSettings. Load reads them afresh.
    /// </summary>
    [ComVisible(true)]
    public interface ICanadianEFTSettings
    {
        void Load();
        string CompanyName { get; }
        string OriginatorsID { get; }
        uint DestinationDataCentre { get; }
        uint ReturnsInstitutionID { get; }
        uint ReturnsBranchRoutingNumber { get; }
        string ReturnsAccountNumber { get; }
        uint SettlementInstitutionID { get; }
        uint SettlementBranchRoutingNumber { get; }
        int SettlementAccountNumber { get; }
        bool IncludeItemTrace { get; }
        bool IncludeOptionalHardReturn { get; }
        ushort DefaultTransactionType { get; }
    }
}
