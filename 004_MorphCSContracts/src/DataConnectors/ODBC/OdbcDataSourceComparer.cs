/*
 * Lets OdbcDataSource be used in sets and dictionaries by its five fields, hashing the same fields
 * IsEqual compares.
 */
using System;
using System.Collections.Generic;

namespace Morph.CSContracts.DataConnectors.ODBC
{
    public class OdbcDataSourceComparer : IEqualityComparer<OdbcDataSource>
    {
        public bool Equals(OdbcDataSource x, OdbcDataSource y)
        {
            // Two nulls count as unequal.
            return x != null && y != null && x.IsEqual(y);
        }

        public int GetHashCode(OdbcDataSource obj)
        {
            if (obj == null)
                return 0;

            return HashCode.Combine(obj.Type, obj.Name, obj.DriverName, obj.DllFileName, obj.DatabaseName);
        }
    }
}
