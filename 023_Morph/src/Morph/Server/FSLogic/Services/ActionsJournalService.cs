using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.DbAccess.JournallerDb.Mappers;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using JournalWorkflow = App.Connectors.JournalWorkflow;

namespace Morph.Server.FSLogic.Services
{
    /// <summary>
    /// The actions journal. Events are queued and written in batches by one loop (App.Connectors.JournalWorkflow)
    /// to the backend of the current mode: the internal SQLite file of the system folder, or the external
    /// (ODBC) journal database where the settings name one and the licence allows it, falling back to the
    /// internal one after a run of failed writes, until a retry. An internal journal that cannot start
    /// stops the start.
    /// </summary>
    public class ActionsJournalService : IActionsJournalService
    {
        /// <summary>How long an attempt without a journal database waits before it fails.</summary>
        internal TimeSpan retryInterval = TimeSpan.FromSeconds(10);

        internal readonly IEventBusPipe pipe;
        private readonly IJournalConfigurationService journalConfigurationService;
        private readonly IActionJournalSettingsResolver settingsResolver;
        private readonly IServerFeaturesService serverFeaturesService;
        private readonly IEventIdSequenceGenerator eventIdSequenceGenerator;
        private readonly Channel<JournalEventFullRecord> queue = Channel.CreateUnbounded<JournalEventFullRecord>();
        private volatile Mode currentMode = Mode.NewNotConfigured(ExceptionDispatchInfo.Capture(new InvalidOperationException("The actions journal is not initialized.")));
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

        internal Mode CurrentMode => currentMode;

        internal void SetCurrentMode(Mode mode) => currentMode = mode;

        /// <summary>
        /// Opens the internal journal (a failure stops the start) and the external one where it is
        /// configured and licensed (a failure leaves the journal on its internal database).
        /// </summary>
        public async Task InitializeAsync(CancellationToken cancellationToken)
        {
            var preferred = settingsResolver.ActionJournalSettings.PreferredConfiguration;
            var configuration = externalJournalLicensed ? preferred : JournalDbConfiguration.Internal;
            var result = await journalConfigurationService.InitializeJournalDbAsync(cancellationToken, eventIdSequenceGenerator.GenerateNext(DateTime.UtcNow), configuration);
            try
            {
                JournalWorkflow.ApplyInitializedJournalMode(this, configuration, result);
            }
            catch (Exception ex)
            {
                SetCurrentMode(Mode.NewFatalStartup(ExceptionDispatchInfo.Capture(ex)));
                throw;
            }
            if (currentMode is Mode.ExternalFallbackBackend fallback)
            {
                pipe.LogException(fallback._fallbackReason.SourceException, "The external journal database does not open, the journal is written to its internal database");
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
        /// Opens the journal database of the new settings (else of the current ones) and writes to it;
        /// a database that does not open throws and leaves the journal as it was. The settings are not
        /// stored here. An external database the licence does not allow is not taken.
        /// </summary>
        public async Task RetryAsync(FSharpOption<SaveActionJournalSettingsRequest> newActionJournalSettings, CancellationToken cancellationToken)
        {
            var configuration = newActionJournalSettings != null
                ? newActionJournalSettings.Value.updatedConfiguration
                : settingsResolver.ActionJournalSettings.PreferredConfiguration;
            var internalBackend = internalBackendOf(currentMode);
            if (configuration is not JournalDbConfiguration.External external)
            {
                if (internalBackend != null)
                {
                    JournalWorkflow.ApplyModeChange(this, Mode.NewInternalNormalBackend(internalBackend));
                }
                return;
            }
            var result = await journalConfigurationService.ApplyJournalDbConfigurationAsync(cancellationToken, eventIdSequenceGenerator.GenerateNext(DateTime.UtcNow), external.Item);
            if (result.IsError)
            {
                result.ErrorValue.Throw();
            }
            if (!externalJournalLicensed)
            {
                return;
            }
            var mode = currentMode;
            var newMode = await Ply.TplPrimitives.runAsTask(FSharpFunc<Unit, Ply.Ply<Mode>>.FromConverter(_ => JournalWorkflow.SwitchToOdbcMode(this, mode, external.Item, result)));
            JournalWorkflow.ApplyModeChange(this, newMode);
        }

        /// <summary>
        /// The external journal can be retried while the journal writes to its internal database in its place.
        /// </summary>
        public JournalStatus JournalStatus
        {
            get
            {
                var mode = currentMode;
                var none = Array.Empty<ExceptionDispatchInfo>();
                return mode switch
                {
                    Mode.ExternalFallbackBackend fallback => new JournalStatus(new[] { fallback._fallbackReason }, none, true),
                    Mode.InternalRetryMode retry => new JournalStatus(none, new[] { retry._retryReason }, false),
                    Mode.FatalStartup fatal => new JournalStatus(none, new[] { fatal._ex }, false),
                    Mode.NotConfigured notConfigured => new JournalStatus(none, new[] { notConfigured._ex }, false),
                    _ => new JournalStatus(none, none, false)
                };
            }
        }

        /// <summary>
        /// A licence that no longer allows the external journal takes it out of use; one that does
        /// opens it again where it is configured.
        /// </summary>
        public void ServerFeaturesChanged()
        {
            var mode = currentMode;
            if (!externalJournalLicensed)
            {
                if (mode is Mode.ExternalOdbcBackend external)
                {
                    SetCurrentMode(Mode.NewInternalNormalBackend(external._internalBackend));
                }
            }
            else if (mode is Mode.InternalNormalBackend && settingsResolver.ActionJournalSettings.PreferredConfiguration.IsExternal)
            {
                _ = RetryAsync(null, CancellationToken.None).ContinueWith(
                    t => pipe.LogException(t.Exception.InnerException, "The external journal database does not open, the journal is written to its internal database"),
                    TaskContinuationOptions.OnlyOnFaulted);
            }
        }

        /// <summary>
        /// Two exceptions of one type and message count as the same error.
        /// </summary>
        internal int CalculateErrorHash(Exception ex) => HashCode.Combine(ex.GetType(), ex.Message);

        private bool externalJournalLicensed => serverFeaturesService.IsFeatureLicensed(ServerFeature.ExternalServerJournal);

        private static InternalDatabaseBackend internalBackendOf(Mode mode) => mode switch
        {
            Mode.InternalNormalBackend normal => normal._internalBackend,
            Mode.InternalRetryMode retry => retry._internalBackend,
            Mode.ExternalFallbackBackend fallback => fallback._internalBackend,
            Mode.ExternalOdbcBackend external => external._internalBackend,
            _ => null
        };

        // Events are read back from the journal they are written to.
        private IJournallerEventsRepository readJournal =>
            currentMode is Mode.ExternalOdbcBackend external
                ? external._externalBackend.repository
                : internalBackendOf(currentMode)?.repository ?? throw new InvalidOperationException("The actions journal has no database.");

        private async Task consumeAsync()
        {
            while (await queue.Reader.WaitToReadAsync())
            {
                var batch = new System.Collections.Generic.List<JournalEventFullRecord>();
                while (queue.Reader.TryRead(out var record))
                {
                    batch.Add(record);
                }
                await Ply.TplPrimitives.runAsTask(new JournalWorkflow.ConsumeBatchLoop { @this = this, values = batch.ToArray() });
            }
        }
    }
}
