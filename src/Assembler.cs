using System;
using System.Text;

namespace Sage.Business.CRE.ElectronicFundsTransfer
{
    /// <summary>
    /// Joins a record map into the record line of its type.
    /// </summary>
    public class Assembler
    {
        public enum eRecordType { FileHeader, FileFooter }

        /// <summary>
        /// The record as one string: the map's values in the field order of the record type's
        /// layout, with no line ending.
        /// </summary>
        public string GenerateRecordFile(eRecordType recordType, RecordMap map)
        {
            var layout = recordType == eRecordType.FileHeader ? typeof(eFileHeader) : typeof(eFileFooter);
            var record = new StringBuilder();
            foreach (Enum field in Enum.GetValues(layout))
            {
                record.Append(map.Fields[field]);
            }
            return record.ToString();
        }
    }
}
