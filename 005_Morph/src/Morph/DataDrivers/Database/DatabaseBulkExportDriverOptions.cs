/*
 * Builds the settings for a bulk export to a database table and checks that the connector fits the
 * chosen database type. Both constructors validate their input and then call
 * EnsureConnectorMatchesDbType before assigning any field. That check asks GetConnectorDbType to
 * map the connector to a BulkExportDbType, first by its exact runtime type and then, for ODBC
 * connectors, by their SQL dialect. The first constructor derives the table name, the column
 * mappings and the SQL Server options from an export action; the second takes them directly from
 * the caller.
 */
using System;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Database;
using Morph.CSContracts.Database.SqlDialects;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.DataDrivers.Database
{
    public struct DatabaseBulkExportDriverOptions
    {
        public BulkExportDbType DbType;

        public DataConnectorBase Connector;

        public string TableName;

        public bool MapColumnNames;
        /// <summary>
        /// Holds the action's mappings only when MapColumnNames is true, and is null otherwise.
        /// </summary>
        public NamePairCollection ColumnMappings;

        /// <summary>
        /// Only the action constructor fills this, and only for the Sql type; the second
        /// constructor stores whatever the caller passes, including null.
        /// </summary>
        internal IBulkExportCustomOptions CustomOptions;
        public string CustomSql;

        public DatabaseBulkExportDriverOptions(BulkExportDbAction tran, FSharpChoice<DbDataConnectorBase, BigQueryDataConnector> connectorChoice, ParameterCollection parameters)
        {
            if (tran == null)
            {
                throw new ArgumentNullException(nameof(tran));
            }

            if (connectorChoice == null)
            {
                throw new ArgumentNullException(nameof(connectorChoice));
            }

            // The connector check below runs before any field is assigned, so a connector of the
            // wrong type throws before any options exist.
            var connector = DataConnectorHelpers.CollapseToConnector<DbDataConnectorBase, BigQueryDataConnector>(connectorChoice);

            EnsureConnectorMatchesDbType(connector, tran.DbType);

            this.DbType = tran.DbType;
            this.Connector = connector;
            // The table name comes from the action's text value, resolved with the parameters and
            // the action's first input.
            this.TableName = tran.TableName.GetTextValue(parameters, tran.FirstInput);
            this.MapColumnNames = tran.ColumnMappingMode == ExportDbColumnMappingMode.Explicit;
            this.ColumnMappings = MapColumnNames ? tran.ColumnMappings : null;
            // Only SQL Server exports get extra options, built from the same action; every other
            // database type leaves this null.
            this.CustomOptions = tran.DbType == BulkExportDbType.Sql
                ? new BulkExportSqlServerOptions(tran) as IBulkExportCustomOptions
                : null;

            // Neither constructor sets custom SQL, so it always starts as null.
            this.CustomSql = null;
        }

        /// <summary>
        /// Builds options with no column mapping and uses the table name exactly as given;
        /// customOptions is not checked and may be null.
        /// </summary>
        public DatabaseBulkExportDriverOptions(BulkExportDbType dbType,
            DataConnectorBase connector,
            string tableName,
            IBulkExportCustomOptions customOptions)
        {
            if (connector == null)
            {
                throw new ArgumentNullException(nameof(connector));
            }

            if (tableName == null)
            {
                throw new ArgumentNullException(nameof(tableName));
            }

            EnsureConnectorMatchesDbType(connector, dbType);

            this.DbType = dbType;
            this.Connector = connector;
            this.TableName = tableName;
            this.MapColumnNames = false;
            this.ColumnMappings = null;
            this.CustomOptions = customOptions;

            this.CustomSql = null;
        }

        /// <summary>
        /// Keys are exact runtime types, so a subclass of one of these connectors is not found
        /// here.
        /// </summary>
        private static Dictionary<Type, BulkExportDbType> ConnectorDbTypes = new Dictionary<Type, BulkExportDbType>(5)
        {
            { typeof(BigQueryDataConnector), BulkExportDbType.BigQuery },
            { typeof(OracleDataConnector), BulkExportDbType.Oracle },
            { typeof(PostgreSqlDataConnector), BulkExportDbType.PostgreSQL },
            { typeof(SnowflakeDataConnector), BulkExportDbType.Snowflake },
            { typeof(SqlDataConnector), BulkExportDbType.Sql }
        };

        private static Dictionary<Type, BulkExportDbType> DialectDbTypes = new Dictionary<Type, BulkExportDbType>(5)
        {
            { typeof(SnowflakeDialect), BulkExportDbType.Snowflake },
        };

        /// <summary>
        /// Example: an SqlDataConnector returns Sql, and an OdbcDataConnector whose dialect type is
        /// SnowflakeDialect returns Snowflake. An ODBC connector with any other dialect, or any
        /// unlisted connector, returns null.
        /// </summary>
        public static BulkExportDbType? GetConnectorDbType(DataConnectorBase connector)
        {
            var connectorType = connector.GetType();

            if (ConnectorDbTypes.ContainsKey(connector.GetType()))
            {
                return ConnectorDbTypes[connectorType];
            }

            if (connector is OdbcDataConnector odbcConnector)
            {
                var dialectType = odbcConnector.SqlDialectType.Type;
                if (DialectDbTypes.ContainsKey(dialectType))
                {
                    return DialectDbTypes[dialectType];
                }
            }

            return null;
        }

        public static bool IsConnectorSupported(DataConnectorBase connector)
        {
            return GetConnectorDbType(connector) != null;
        }

        /// <summary>
        /// An unsupported connector yields null, which never equals a dbType, so this always
        /// returns false for it.
        /// </summary>
        public static bool IsConnectorMatchesDbType(DataConnectorBase connector, BulkExportDbType dbType)
        {
            return GetConnectorDbType(connector) == dbType;
        }

        private static void EnsureConnectorMatchesDbType(DataConnectorBase connector, BulkExportDbType dbType)
        {
            if (!IsConnectorMatchesDbType(connector, dbType))
            {
                // For example, an SqlDataConnector checked against Oracle maps to Sql, which is
                // not Oracle, so construction stops here.
                throw new Exception($"{connector.DisplayName} connector doesn't match {dbType.GetEnumDescription()} bulk export driver");
            }
        }
    }
}
