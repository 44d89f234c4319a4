using System;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.DataDrivers.Database.DataReaders;
using Morph.Server.FSLogic.DbAccess.JournallerDb;
using Morph.Server.FSLogic.DbAccess.JournallerDb.Mappers;
using Morph.Server.FSLogic.Helpers;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.FSLogic.Services
{
    /// <summary>
    /// The actions journal. Events are queued and written in batches by one loop, to the external
    /// (ODBC) journal database where the settings name one and the licence allows it, else to the
    /// internal SQLite file of the system folder. The rules are those of App.Connectors.JournalWorkflow:
    /// a batch is written again until it is stored; a batch whose command cannot be made is
    /// discarded (logged); the external journal falls back to the internal one after too many failed
    /// writes, until a retry; an internal journal that cannot start stops the start.
    /// </summary>
    public class ActionsJournalService : IActionsJournalService
    {
        /// <summary>How long a batch that failed to be written waits before it is written again.</summary>
        internal TimeSpan retryInterval = TimeSpan.FromSeconds(10);

        /// <summary>How many failed writes in a row the external journal takes before the journal falls back.</summary>
        internal const int ExternalMaxRetryCount = 3;

        internal readonly IEventBusPipe pipe;
        private readonly JournalDbSettings settings;
        private readonly IActionJournalSettingsResolver settingsResolver;
        private readonly IServerFeaturesService serverFeaturesService;
        private readonly Channel<JournalEventFullRecord> queue = Channel.CreateUnbounded<JournalEventFullRecord>();

        private volatile IJournallerEventsRepository internalJournal;
        private volatile IJournallerEventsRepository externalJournal;
        private volatile ExceptionDispatchInfo[] internalJournalErrors = Array.Empty<ExceptionDispatchInfo>();
        private volatile ExceptionDispatchInfo[] externalJournalErrors = Array.Empty<ExceptionDispatchInfo>();
        private Task consumer;

        public ActionsJournalService(ISystemPathResolver systemPathResolver, IActionJournalSettingsResolver settingsResolver,
            IServerFeaturesService serverFeaturesService, IEventBusPipe<ActionsJournalService> pipe)
        {
            settings = new JournalDbSettings(systemPathResolver.EmbeddedJournalDbPath);
            this.settingsResolver = settingsResolver;
            this.serverFeaturesService = serverFeaturesService;
            this.pipe = pipe;
        }

        public async Task InitializeAsync(CancellationToken cancellationToken)
        {
            try
            {
                internalJournal = open(JournalDbConfiguration.Internal, cancellationToken);
            }
            catch (Exception ex)
            {
                internalJournalErrors = new[] { ExceptionDispatchInfo.Capture(ex) };
                throw;
            }
            await applyExternalConfigurationAsync(cancellationToken);
            consumer ??= Task.Run(consumeAsync);
        }

        public Task EnqueueEventRecordAsync(JournalEventFullRecord e)
        {
            queue.Writer.TryWrite(e);
            return Task.CompletedTask;
        }

        public Task<FSharpOption<JournalEventFullRecord>> GetEventByIdAsync(long eventId, CancellationToken cancellationToken) =>
            readJournal.GetEventByIdAsync(cancellationToken, JournalEventFullRecordMapper.Instance, eventId);

        public Task<JournalEventFullRecord[]> GetEventsAsync(IJournallerEventsFilter filter, JournalPaging paging, CancellationToken cancellationToken) =>
            readJournal.GetEventsAsync(cancellationToken, JournalEventFullRecordMapper.Instance, filter, paging);

        public async Task RetryAsync(FSharpOption<SaveActionJournalSettingsRequest> newActionJournalSettings, CancellationToken cancellationToken)
        {
            if (newActionJournalSettings != null)
            {
                settingsResolver.Update(newActionJournalSettings.Value);
            }
            externalJournal = null;
            await applyExternalConfigurationAsync(cancellationToken);
        }

        /// <summary>
        /// The external journal can be retried while it is configured but not written to.
        /// </summary>
        public JournalStatus JournalStatus => new JournalStatus(externalJournalErrors, internalJournalErrors,
            settingsResolver.ActionJournalSettings.PreferredConfiguration.IsExternal && externalJournal == null);

        /// <summary>
        /// A licence that no longer allows the external journal takes it out of use; one that does
        /// opens it again where it is configured.
        /// </summary>
        public void ServerFeaturesChanged()
        {
            if (!serverFeaturesService.IsFeatureLicensed(ServerFeature.ExternalServerJournal))
            {
                externalJournal = null;
            }
            else if (externalJournal == null && internalJournal != null)
            {
                _ = applyExternalConfigurationAsync(CancellationToken.None);
            }
        }

        // Events are read back from the journal they are written to.
        private IJournallerEventsRepository readJournal =>
            externalJournal ?? internalJournal ?? throw new InvalidOperationException("The actions journal is not initialized.");

        /// <summary>
        /// Opens the journal database of the configuration, creating its table where it is missing.
        /// </summary>
        private JournallerRepository open(JournalDbConfiguration configuration, CancellationToken cancellationToken)
        {
            var connectorAndDialect = ConnectionHelpers.createConnectorAndDialect(settings, configuration);
            JournallerDbSchema.V1.CreateTablesIfNotExist(cancellationToken, settings, new SqlDataReader(connectorAndDialect.Item1, connectorAndDialect.Item2));
            return new JournallerRepository(connectorAndDialect.Item1, connectorAndDialect.Item2);
        }

        private Task applyExternalConfigurationAsync(CancellationToken cancellationToken)
        {
            var configuration = settingsResolver.ActionJournalSettings.PreferredConfiguration;
            if (!configuration.IsExternal || !serverFeaturesService.IsFeatureLicensed(ServerFeature.ExternalServerJournal))
            {
                return Task.CompletedTask;
            }
            try
            {
                externalJournal = open(configuration, cancellationToken);
                externalJournalErrors = Array.Empty<ExceptionDispatchInfo>();
            }
            catch (Exception ex)
            {
                externalJournalErrors = new[] { ExceptionDispatchInfo.Capture(ex) };
                pipe.LogException(ex, "The external journal database does not open, the journal is written to its internal database");
            }
            return Task.CompletedTask;
        }

        private async Task consumeAsync()
        {
            while (await queue.Reader.WaitToReadAsync())
            {
                var batch = new System.Collections.Generic.List<JournalEventFullRecord>();
                while (queue.Reader.TryRead(out var record))
                {
                    batch.Add(record);
                }
                await consumeBatchAsync(batch.ToArray());
            }
        }

        /// <summary>
        /// Writes one batch until it is stored (or discarded). A repeated exception is logged once.
        /// </summary>
        private async Task consumeBatchAsync(JournalEventFullRecord[] records)
        {
            var externalFailures = 0;
            int? lastReportedErrorHash = null;
            while (true)
            {
                try
                {
                    var journal = externalJournal ?? internalJournal;
                    var isExternal = journal == externalJournal;
                    var result = await journal.AddEventsAsync(CancellationToken.None, records);
                    if (result is not UnitResult<JournalDbCommandError>.Failure failure)
                    {
                        if (!isExternal)
                        {
                            internalJournalErrors = Array.Empty<ExceptionDispatchInfo>();
                        }
                        return;
                    }
                    var error = failure.Item;
                    if (error.Tag == JournalDbCommandError.Tags.CommandCreationError || error.Tag == JournalDbCommandError.Tags.OtherError)
                    {
                        pipe.LogError($"Journal AddEvents failed. {(records.Length == 1 ? "1 entity was discarded" : records.Length + " entities were discarded")}. See debug log for details.");
                        pipe.LogObject(Morph.Scheduler.LogObject.NewException(Morph.Scheduler.LogLevel.Debug, error.Item.SourceException, "discard reason"));
                        return;
                    }
                    if (isExternal && ++externalFailures > ExternalMaxRetryCount)
                    {
                        // The batch is written to the internal journal at once; the external one waits for a retry.
                        externalJournalErrors = new[] { error.Item };
                        externalJournal = null;
                        continue;
                    }
                    if (!isExternal)
                    {
                        internalJournalErrors = new[] { error.Item };
                    }
                }
                catch (Exception ex)
                {
                    var hash = CalculateErrorHash(ex);
                    if (lastReportedErrorHash != hash)
                    {
                        pipe.LogException(ex, lastReportedErrorHash != null ? "Another exception during ConsumeBatch in JournalService, repeating" : "Exception during ConsumeBatch in JournalService, repeating");
                        lastReportedErrorHash = hash;
                    }
                }
                await Task.Delay(retryInterval);
            }
        }

        /// <summary>
        /// Two exceptions of one type and message count as the same error.
        /// </summary>
        internal int CalculateErrorHash(Exception ex) => HashCode.Combine(ex.GetType(), ex.Message);
    }
}
