using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.DataConnectors.SqlDialectsType;
using System;

namespace Morph.CSContracts.Database.SqlDialects
{
    /// <summary>
    /// Factory class responsible for instantiating database-specific SQL dialect implementations
    /// based on the provided <see cref="DataConnectorBase"/> instance. Acts as a central entry point
    /// for obtaining the correct <see cref="SqlDialectBase"/> implementation used during SQL generation
    /// and execution for various database connectors (e.g., SQL Server, Sqlite, ODBC, BigQuery).
    /// </summary>
    public static class SqlDialectsFactory
    {
        /// <summary>
        /// Creates an instance of the appropriate <see cref="SqlDialectBase"/> implementation
        /// corresponding to the specified <paramref name="connector"/> type.
        /// </summary>
        /// <param name="connector">
        /// The data connector for which to retrieve the SQL dialect. Supported types include:
        /// <list type="bullet">
        /// <item><description><see cref="SqlServerConnector"/></description></item>
        /// <item><description><see cref="SqliteDataConnector"/></description></item>
        /// <item><description><see cref="OdbcDataConnector"/> (dialect resolved via attached metadata)</description></item>
        /// <item><description><see cref="BigQueryDataConnector"/></description></item>
        /// </list>
        /// </param>
        /// <returns>
        /// An instance of <see cref="SqlDialectBase"/> representing the SQL dialect used by the specified connector.
        /// </returns>
        /// <exception cref="NotImplementedException">
        /// Thrown when the provided connector type is not supported by the factory.
        /// </exception>
        /// <remarks>
        /// This method centralizes the creation of SQL dialect implementations to ensure
        /// consistency across database connectors and to enable proper SQL translation and validation.
        /// </remarks>
        public static SqlDialectBase CreateSqlDialect(DataConnectorBase connector)
        {
            // Resolves the dialect type first and then builds a fresh instance, so every call
            // returns a new dialect object.
            return CreateSqlDialect(GetDialectType(connector));
        }

        private static Type GetDialectType(DataConnectorBase connector)
        {
            // Pattern cases are tried top to bottom, so the ODBC and BigQuery cases must stay
            // above the general DbDataConnectorBase case. A null connector matches no case.
            switch (connector)
            {
                case OdbcDataConnector odbcDataConnector:
                    // For ODBC the dialect is taken from the connector's own SqlDialectType, not
                    // from its class.
                    return odbcDataConnector.SqlDialectType.Type;

                case BigQueryDataConnector _:
                    return typeof(BigQueryDialect);

                case DbDataConnectorBase dbDataConnector:
                    var sqlDialect = SqlDialectTypesRegistry.GetByConnectorUnsafe(dbDataConnector);

                    if (sqlDialect != null) {
                        return sqlDialect.Type;
                    }

                    // A registry miss falls through to the NotImplementedException below.
                    break;
            }

            // Also reached for a null connector, where connector.GetType() throws
            // NullReferenceException before this message is built.
            throw new NotImplementedException($"Not implemented for: {connector.GetType()}");
        }

        /// <summary>
        /// Creates an instance of the appropriate <see cref="SqlDialectBase"/> implementation
        /// by class name.
        /// </summary>
        /// <param name="className">
        /// The name of the class of connector.
        /// </param>
        /// <returns>
        /// An instance of <see cref="SqlDialectBase"/> representing the SQL dialect used by the specified connector.
        /// </returns>
        /// <exception cref="NotImplementedException">
        /// Thrown when the provided connector class name is not supported by the factory.
        /// </exception>
        public static SqlDialectBase CreateSqlDialectByClassName(string className)
        {
            // The Unsafe lookup reports a miss as null, which is turned into
            // NotImplementedException here.
            var dialect = SqlDialectTypesRegistry.GetByClassNameUnsafe(className);

            if (dialect == null) {
                throw new NotImplementedException("Not implemented for connector's class: " + className);
            }

            return CreateSqlDialect(dialect.Type);
        }

        /// <summary>
        /// Creates an instance of the appropriate <see cref="SqlDialectBase"/> implementation
        /// by display name.
        /// </summary>
        /// <param name="displayName">
        /// Display name of SQL dialect defined by DisplayNameAttribute.
        /// </param>
        /// <returns>
        /// An instance of <see cref="SqlDialectBase"/> representing the SQL dialect used by the specified connector.
        /// </returns>
        /// <exception cref="NotImplementedException">
        /// Thrown when the provided connector display name is not supported by the factory.
        /// </exception>
        public static SqlDialectBase CreateSqlDialectByDisplayName(string displayName)
        {
            var dialect = SqlDialectTypesRegistry.GetByDisplayNameUnsafe(displayName);

            if (dialect == null) {
                throw new NotImplementedException("Not implemented for connector's display name: " + displayName);
            }

            return CreateSqlDialect(dialect.Type);
        }

        private static SqlDialectBase CreateSqlDialect(Type type)
        {
            // The dialect type needs a public parameterless constructor, otherwise
            // Activator.CreateInstance throws MissingMethodException.
            return (SqlDialectBase)Activator.CreateInstance(type);
        }
    }
}
