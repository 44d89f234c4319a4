using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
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
        private readonly IJournalConfigurationService journalConfigurationService;
        private readonly IActionJournalSettingsResolver settingsResolver;
        private readonly IServerFeaturesService serverFeaturesService;
        private readonly IEventIdSequenceGenerator eventIdSequenceGenerator;
        private readonly Channel<JournalEventFullRecord> queue = Channel.CreateUnbounded<JournalEventFullRecord>();

        private volatile IJournallerEventsRepository internalJournal;
        private volatile IJournallerEventsRepository externalJournal;
        private volatile ExceptionDispatchInfo[] internalJournalErrors = Array.Empty<ExceptionDispatchInfo>();
        private volatile ExceptionDispatchInfo[] externalJournalErrors = Array.Empty<ExceptionDispatchInfo>();
        private Task consumer;

        public ActionsJournalService(IJournalConfigurationService journalConfigurationService, IActionJournalSettingsResolver settingsResolver,
            IServerFeaturesService serverFeaturesService, IEventIdSequenceGenerator eventIdSequenceGenerator, IEventBusPipe<ActionsJournalService> pipe)
        {
            this.journalConfigurationService = journalConfigurationService;
            this.settingsResolver = settingsResolver;
            this.serverFeaturesService = serverFeaturesService;
            this.eventIdSequenceGenerator = eventIdSequenceGenerator;
            this.pipe = pipe;
        }

        /// <summary>
        /// Opens the internal journal (a failure stops the start) and the external one where it is
        /// configured and licensed (a failure leaves the journal on its internal database).
        /// </summary>
        public async Task InitializeAsync(CancellationToken cancellationToken)
        {
            var preferred = settingsResolver.ActionJournalSettings.PreferredConfiguration;
            var configuration = externalJournalLicensed ? preferred : JournalDbConfiguration.Internal;
            var result = await journalConfigurationService.InitializeJournalDbAsync(cancellationToken, eventIdSequenceGenerator.GenerateNext(DateTime.UtcNow), configuration);
            switch (result)
            {
                case JournalDbInitializationResult.InternalJournalError error:
                    internalJournalErrors = new[] { error.internalJournalError };
                    error.internalJournalError.Throw();
                    break;
                case JournalDbInitializationResult.ExternalJournalError error:
                    internalJournal = error.internalJournal;
                    externalJournalErrors = new[] { error.externalJournalError };
                    pipe.LogException(error.externalJournalError.SourceException, "The external journal database does not open, the journal is written to its internal database");
                    break;
                case JournalDbInitializationResult.Success success:
                    internalJournal = success.internalJournal;
                    externalJournal = success.externalJournal?.Value;
                    break;
            }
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

        /// <summary>
        /// Opens the journal database of the new settings (else of the current ones); a database that
        /// does not open throws and leaves the journal as it was. The settings are not stored here.
        /// </summary>
        public async Task RetryAsync(FSharpOption<SaveActionJournalSettingsRequest> newActionJournalSettings, CancellationToken cancellationToken)
        {
            var configuration = newActionJournalSettings != null
                ? newActionJournalSettings.Value.updatedConfiguration
                : settingsResolver.ActionJournalSettings.PreferredConfiguration;
            if (configuration is not JournalDbConfiguration.External external)
            {
                externalJournal = null;
                externalJournalErrors = Array.Empty<ExceptionDispatchInfo>();
                return;
            }
            var result = await journalConfigurationService.ApplyJournalDbConfigurationAsync(cancellationToken, eventIdSequenceGenerator.GenerateNext(DateTime.UtcNow), external.Item);
            if (result.IsError)
            {
                externalJournalErrors = new[] { result.ErrorValue };
                result.ErrorValue.Throw();
            }
            externalJournalErrors = Array.Empty<ExceptionDispatchInfo>();
            externalJournal = externalJournalLicensed ? result.ResultValue : null;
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
            if (!externalJournalLicensed)
            {
                externalJournal = null;
            }
            else if (externalJournal == null && internalJournal != null && settingsResolver.ActionJournalSettings.PreferredConfiguration.IsExternal)
            {
                _ = RetryAsync(null, CancellationToken.None).ContinueWith(
                    t => pipe.LogException(t.Exception.InnerException, "The external journal database does not open, the journal is written to its internal database"),
                    TaskContinuationOptions.OnlyOnFaulted);
            }
        }

        private bool externalJournalLicensed => serverFeaturesService.IsFeatureLicensed(ServerFeature.ExternalServerJournal);

        // Events are read back from the journal they are written to.
        private IJournallerEventsRepository readJournal =>
            externalJournal ?? internalJournal ?? throw new InvalidOperationException("The actions journal is not initialized.");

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
