/*
 * Treats two tables as the same when both name and schema match, for use in hashed collections.
 */
using Serilog;
using System.Collections.Generic;

namespace Morph.CSContracts.Database;
public class DbTableComparer : IEqualityComparer<DbTable>
{
    public DbTableComparer()
    {}

    public bool Equals(DbTable x, DbTable y)
    {
        // A null on either side is never equal, even null against null.
        if(x == null || y == null)
        {
            return false;
        }
        else if (x.Name == y.Name && x.Schema == y.Schema)
        {
            return true;
        }
        else
        {
            return false;
        }

    }

    public int GetHashCode(DbTable obj)
    {
        // Hashes the same two values that Equals compares, so equal tables get equal hash codes.
        return System.HashCode.Combine(obj.Name, obj.Schema);
    }
}
