using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts.DataConnectors;
using Morph.Engine.Email;
using Morph.Engine.Email.Interfaces;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Models.Triggers.TriggerConfigurations;
using Morph.Server.FSLogic.Models.Triggers.TriggerFilters;
using Morph.Server.FSLogic.Triggers.PollerHost;

namespace Morph.Server.FSLogic.Triggers.Executors.EmailReceivedPoller
{
    /// <summary>
    /// Polls a mailbox folder through the e-mail connector with the engine's cursor service: the first run keeps the
    /// cursor (the time of the newest message); each later run fetches the messages after it that the filter lets
    /// through, fires when there are any (their ids are the changes) and keeps the new cursor.
    /// </summary>
    public sealed class EmailReceivedPollerExecutor : PollerExecutorBase<EmailReceivedPollerConfiguration>
    {
        /// <summary>
        /// How far back a fetch reads at most, so that a stale cursor does not read the whole mailbox.
        /// </summary>
        private static readonly TimeSpan FetchWindow = TimeSpan.FromDays(1);

        private readonly IEmailCursorService emailCursorService;

        public EmailReceivedPollerExecutor(PollerExecutorContext executionContext, EmailReceivedPollerConfiguration configuration,
            IEmailCursorService emailCursorService)
            : base(executionContext, configuration)
        {
            this.emailCursorService = emailCursorService;
        }

        public override async Task<TriggerExecutionResult> ExecuteAsync(FSharpOption<DataConnectorBase> connector, EmailReceivedPollerConfiguration config,
            CancellationToken cancellationToken)
        {
            if (connector == null)
            {
                throw new InvalidOperationException("The connector " + config.ConnectorName?.Value?.AsString() + " was not found");
            }

            var folder = config.Folder is EmailReceivedPolledFolder.Custom custom
                ? EmailFolderDefinition.NewCustom(custom.folderName)
                : EmailFolderDefinition.Inbox;
            var filters = ToSearchFilter(config.Filter);
            var dataStore = this.executionContext.DataStoreClient;
            var stored = await dataStore.GetRawStringDataAsync(cancellationToken).ConfigureAwait(false);
            if (stored == null)
            {
                var initial = await this.emailCursorService.FetchInitialState(cancellationToken, connector.Value, folder, filters, FetchWindow).ConfigureAwait(false);
                await dataStore.SetRawStringDataAsync(initial.NewCursor.ToString("o", CultureInfo.InvariantCulture), cancellationToken).ConfigureAwait(false);
                return TriggerExecutionResult.NoChangesDetected;
            }

            var cursor = DateTime.Parse(stored.Value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            var fetched = await this.emailCursorService.FetchNewMessages(cancellationToken, connector.Value, folder, filters, cursor, FetchWindow).ConfigureAwait(false);
            await dataStore.SetRawStringDataAsync(fetched.NewCursor.ToString("o", CultureInfo.InvariantCulture), cancellationToken).ConfigureAwait(false);
            return fetched.FetchedMessageIds.Length > 0
                ? TriggerExecutionResult.NewChangesDetected(FSharpOption<string[]>.Some(fetched.FetchedMessageIds))
                : TriggerExecutionResult.NoChangesDetected;
        }

        /// <summary>
        /// The checked fields of the trigger filter as the cursor service's search filter.
        /// </summary>
        internal static EmailTriggerFilters ToSearchFilter(EmailReceivedPollerFilter filter)
        {
            var readState = !filter.ReadState.IsChecked ? MessagesReadStateFilter.Any
                : filter.ReadState.RawValue.IsRead ? MessagesReadStateFilter.Read : MessagesReadStateFilter.Unread;
            var attachments = !filter.Attachments.IsChecked ? AttachmentsFilter.Disabled
                : filter.Attachments.RawValue.IsAny ? AttachmentsFilter.HasAny
                : filter.Attachments.RawValue.IsNonImage ? AttachmentsFilter.HasNonImage
                : filter.Attachments.RawValue.IsNoneOrImages ? AttachmentsFilter.HasNoneOrOnlyImages
                : AttachmentsFilter.HasNone;
            return new EmailTriggerFilters(readState, Checked(filter.SenderIs), Checked(filter.EmailSubject), attachments);
        }

        private static FSharpOption<string> Checked(FilterOptionalStringValue value) =>
            value.IsChecked && value.RawValue != null && !string.IsNullOrEmpty(value.RawValue.Value) ? value.RawValue : FSharpOption<string>.None;
    }
}
