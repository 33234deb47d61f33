namespace Sage.Business.CRE.ElectronicFundsTransfer
{
    /// <summary>
    /// The fields of the "A" header record in record order. The widths add up to 1464.
    /// </summary>
    public enum eFileHeader
    {
        LogicalRecordTypeID,        // 1
        LogicalRecordCount,         // 9
        OriginatorsID,              // 10
        FileCreationNumber,         // 4
        CreationDate,               // 6
        DestinationDataCentre,      // 5
        ReservedCustomer,           // 20
        CurrencyCodeIdentifier,     // 3
        Filler                      // 1406
    }

    public class FileHeaderMap : RecordMap
    {
        public void SetData(eFileHeader field, string value)
        {
            Fields[field] = value;
        }
    }
}
