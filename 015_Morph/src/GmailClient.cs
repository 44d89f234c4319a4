// The Gmail messages finder that the Gmail e-mail service factory (GmailEmailServiceFactory,
// Morph/Engine/Email/ImapSync.GmailFactory.cs) hands out; its steps are in GmailMessageDates.cs.
using System;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.DataDrivers.GoogleApi.Gmail;
using Morph.DataDrivers.GoogleApi.Gmail.Dto;
using Morph.Engine.Email;
using Ply;

#nullable disable

/// <summary>
/// Finds the messages of one label through the Gmail driver. The driver filters by attachments
/// itself (present or not); the finer filters are checked per message through the fetcher.
/// </summary>
[Serializable]
internal sealed class GmailClient : IMessagesFinder<GmLabel, GmailMessageIdentity>
{
    internal GmailDriver Driver;

    internal GmailClient(GmailDriver driver)
    {
        Driver = driver;
    }

    bool IMessagesFinder<GmLabel, GmailMessageIdentity>.SupportAttachmentsFilter => true;

    Task<GmailMessageIdentity[]> IMessagesFinder<GmLabel, GmailMessageIdentity>.FindMessages(GmLabel folder, MessagesFilter filter, MessagesSearchMode searchMode, CancellationToken cancellationToken)
    {
        return TplPrimitives.runAsTask(new GmailMessageDates.ListMessageIdsStep(this, folder, filter, EmailAttachmentsSimpleFilter.Any, searchMode, cancellationToken));
    }

    Task<Tuple<GmailMessageIdentity, DateTime>[]> IMessagesFinder<GmLabel, GmailMessageIdentity>.FindMessagesWithReceivedDate(GmLabel folder, MessagesFilter filter, AttachmentsFilter attachmentsFilter, IMessageFetcher<GmailMessageIdentity> fetcher, MessagesSearchMode searchMode, CancellationToken cancellationToken)
    {
        return TplPrimitives.runAsTask(new GmailMessageDates.ListAttachmentsStep(this, folder, filter, attachmentsFilter, fetcher, searchMode, cancellationToken));
    }

    string IMessagesFinder<GmLabel, GmailMessageIdentity>.MessageIdToString(GmailMessageIdentity messageId)
    {
        return messageId.Message.ID;
    }

    /// <summary>
    /// Gmail dates are read as UTC (GmailMessageDates.ToDatedIdentity), so the current time is too.
    /// </summary>
    DateTime IMessagesFinder<GmLabel, GmailMessageIdentity>.GetCurrentTime()
    {
        return DateTime.UtcNow;
    }
}
