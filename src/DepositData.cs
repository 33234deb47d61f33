/*
 * Holds one pending C deposit record: three prefix strings and the list of segments that
 * CanadianEFT fills, up to six, and joins in field order. Every segment field is a preformatted
 * fixed-width string, and nothing here pads or validates it.
 */
using System.Collections.Generic;

namespace Sage.Business.CRE.ElectronicFundsTransfer
{
    public class DepositData
    {
        public DepositData()
        {
            
        }
        public string LogicalRecordTypeID { get; set; }
        public string LogicalRecordCount { get; set; }
        public string OriginationControlData { get; set; }
        /// <summary>
        /// Starts empty with each instance. The writer treats a null record or an empty list as the
        /// cue to begin a new record.
        /// </summary>
        public List<DepositDataSegment> DepositDataSegments = new List<DepositDataSegment>();

        /// <summary>
        /// A struct, so a segment is copied when it is added to the list; every field must be set
        /// before calling Add.
        /// </summary>
        public struct DepositDataSegment
        {
            public int LogicalRecordCount;
            public int SegmentID;
            public string TransactionType;
            public string Amount;
            public string DateFundsAvailable;
            public string InstitutionalID;
            public string PayeeAccountNumber;
            public string ItemTraceNumber;
            public string StoredTransactionType;
            public string OriginatorShortName;
            public string PayeeName;
            public string OriginatorLongName;
            public string OriginatorDirectClearerUserID;
            public string OriginatorCrossReferenceNumber;
            public string InstitutionalIDForReturns;
            public string AccountNumberForReturns;
            public string OriginatorSundryInformation;
            public string Filler;
            public string OriginatorDirectClearerSettlementCode;
            public string InvalidDataElementID;
        }
    }
}
