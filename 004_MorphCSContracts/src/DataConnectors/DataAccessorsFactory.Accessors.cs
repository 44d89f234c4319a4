// The dialect and data reader factory of DataAccessorsFactory.cs of the first commit, moved here unchanged
// (another version: it asks the connector for its dialect and reader - DbDataConnectorBase.CreateSqlDialect,
// SqlDialect and CreateReader stand nowhere - on the older Morph.CSContracts.DataConnectors.SqlDialects and
// DataReaders, and its display-name lookup builds "<name>SqlDialect" names that no dialect has). The same members
// are built in 005 Morph/CSContracts/DataConnectors/DataAccessorsFactory.cs, on SqlDialectsFactory and DataReadersFactory.
using Morph.Converters;
using Morph.CSContracts.DataConnectors.DataReaders;
using Morph.CSContracts.DataConnectors.DataWriters;
using Morph.CSContracts.DataConnectors.SqlDialects;
using System;

namespace Morph.CSContracts.DataConnectors
{
    public static partial class DataAccessorsFactory
    {
        #region SQL dialects factory

        public static SqlDialectBase CreateSqlDialect(DbDataConnectorBase connector)
        {
            return connector.CreateSqlDialect();
        }

        public static SqlDialectBase CreateSqlDialectByClassName(string className)
        {
            // className must be a full type name in this assembly with a public parameterless
            // constructor; a failed cast throws InvalidCastException.
            var dialect = Activator.CreateInstance(typeof(DataAccessorsFactory).Assembly.FullName, className);
            return (SqlDialectBase)dialect.Unwrap();
        }

        public static SqlDialectBase CreateSqlDialectByDisplayName(string displayName)
        {
            // Appends "SqlDialect" to the display name, e.g. "BigQuery" resolves
            // "BigQuerySqlDialect".
            var dialect = Activator.CreateInstance(typeof(DataAccessorsFactory).Assembly.FullName, displayName + "SqlDialect");
            return (SqlDialectBase)dialect.Unwrap();
        }

        #endregion

        #region Data readers factory

        public static DataReaderBase CreateReader(DbDataConnectorBase connector)
        {
            return connector.CreateReader(connector.SqlDialect);
        }

        public static DataReaderBase CreateReader(DbDataConnectorBase connector,
                                                  SqlDialectBase sqlDialect)
        {
            // A null dialect falls back to the connector's own dialect.
            return connector.CreateReader(sqlDialect ?? connector.SqlDialect);
        }

        #endregion
    }
}
