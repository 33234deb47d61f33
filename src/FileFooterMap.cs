/*
 * Names the footer record's fields in the order in which the Assembler joins a FileFooterMap's
 * values, with each width as a comment, and lets a caller set each formatted value by field.
 */
namespace Sage.Business.CRE.ElectronicFundsTransfer
{
    /// <summary>
    /// The fields of the "Z" footer record in record order. The widths add up to 1464.
    /// </summary>
    public enum eFileFooter
    {
        LogicalRecordTypeID,                    // 1
        LogicalRecordCount,                     // 9
        OriginatorsControlData,                 // 14
        /// <summary>
        /// Summing the widths gives the offsets: the debit total starts at 24 (1+9+14), the credit
        /// total at 46 and the credit count at 60, where the writing tests read them.
        /// </summary>
        TotalValueOfDebitTransactions,          // 14
        TotalNumberOfDebitTransactions,         // 8
        TotalValueOfCreditTransactions,         // 14
        TotalNumberOfCreditTransactions,        // 8
        TotalValueOfErrorCorrectionsTypeE,      // 14
        TotalNumberOfErrorCorrectionsTypeE,     // 8
        TotalValueOfErrorCorrectionsTypeF,      // 14
        TotalNumberOfErrorCorrectionsTypeF,     // 8
        Filler                                  // 1352
    }

    public class FileFooterMap : RecordMap
    {
        public void SetData(eFileFooter field, string value)
        {
            // Every field must be set before assembly, since the Assembler looks up each one.
            Fields[field] = value;
        }
    }
}
