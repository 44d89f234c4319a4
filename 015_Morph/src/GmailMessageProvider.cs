/*
 * Adapts a Gmail driver to the engine's message-fetching interface for Gmail message identities.
 * Each of the three fetch members hands a closure to Ply, which runs it as a Task; the closure
 * holds this provider, the message and the token. After fetching, the provider does nothing, or it
 * marks each fetched message read or deletes it through the driver. Create builds a new driver
 * from the connector.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.GoogleApi.Gmail;
using Morph.DataDrivers.GoogleApi.Gmail.Dto;
using Morph.Engine.Email;

///
///  A concrete data connector that connects to a gmail account
///
internal sealed class GmailMessageProvider : IMessageFetcher<GmailMessageIdentity>
{
    /// <summary>
    /// The driver used for every server call made by AfterFetchAsync.
    /// </summary>
    internal GmailDriver gmailDriver;

    internal GmailMessageProvider(GmailDriver gmailDriver)
    {
        this.gmailDriver = gmailDriver;
    }

    internal static GmailMessageProvider Create(GmailDataConnector dts, AfterFetchContext afterFetch, CancellationToken ct)
    {
        return new GmailMessageProvider(new GmailDriver(dts));
    }

    Task<FSharpOption<FetchedMessage>> IMessageFetcher<GmailMessageIdentity>.FetchMessageAsync(GmailMessageIdentity msg, CancellationToken ct)
    {
        return Ply.TplPrimitives.runAsTask<FSharpOption<FetchedMessage>>(
            new GmailMessageFetcher.FetchMessageClosure(this, msg, ct));
    }

    Task<FSharpOption<Tuple<FetchedMessage, string[]>>> IMessageFetcher<GmailMessageIdentity>.FetchMessageAndStoreAttachmentsAsync(GmailMessageIdentity msg, string inboxfldr, bool astriped, CancellationToken ct)
    {
        return Ply.TplPrimitives.runAsTask<FSharpOption<Tuple<FetchedMessage, string[]>>>(
            new GmailMessageFetcher.FetchWithLabelClosure(this, msg, inboxfldr, astriped, ct));
    }

    Task<bool> IMessageFetcher<GmailMessageIdentity>.CheckMessageHasAttachments(GmailMessageIdentity msg, bool astriped, CancellationToken ct)
    {
        return Ply.TplPrimitives.runAsTask<bool>(
            new GmailMessageFetcher.MessageExistsClosure(this, msg, astriped, ct));
    }

    /// <summary>
    /// The action that runs is chosen by afteropt alone. The returned task finishes once every
    /// per-message call has finished.
    /// </summary>
    Task IMessageFetcher<GmailMessageIdentity>.AfterFetchAsync(GmailMessageIdentity[] msgids, AfterFetchContext afteropt, CancellationToken ct)
    {
        switch (afteropt.AfterFetch)
        {
            case AfterFetchEmailOption.DoNothing:
                return Task.CompletedTask;
            case AfterFetchEmailOption.MarkRead:
            {
                // The null check runs before any task starts, so a null array throws at the call
                // itself rather than through the returned task.
                if (msgids == null)
                {
                    throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
                }
                var tasks = new Task<GmMessage>[msgids.Length];
                // All calls are started together, one per identity, without awaiting each one, and
                // an empty array gives a WhenAll that completes at once.
                for (int i = 0; i < tasks.Length; i++)
                {
                    GmailMessageIdentity row = msgids[i];
                    tasks[i] = gmailDriver.MarkMessageAsRead(row.Message.ID, ct);
                }
                return Task.WhenAll(tasks);
            }
            case AfterFetchEmailOption.DeleteOnServer:
            {
                if (msgids == null)
                {
                    throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
                }
                var tasks = new Task[msgids.Length];
                for (int i = 0; i < tasks.Length; i++)
                {
                    GmailMessageIdentity row = msgids[i];
                    tasks[i] = gmailDriver.DeleteMessageAsync(row.Message.ID, ct);
                }
                return Task.WhenAll(tasks);
            }
            // Any option value other than the three handled ones throws here.
            default:
                throw new ArgumentOutOfRangeException();
        }
    }
}
