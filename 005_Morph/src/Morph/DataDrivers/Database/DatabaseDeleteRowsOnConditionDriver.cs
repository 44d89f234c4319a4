using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Database;
using Morph.CSContracts.Database.SqlDialects;
using Morph.CSContracts.Parameters;
using Morph.DataDrivers.Database.DataReaders;
using Morph.DataDrivers.Database.Helpers;
using System;
using System.Collections.Concurrent;
using System.Data.Common;
using System.Linq;
using System.Threading;

namespace Morph.DataDrivers.Database
{
	// Deletes rows from a database table.
	public class DatabaseDeleteRowsOnConditionDriver
	{
		readonly DbDataConnectorBase connector;
		readonly DataReaderBase dataReader;
		readonly SqlDialectBase dialect;
		readonly CancellationToken cancellationToken;

		/// <summary>
		/// Constructs a new DatabaseDeleteRowsOnConditionDriver object.
		/// </summary>
		/// <param name="dataReader">Instance of DataReaderBase, derived from DataReaderBase.</param>
		/// <param name="token">Cancellation token.</param>
		public DatabaseDeleteRowsOnConditionDriver(DataReaderBase dataReader, CancellationToken token)
		{
			// Both the connector and the dialect are taken from the reader, so a null reader has
			// to be rejected before either is read.
			if(dataReader == null)
				throw new ArgumentNullException("dataReader");
			this.dataReader = dataReader;
			this.connector = dataReader.Connector;
			this.dialect = dataReader.SqlDialect;
			this.cancellationToken = token;
		}

		/// <summary>
		/// Returns connector for the associated database.
		/// </summary>
		public DbDataConnectorBase Connector
		{
			get { return connector; }
		}

		/// <summary>
		/// Returns instance of DataReaderBase, derived from DataReaderBase, for the associated database.
		/// </summary>
		public DataReaderBase DataReader
		{
			get { return dataReader; }
		}

		/// <summary>
		/// Returns SQL dialect.
		/// </summary>
		public SqlDialectBase SqlDialect {
			get { return dialect; }
		}

		/// <summary>
		/// Returns the cancellation token.
		/// </summary>
		public CancellationToken CancellationToken
		{
			get { return cancellationToken; }
		}

		/// <summary>
		/// Runs a DELETE ROWS FROM DB TABLE action.
		/// </summary>
		/// <param name="tran">An action.</param>
		public void RunDelete(DeleteDbRowsAction tran, ParameterCollection parameters, MetaDataset metaDataset)
		{
			CancellationToken.ThrowIfCancellationRequested();

			// These dialects are refused before any query work starts, so an unsupported target
			// fails without sending a command.
			DatabaseUtil.ForbidDialects(SqlDialect,
				typeof(AthenaDialect),
				typeof(DenodoDialect),
				typeof(HiveDialect),
				typeof(OtherSqlDialect)
			);

			int commandTimeout = Connector.CommandTimeout;
			// A custom SQL query (no query model) would produce the wrong command shape, so it is rejected before
			// preprocessing and delete-command generation.
			if(tran.Query.QueryType == SqlQueryType.CustomSql)
				throw new Exception("For a DELETE ROWS query, use DataQuery.ForDelete method (not ForSelect) to create input");
			// Preprocessing must come before generation, because the command is built from the
			// query model.
			DatabaseUtil.PreprocessQueryModel(DataReader, tran.Query, parameters, metaDataset, CancellationToken);
			string deleteCommand = SqlDialect.GenerateDeleteCommand(new SqlQueryModelWrapper(tran.Query.Model, parameters, metaDataset));
			// The delete runs with the connector's command timeout, and this method opens no
			// transaction of its own.
			DataReader.RunCommand(deleteCommand, commandTimeout, false, CancellationToken);
		}
	}
}
