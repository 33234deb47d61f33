using System;
using System.Collections.Generic;

namespace Sage.Business.CRE.ElectronicFundsTransfer
{
    /// <summary>
    /// The field values of one fixed-width record, each already formatted to its width, kept by
    /// field until the Assembler joins them.
    /// </summary>
    public abstract class RecordMap
    {
        internal readonly Dictionary<Enum, string> Fields = new Dictionary<Enum, string>();
    }
}
