using System;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Database.SqlDialects;
using Morph.CSContracts.DataConnectors.ODBC;
using Morph.CSContracts.DataConnectors.SqlDialectsType;
using Morph.DataDrivers.Database.DataReaders;
using Morph.Server.FSLogic.DbAccess.JournallerDb;
using Morph.Server.FSLogic.DbAccess.JournallerDb.Mappers;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Services
{
    /// <summary>
    /// Opens the journal databases: the internal SQLite file of the system folder, and an external
    /// database through an ODBC data source of the machine, which is taken only once a test record
    /// was written to it, read back and deleted again.
    /// </summary>
    public class JournalConfigurationService : IJournalConfigurationService
    {
        internal JournalDbSettings settings;

        public JournalConfigurationService(ISystemPathResolver systemPathResolver)
        {
            settings = new JournalDbSettings(systemPathResolver.EmbeddedJournalDbPath);
        }

        public JournalDbSettings DbSettings => settings;

        /// <summary>
        /// The ODBC data sources of the machine with the journal database type of their dialect
        /// (None where the journal has none), each name once. The types are those of
        /// JournalHelpers.ToJournalDbType (App/Connectors/JournalConfigurationService.cs, out: it
        /// also names the SQL Server dialect, which is not built here, so such a source has none).
        /// </summary>
        public Tuple<string, FSharpOption<JournalExternalDbType>>[] GetOdbcDataSources() =>
            OdbcDataSourceProvider.GetAllDataSources()
                .Select(dsn => Tuple.Create(dsn.Name, SqlDialectTypesRegistry.ResloveSqlDialectType(dsn)?.Type))
                .Select(dsn => Tuple.Create(dsn.Item1,
                    dsn.Item2 == typeof(PostgreSqlDialect) ? FSharpOption<JournalExternalDbType>.Some(JournalExternalDbType.PostgreSQL)
                    : dsn.Item2 == typeof(SQLiteDialect) ? FSharpOption<JournalExternalDbType>.Some(JournalExternalDbType.SQLite)
                    : null))
                .DistinctBy(dsn => dsn.Item1.ToLowerInvariant())
                .ToArray();

        public JournalExternalDbType[] GetSqlDialects() => Enum.GetValues<JournalExternalDbType>();

        public async Task<FSharpResult<IJournallerEventsRepository, ExceptionDispatchInfo>> ApplyJournalDbConfigurationAsync(CancellationToken cancellationToken, long verificationEventId, JournalDbOdbcSettings connectionSettings)
        {
            try
            {
                var repository = open(JournalDbConfiguration.NewExternal(connectionSettings), cancellationToken);
                await verifyJournalDbAsync(cancellationToken, verificationEventId, repository);
                return FSharpResult<IJournallerEventsRepository, ExceptionDispatchInfo>.NewOk(repository);
            }
            catch (Exception ex)
            {
                return FSharpResult<IJournallerEventsRepository, ExceptionDispatchInfo>.NewError(ExceptionDispatchInfo.Capture(ex));
            }
        }

        public async Task<JournalDbInitializationResult> InitializeJournalDbAsync(CancellationToken cancellationToken, long verificationEventId, JournalDbConfiguration journalConfiguration)
        {
            IJournallerEventsRepository internalJournal;
            try
            {
                internalJournal = open(JournalDbConfiguration.Internal, cancellationToken);
            }
            catch (Exception ex)
            {
                return JournalDbInitializationResult.NewInternalJournalError(ExceptionDispatchInfo.Capture(ex));
            }
            if (journalConfiguration is not JournalDbConfiguration.External external)
            {
                return JournalDbInitializationResult.NewSuccess(internalJournal, null);
            }
            var externalJournal = await ApplyJournalDbConfigurationAsync(cancellationToken, verificationEventId, external.Item);
            return externalJournal.IsError
                ? JournalDbInitializationResult.NewExternalJournalError(internalJournal, externalJournal.ErrorValue)
                : JournalDbInitializationResult.NewSuccess(internalJournal, FSharpOption<IJournallerEventsRepository>.Some(externalJournal.ResultValue));
        }

        /// <summary>
        /// Opens the journal database of the configuration, creating its table where it is missing.
        /// </summary>
        private JournallerRepository open(JournalDbConfiguration configuration, CancellationToken cancellationToken)
        {
            var connectorAndDialect = ConnectionHelpers.createConnectorAndDialect(settings, configuration);
            JournallerDbSchema.V1.CreateTablesIfNotExist(cancellationToken, settings, new SqlDataReader(connectorAndDialect.Item1, connectorAndDialect.Item2));
            return new JournallerRepository(connectorAndDialect.Item1, connectorAndDialect.Item2);
        }

        /// <summary>
        /// Writes a test record under the verification id, reads it back and deletes it; a step that
        /// fails throws.
        /// </summary>
        private static async Task verifyJournalDbAsync(CancellationToken cancellationToken, long verificationEventId, IJournallerEventsRepository repository)
        {
            var record = new JournalEventFullRecord(null,
                new EventMetadataSection(verificationEventId, "journal.verification", "journal.events", 1, DateTime.UtcNow),
                new SerializedInitiatorContextSection("System", "SystemModule", "Journal", null, "System", null),
                new SerializedEventSourceSection("System", string.Empty), null, null, null);
            var written = await repository.AddEventsAsync(cancellationToken, new[] { record });
            if (written is Helpers.UnitResult<JournalDbCommandError>.Failure writeFailure)
            {
                writeFailure.Item.Item.Throw();
            }
            var stored = await repository.GetEventByIdAsync(cancellationToken, JournalEventFullRecordMapper.Instance, verificationEventId);
            var deleted = await repository.DeleteEventByIdAsync(cancellationToken, verificationEventId);
            if (stored == null || stored.Value.EventMetadata.EventName != record.EventMetadata.EventName)
            {
                throw new Exception("Stored test record can't be retrieved");
            }
            if (deleted is Helpers.UnitResult<JournalDbCommandError>.Failure deleteFailure)
            {
                deleteFailure.Item.Item.Throw();
            }
        }
    }
}
