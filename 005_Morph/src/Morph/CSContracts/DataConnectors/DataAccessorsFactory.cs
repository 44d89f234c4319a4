/*
 * Exposes one static entry point for creating SQL dialects, data readers and metadata readers from
 * a connector, a class name or a display name. Most methods pass straight through to
 * SqlDialectsFactory or DataReadersFactory. Only the two metadata-related methods choose an
 * implementation by the connector's runtime type.
 */
using System;
using Morph.CSContracts.Database.SqlDialects;
using Morph.DataDrivers.Database.DataReaders;
using Morph.DataServices.Aux;

namespace Morph.CSContracts.DataConnectors {
	public static partial class DataAccessorsFactory {
		public static SqlDialectBase CreateSqlDialect(DataConnectorBase connector) {
			return SqlDialectsFactory.CreateSqlDialect(connector);
		}

		public static SqlDialectBase CreateSqlDialectByClassName(string className) {
			return SqlDialectsFactory.CreateSqlDialectByClassName(className);
		}

		public static SqlDialectBase CreateSqlDialectByDisplayName(string displayName) {
			return SqlDialectsFactory.CreateSqlDialectByDisplayName(displayName);
		}

		public static DataReaderBase CreateReader(DbDataConnectorBase connector) {
			return DataReadersFactory.CreateReader(connector);
		}

		/// <summary>
		/// BigQuery connectors are tested first and get a dedicated reader. Any DbDataConnectorBase
		/// reuses the ordinary data reader, so that reader type also serves as the metadata reader.
		/// A null connector passes neither check and fails with a NullReferenceException on
		/// GetType.
		/// </summary>
		public static IMetadataReader CreateMetadataReader(DataConnectorBase connector) {
			if (connector is BigQueryDataConnector) return new BigQueryMetadataReader(connector as BigQueryDataConnector);
			if (connector is DbDataConnectorBase) return DataReadersFactory.CreateReader(connector as DbDataConnectorBase);
			throw new Exception("Unsupported data connector type: " + connector.GetType().FullName + ". Don't know what to do with this.");
		}

		/// <summary>
		/// Uses the same type dispatch as CreateMetadataReader, for connectors that expose schemas.
		/// </summary>
		public static ISchemasListReader CreateSchemasListReader(IDataConnectorWithSchemas connector) {
			if (connector is BigQueryDataConnector) return new BigQueryMetadataReader(connector as BigQueryDataConnector);
			if (connector is DbDataConnectorBase) return DataReadersFactory.CreateReader(connector as DbDataConnectorBase);
			throw new Exception("Unsupported data connector type: " + connector.GetType().FullName + ". Don't know what to do with this.");
		}

		public static DataReaderBase CreateReader(DbDataConnectorBase connector, SqlDialectBase sqlDialect) {
			return DataReadersFactory.CreateReader(connector, sqlDialect);
		}
	}
}
