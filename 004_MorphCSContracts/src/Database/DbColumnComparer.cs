/*
 * Lets sets and dictionaries treat two columns as the same when their names match, ignoring
 * everything else about the columns.
 */
using Serilog;
using System.Collections.Generic;

namespace Morph.CSContracts.Database;
public class DbColumnComparer : IEqualityComparer<DbColumn>
{
    public DbColumnComparer()
    {}

    public bool Equals(DbColumn x, DbColumn y)
    {
        // A null on either side counts as unequal, even when both are null.
        if(x == null || y == null)
        {
            return false;
        }
        else if (x.Name == y.Name)
        {
            return true;
        }
        else
        {
            return false;
        }

    }

    public int GetHashCode(DbColumn obj)
    {
        // A null Name hashes to 0, and equal names give equal hashes, as Equals needs.
        return obj.Name?.GetHashCode() ?? 0;
    }
}
