using System;
using System.Data;

namespace Morph.CSContracts.Util
{
    /// <summary>
    /// Base of the repositories kept in a SQLite file.
    /// </summary>
    public abstract class SqliteRepositoryBase
    {
        /// <summary>
        /// True when the reader's current result has a column of that name (compared without regard to case, as
        /// SQLite compares column names).
        /// </summary>
        public static bool HasColumn(IDataRecord reader, string columnName)
        {
            for (int i = 0; i < reader.FieldCount; i++)
            {
                if (string.Equals(reader.GetName(i), columnName, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
