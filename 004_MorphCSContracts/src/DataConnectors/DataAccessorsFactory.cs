using Morph.Converters;
using Morph.CSContracts.DataConnectors.DataReaders;
using Morph.CSContracts.DataConnectors.DataWriters;
using Morph.CSContracts.DataConnectors.SqlDialects;
using System;

namespace Morph.CSContracts.DataConnectors
{
    /// <summary>
    /// Static factory for SQL dialects and data readers, also holding the process-wide data types
    /// map.
    /// </summary>
    public static class DataAccessorsFactory
    {
        #region DataTypesMap
        private static bool _dataTypesMapStored = false;
        public static bool IsDataTypesMapStored => _dataTypesMapStored;
        private static void SetDataTypesMapStored(bool value) { _dataTypesMapStored = value; }
        private static DataTypesMap _dataTypesMap;

        /// <summary>
        /// Write-once: a second call throws even if the first stored null, so null is a valid
        /// stored value.
        /// </summary>
        public static void StoreDataTypesMap(DataTypesMap dataTypesMap = null)
        {
            if (IsDataTypesMapStored) { throw new Exception("Data types map already stored, cannot overwrite it!"); }

            _dataTypesMap = dataTypesMap;
            SetDataTypesMapStored(true);
        }

        /// <summary>
        /// Throws until StoreDataTypesMap has run; after that it may return null.
        /// </summary>
        public static DataTypesMap GetDataTypesMap()
        {
            if (!IsDataTypesMapStored) { throw new Exception("Data types map first needs to be stored, then can be read!"); }
            return _dataTypesMap;
        }
        #endregion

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
