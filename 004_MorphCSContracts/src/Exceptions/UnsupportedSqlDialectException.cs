using System;
using Morph.CSContracts.Database.SqlDialects;

namespace Morph.CSContracts.Exceptions
{
    /// <summary>
    /// Thrown when an operation is asked of a database whose SQL dialect it does not support.
    /// </summary>
    public class UnsupportedSqlDialectException : Exception
    {
        public UnsupportedSqlDialectException(SqlDialectBase dialect)
            : base($"This operation is not supported for {dialect?.GetDisplayName()} databases.")
        {
            Dialect = dialect;
        }

        /// <summary>The dialect that is not supported.</summary>
        public SqlDialectBase Dialect { get; }
    }
}
