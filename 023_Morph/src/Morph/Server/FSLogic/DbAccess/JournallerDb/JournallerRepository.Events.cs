using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Database.SqlDialects;
using Morph.CSContracts.DataConnectors;
using Morph.Server.FSLogic.DbAccess.JournallerDb.Mappers;
using Morph.Server.FSLogic.Helpers;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.DbAccess.JournallerDb
{
    /// <summary>
    /// The journal's events table on one database (the server's own SQLite file or an external
    /// database): writes event records, reads and deletes them by id.
    /// </summary>
    public partial class JournallerRepository : IJournallerEventsRepository
    {
        /// <summary>The journal table ("journal table Actions").</summary>
        public const string EventsTableName = "Actions";

        internal DbDataConnectorBase connector;
        internal SqlDialectBase dialect;
        internal string dbTableName;
        internal string[] columnNames;
        internal string fullColumnsList;
        internal int fullColumnsNumber;
        internal bool isOdbcConnector;
        internal string parameterPlaceholder;

        public JournallerRepository(DbDataConnectorBase connector, SqlDialectBase dialect)
        {
            this.connector = connector;
            this.dialect = dialect;
            dbTableName = dialect.WrapName(EventsTableName);
            columnNames = JournalEventFullRecordMapper.GetEventsTableColumnNames();
            fullColumnsList = string.Join(", ", columnNames.Select(dialect.WrapName));
            fullColumnsNumber = columnNames.Length;
            isOdbcConnector = connector is OdbcDataConnector;
            // ODBC binds by position ("?"); the other drivers bind the dialect's numbered names.
            parameterPlaceholder = isOdbcConnector ? "?" : dialect.ParameterPlaceholderPrefix;
        }

        /// <summary>
        /// Builds the repository the journal configuration names (the internal SQLite file or the
        /// external database).
        /// </summary>
        public static JournallerRepository Create(JournalDbSettings settings, JournalDbConfiguration configuration)
        {
            var connectorAndDialect = ConnectionHelpers.createConnectorAndDialect(settings, configuration);
            return new JournallerRepository(connectorAndDialect.Item1, connectorAndDialect.Item2);
        }

        public async Task<UnitResult<JournalDbCommandError>> AddEventsAsync(CancellationToken cancellationToken, JournalEventFullRecord[] laterEvents)
        {
            // A dialect caps the parameters of one command (SQLite 999), so a long batch is written
            // in chunks of as many whole records as fit; the first failing chunk ends the write.
            var rowsPerCommand = Math.Max(1, dialect.MaxParametersPerCommand / fullColumnsNumber);
            if (laterEvents.Length <= rowsPerCommand)
            {
                return await ConnectionHelpers.executeNonQuery(cancellationToken, connector,
                    FSharpFunc<DbCommand, Unit>.FromConverter(command => { setParametrizedInsertCommand(command, laterEvents); return null; }));
            }
            foreach (var chunk in laterEvents.Chunk(rowsPerCommand))
            {
                var sql = dialect.GenerateParametrizedInsertCommand(dbTableName, fullColumnsList, chunk.Length, fullColumnsNumber, isOdbcConnector);
                var result = await ConnectionHelpers.executeNonQuery(cancellationToken, connector,
                    FSharpFunc<DbCommand, Unit>.FromConverter(command => { setChunkInsertCommand(command, sql, chunk); return null; }));
                if (result.IsFailure)
                {
                    return result;
                }
            }
            return UnitResult<JournalDbCommandError>.Success;
        }

        public Task<UnitResult<JournalDbCommandError>> DeleteEventByIdAsync(CancellationToken cancellationToken, long eventId)
        {
            return ConnectionHelpers.executeNonQuery(cancellationToken, connector,
                FSharpFunc<DbCommand, Unit>.FromConverter(command =>
                {
                    command.CommandText = $"DELETE FROM {dbTableName} WHERE {dialect.WrapName("id")} = {firstPlaceholder}";
                    new ParametersBuilder(command, parameterPlaceholder).AddLong(eventId);
                    return null;
                }));
        }

        public async Task<FSharpOption<T>> GetEventByIdAsync<T>(CancellationToken cancellationToken, IJournallerEventsMapper<T> mapper, long eventId)
        {
            using var connection = connector.CreateConnection();
            await connection.OpenAsync(cancellationToken);
            using var command = connection.CreateCommand();
            command.CommandTimeout = connector.SelectTimeout;
            command.CommandText = $"SELECT {mapper.ColumnList} FROM {dbTableName} WHERE {dialect.WrapName("id")} = {firstPlaceholder}";
            new ParametersBuilder(command, parameterPlaceholder).AddLong(eventId);
            using var reader = await command.ExecuteReaderAsync(cancellationToken);
            return await reader.ReadAsync(cancellationToken) ? FSharpOption<T>.Some(mapper.Map.Invoke(reader)) : null;
        }

        private string firstPlaceholder => isOdbcConnector ? "?" : dialect.ParameterPlaceholderPrefix + "1";
    }
}
