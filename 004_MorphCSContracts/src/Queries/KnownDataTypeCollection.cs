using System;
using System.Collections.Generic;

namespace Morph.CSContracts.Queries
{
    /// <summary>
    /// The database types of the columns and calculated fields of a query model, by name, as they
    /// were last read from the database.
    /// </summary>
    public class KnownDataTypeCollection : Dictionary<string, DbColumnType>
    {
        public KnownDataTypeCollection()
            : base(StringComparer.Ordinal)
        {
        }

        public KnownDataTypeCollection(IDictionary<string, DbColumnType> types)
            : base(types, StringComparer.Ordinal)
        {
        }

        public KnownDataTypeCollection Clone()
        {
            return new KnownDataTypeCollection(this);
        }
    }
}
