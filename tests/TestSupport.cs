/*
 * Supplies what the tests share: settings that pass the company checks unless a test changes them,
 * and a base class that gives each test a fresh temporary company data folder through
 * COMPANY_DATA_FOLDER and deletes it afterwards.
 */
using System;
using System.IO;
using Sage.Business.CRE.CommFinInterfaces;
using Xunit;

// Every test points COMPANY_DATA_FOLDER, a process-wide setting, at a folder of its own.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EFTTests
{
    /// <summary>Valid settings, as the host would hand them in; a test changes what it needs.</summary>
    public class TestSettings : ICanadianEFTSettings
    {
        /// <summary>
        /// Load does nothing, so the values a test sets stay as they are.
        /// </summary>
        public void Load() { }
        public string CompanyName { get; set; } = "Maple Leaf Landscaping Ltd";
        public string OriginatorsID { get; set; } = "0123456789";
        public uint DestinationDataCentre { get; set; } = 86900;
        public uint ReturnsInstitutionID { get; set; }
        public uint ReturnsBranchRoutingNumber { get; set; }
        public string ReturnsAccountNumber { get; set; } = "";
        public uint SettlementInstitutionID { get; set; }
        public uint SettlementBranchRoutingNumber { get; set; }
        public int SettlementAccountNumber { get; set; }
        public bool IncludeItemTrace { get; set; }
        public bool IncludeOptionalHardReturn { get; set; }
        /// <summary>
        /// Detail records written with transaction type 0 carry this 200.
        /// </summary>
        public ushort DefaultTransactionType { get; set; } = 200;
    }

    public abstract class CompanyFolderTest : IDisposable
    {
        /// <summary>
        /// The initializer runs before the constructor body, so the folder exists when the variable
        /// is pointed at it. xUnit makes a new instance for each test, so each test gets its own
        /// folder.
        /// </summary>
        protected readonly string Folder = Directory.CreateTempSubdirectory("eft").FullName;

        protected CompanyFolderTest()
        {
            Environment.SetEnvironmentVariable("COMPANY_DATA_FOLDER", Folder);
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }
}
