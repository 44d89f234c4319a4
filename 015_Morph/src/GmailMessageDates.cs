using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.DataDrivers.GoogleApi.Gmail.Dto;
using Morph.Engine.Email;
using Ply;

internal static partial class GmailMessageDates {
    /// <summary>
    /// InternalDate is read with .Value, so a message without an internal date cannot be paired
    /// with a date here.
    /// </summary>
    internal static Ply<Tuple<GmailMessageIdentity, DateTime>> ToDatedIdentity(GmailMessageIdentity identity, GmMessage message) {
        var internalDate = message.InternalDate;
        // InternalDate counts milliseconds since the Unix epoch, for example 86400000 gives
        // 1970-01-02 00:00:00 UTC.
        var dt = DateTimeOffset.FromUnixTimeMilliseconds(internalDate.Value);
        // Taken as UtcDateTime, so the Kind is Utc and no local time-zone offset is applied.
        DateTime item2 = dt.UtcDateTime;
        // The result Ply is already complete; no await happens after the message has been fetched.
        return new Ply<Tuple<GmailMessageIdentity, DateTime>>(new Tuple<GmailMessageIdentity, DateTime>(identity, item2));
    }

    /// <summary>
    /// Fetches one message and pairs its identity with its received date; the identity is kept as
    /// given so callers can match results back.
    /// </summary>
    internal static Task<Tuple<GmailMessageIdentity, DateTime>> GetMessageDateAsync(GmailClient client, CancellationToken token, GmailMessageIdentity identity) {
        return TplPrimitives.runAsTask<Tuple<GmailMessageIdentity, DateTime>>(new MessageIdentityStep(client, token, identity));
    }

    [Serializable]
    internal sealed class IdentityPassthrough : FSharpFunc<GmailMessageIdentity, GmailMessageIdentity> {
        internal static readonly IdentityPassthrough Instance = new IdentityPassthrough();

        public override GmailMessageIdentity Invoke(GmailMessageIdentity identity) {
            return identity;
        }
    }

    [Serializable]
    internal sealed partial class AwaitDatedMessagesStep : FSharpFunc<Unit, Ply<Tuple<GmailMessageIdentity, DateTime>[]>> {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter<Tuple<GmailMessageIdentity, DateTime>[]> DatedMessagesAwaiter;

        internal AwaitDatedMessagesStep(TaskAwaiter<Tuple<GmailMessageIdentity, DateTime>[]> datedMessagesAwaiter) {
            DatedMessagesAwaiter = datedMessagesAwaiter;
        }
    }

    [Serializable]
    internal sealed partial class FetchMessagesStep : FSharpFunc<Unit, Ply<Tuple<GmailMessageIdentity, DateTime>[]>> {
        public CancellationToken Token;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter<GmailMessageIdentity[]> MessagesAwaiter;

        public GmailClient Client;

        internal FetchMessagesStep(GmailClient client, CancellationToken token, TaskAwaiter<GmailMessageIdentity[]> messagesAwaiter) {
            Client = client;
            Token = token;
            MessagesAwaiter = messagesAwaiter;
        }
    }

    [Serializable]
    internal sealed partial class AwaitMessagesStep : FSharpFunc<Unit, Ply<GmailMessageIdentity[]>> {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter<GmailMessageIdentity[]> MessagesAwaiter;

        internal AwaitMessagesStep(TaskAwaiter<GmailMessageIdentity[]> messagesAwaiter) {
            MessagesAwaiter = messagesAwaiter;
        }
    }

    [Serializable]
    internal sealed partial class MessageDateStep : FSharpFunc<Unit, Ply<Tuple<GmailMessageIdentity, DateTime>>> {
        public GmailMessageIdentity Identity;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter<GmMessage> MessageAwaiter;

        internal MessageDateStep(GmailMessageIdentity identity, TaskAwaiter<GmMessage> messageAwaiter) {
            Identity = identity;
            MessageAwaiter = messageAwaiter;
        }
    }

    [Serializable]
    internal sealed partial class ListMessageIdsStep : FSharpFunc<Unit, Ply<GmailMessageIdentity[]>> {
        public CancellationToken Token;

        public GmailClient Client;

        public GmLabel Label;

        public MessagesFilter Filter;

        public EmailAttachmentsSimpleFilter AttachmentsFilter;

        public MessagesSearchMode SearchMode;

        internal ListMessageIdsStep(GmailClient client, GmLabel label, MessagesFilter filter, EmailAttachmentsSimpleFilter attachmentsFilter, MessagesSearchMode searchMode, CancellationToken token) {
            Client = client;
            Label = label;
            Filter = filter;
            AttachmentsFilter = attachmentsFilter;
            SearchMode = searchMode;
            Token = token;
        }
    }

    [Serializable]
    internal sealed partial class MessageIdentityStep : FSharpFunc<Unit, Ply<Tuple<GmailMessageIdentity, DateTime>>> {
        public GmailMessageIdentity Identity;

        public GmailClient Client;

        public CancellationToken Token;

        internal MessageIdentityStep(GmailClient client, CancellationToken token, GmailMessageIdentity identity) {
            Client = client;
            Token = token;
            Identity = identity;
        }
    }

    [Serializable]
    internal sealed partial class ListAttachmentsStep : FSharpFunc<Unit, Ply<Tuple<GmailMessageIdentity, DateTime>[]>> {
        public AttachmentsFilter AttachmentsFilter;

        public IMessageFetcher<GmailMessageIdentity> Cursor;

        public CancellationToken Token;

        public GmLabel Label;

        public MessagesFilter Filter;

        public GmailClient Client;

        public MessagesSearchMode SearchMode;

        internal ListAttachmentsStep(GmailClient client, GmLabel label, MessagesFilter filter, AttachmentsFilter attachmentsFilter, IMessageFetcher<GmailMessageIdentity> cursor, MessagesSearchMode searchMode, CancellationToken token) {
            Client = client;
            Label = label;
            Filter = filter;
            AttachmentsFilter = attachmentsFilter;
            Cursor = cursor;
            SearchMode = searchMode;
            Token = token;
        }
    }

    [Serializable]
    internal sealed partial class AwaitAttachmentsStep : FSharpFunc<Unit, Ply<Tuple<GmailMessageIdentity, DateTime>[]>> {
        public CancellationToken Token;

        public AttachmentsFilter AttachmentsFilter;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public TaskAwaiter<GmailMessageIdentity[]> AttachmentsAwaiter;

        public IMessageFetcher<GmailMessageIdentity> Cursor;

        public GmailClient Client;

        internal AwaitAttachmentsStep(GmailClient client, AttachmentsFilter attachmentsFilter, IMessageFetcher<GmailMessageIdentity> cursor, CancellationToken token, TaskAwaiter<GmailMessageIdentity[]> attachmentsAwaiter) {
            Client = client;
            AttachmentsFilter = attachmentsFilter;
            Cursor = cursor;
            Token = token;
            AttachmentsAwaiter = attachmentsAwaiter;
        }
    }
}
