/*
 * Reads the host's company EFT settings from a text file of Name=value lines into the properties
 * exposed through ICanadianEFTSettings. Each name is matched to a property of this class by
 * reflection, and the text is converted to that property's type.
 */
using System;
using System.Globalization;
using System.IO;
using Sage.Business.CRE.CommFinInterfaces;

namespace CanadianEFTExample
{
    /// <summary>
    /// The host's company EFT settings, read from a file of Name=value lines, one a property,
    /// each time Load is called. A property with no line keeps its empty value.
    /// </summary>
    public class EFTSettings : ICanadianEFTSettings
    {
        private readonly string _fileName;

        public EFTSettings(string fileName)
        {
            _fileName = fileName;
        }

        public void Load()
        {
            // The whole file is read on each call, so edits are picked up. A property whose line
            // was removed keeps the value from the earlier call.
            foreach (var line in File.ReadAllLines(_fileName))
            {
                // The split is at the first '=', so a value may itself contain '='. Lines with
                // none, such as blank lines, are skipped.
                int equals = line.IndexOf('=');
                if (equals < 0)
                    continue;
                var property = GetType().GetProperty(line.Substring(0, equals).Trim());
                // Conversion uses the invariant culture, so "DestinationDataCentre = 86900" sets
                // the uint 86900 and "IncludeItemTrace=True" sets true.
                property.SetValue(this, Convert.ChangeType(line.Substring(equals + 1).Trim(), property.PropertyType, CultureInfo.InvariantCulture));
            }
        }

        public string CompanyName { get; private set; } = "";
        public string OriginatorsID { get; private set; } = "";
        public uint DestinationDataCentre { get; private set; }
        public uint ReturnsInstitutionID { get; private set; }
        public uint ReturnsBranchRoutingNumber { get; private set; }
        public string ReturnsAccountNumber { get; private set; } = "";
        public uint SettlementInstitutionID { get; private set; }
        public uint SettlementBranchRoutingNumber { get; private set; }
        public int SettlementAccountNumber { get; private set; }
        public bool IncludeItemTrace { get; private set; }
        public bool IncludeOptionalHardReturn { get; private set; }
        public ushort DefaultTransactionType { get; private set; }
    }
}
