// The steps ImapFolderMessageStore runs on a message of its opened folder: mapping a UID, moving a
// message to another folder, finding which ids still name messages, deleting, and setting the read flag.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using MailKit;
using MailKit.Net.Imap;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Ply;

internal static partial class ImapOperations
{
    /// <summary>Ok with the function's value for the UID, or Error with what it threw.</summary>
    internal sealed class TryMapUidBody<TResult> : FSharpFunc<Unit, Ply<FSharpResult<TResult, Exception>>>
    {
        public FSharpFunc<UniqueId, TResult> Function;
        public UniqueId MessageId;

        internal TryMapUidBody(FSharpFunc<UniqueId, TResult> function, UniqueId messageId)
        {
            Function = function;
            MessageId = messageId;
        }

        public override Ply<FSharpResult<TResult, Exception>> Invoke(Unit unit)
        {
            try
            {
                return new Ply<FSharpResult<TResult, Exception>>(FSharpResult<TResult, Exception>.NewOk(Function.Invoke(MessageId)));
            }
            catch (Exception ex)
            {
                return new Ply<FSharpResult<TResult, Exception>>(FSharpResult<TResult, Exception>.NewError(ex));
            }
        }
    }

    /// <summary>Moves the message from the store's folder into the folder and gives its UID there.</summary>
    internal sealed class FetchUidTask : FSharpFunc<Unit, Task<UniqueId>>
    {
        public ImapFolderMessageStore Store;
        public CancellationToken Cancel;
        public ImapFolder Folder;
        public UniqueId MessageId;

        internal FetchUidTask(ImapFolderMessageStore store, CancellationToken cancel, ImapFolder folder, UniqueId messageId)
        {
            Store = store;
            Cancel = cancel;
            Folder = folder;
            MessageId = messageId;
        }

        public override Task<UniqueId> Invoke(Unit unit) => MoveAsync();

        private async Task<UniqueId> MoveAsync()
        {
            UniqueId? movedUid = await Store.Folder.MoveToAsync(MessageId, Folder, Cancel);
            return await TplPrimitives.runAsTask(FSharpFunc<Unit, Ply<UniqueId>>.FromConverter(_ => ExpungeAndRequireUidTask(Store, movedUid)));
        }
    }

    /// <summary>The move of MoveToFolderAsync: the message goes from the store's folder into the folder.</summary>
    internal sealed class FetchUidWrapper : FSharpFunc<Unit, Task<UniqueId>>
    {
        public ImapFolderMessageStore Store;
        public CancellationToken Cancel;
        public ImapFolder Folder;
        public UniqueId MessageId;

        internal FetchUidWrapper(ImapFolderMessageStore store, CancellationToken cancel, ImapFolder folder, UniqueId messageId)
        {
            Store = store;
            Cancel = cancel;
            Folder = folder;
            MessageId = messageId;
        }

        public override Task<UniqueId> Invoke(Unit unit) => MoveAsync();

        private async Task<UniqueId> MoveAsync()
        {
            UniqueId? movedUid = await Store.Folder.MoveToAsync(MessageId, Folder, Cancel);
            return await TplPrimitives.runAsTask(FSharpFunc<Unit, Ply<UniqueId>>.FromConverter(_ => ExpungeAndRequireUid(Store, movedUid)));
        }
    }

    /// <summary>
    /// One result per requested id, in order: an id that is not the text MessageIdToString gives is an
    /// Error; an id of another UID validity, or one the server no longer has, is MailMessageNotFoundException.
    /// </summary>
    internal sealed class FetchResultsBody : FSharpFunc<Unit, Ply<FSharpResult<UniqueId, Exception>[]>>
    {
        public CancellationToken Cancel;
        public ImapFolder Folder;
        public string[] RequestedIds;

        internal FetchResultsBody(CancellationToken cancel, ImapFolder folder, string[] requestedIds)
        {
            Cancel = cancel;
            Folder = folder;
            RequestedIds = requestedIds;
        }

        public override Ply<FSharpResult<UniqueId, Exception>[]> Invoke(Unit unit)
        {
            FSharpResult<UniqueId, Exception>[] results = RequestedIds.Select(ParseId).ToArray();
            List<UniqueId> uids = results.Where(result => result.IsOk).Select(result => result.ResultValue).ToList();
            if (uids.Count == 0)
            {
                return MatchResultsToSummaries(results, new List<IMessageSummary>());
            }
            TaskAwaiter<IList<IMessageSummary>> awaiter = Folder.FetchAsync(uids, MessageSummaryItems.UniqueId, Cancel).GetAwaiter();
            TaskAwaiter<IList<IMessageSummary>> fetched = awaiter;
            return TplPrimitives.Binder<FSharpResult<UniqueId, Exception>[]>.Await<TaskAwaiter<IList<IMessageSummary>>, IList<IMessageSummary>>(
                ref awaiter,
                FSharpFunc<Unit, Ply<FSharpResult<UniqueId, Exception>[]>>.FromConverter(_ => MatchResultsToSummaries(results, fetched.GetResult())));
        }

        private FSharpResult<UniqueId, Exception> ParseId(string requestedId)
        {
            string separator = StringLookup.LookupString(-1667703247);
            int at = requestedId == null ? -1 : requestedId.IndexOf(separator, StringComparison.Ordinal);
            if (at < 0
                || !uint.TryParse(requestedId.Substring(0, at), NumberStyles.None, CultureInfo.InvariantCulture, out uint validity)
                || !uint.TryParse(requestedId.Substring(at + separator.Length), NumberStyles.None, CultureInfo.InvariantCulture, out uint id)
                || id == 0)
            {
                return FSharpResult<UniqueId, Exception>.NewError(new FormatException(requestedId));
            }
            if (validity != Folder.UidValidity)
            {
                return FSharpResult<UniqueId, Exception>.NewError(new MailMessageNotFoundException());
            }
            return FSharpResult<UniqueId, Exception>.NewOk(new UniqueId(validity, id));
        }
    }

    /// <summary>DeleteAsync: marks the message deleted and expunges it, without a move to Trash.</summary>
    internal sealed class ExpungeThenRemoveTask : FSharpFunc<Unit, Task>
    {
        public ImapFolderMessageStore Store;
        public CancellationToken Cancel;
        public UniqueId MessageId;

        internal ExpungeThenRemoveTask(ImapFolderMessageStore store, CancellationToken cancel, UniqueId messageId)
        {
            Store = store;
            Cancel = cancel;
            MessageId = messageId;
        }

        public override Task Invoke(Unit unit) => RemoveAsync();

        private async Task RemoveAsync()
        {
            await Store.Folder.AddFlagsAsync(MessageId, MessageFlags.Deleted, true, Cancel);
            await Store.Folder.ExpungeAsync(Cancel);
        }
    }

    /// <summary>MarkAsReadAsync: sets the Seen flag of the message.</summary>
    internal sealed class ExpungeThenDeleteTask : FSharpFunc<Unit, Task>
    {
        public ImapFolderMessageStore Store;
        public CancellationToken Cancel;
        public UniqueId MessageId;

        internal ExpungeThenDeleteTask(ImapFolderMessageStore store, CancellationToken cancel, UniqueId messageId)
        {
            Store = store;
            Cancel = cancel;
            MessageId = messageId;
        }

        public override Task Invoke(Unit unit) => Store.Folder.AddFlagsAsync(MessageId, MessageFlags.Seen, true, Cancel);
    }

    /// <summary>MarkAsUnreadAsync: clears the Seen flag of the message.</summary>
    internal sealed class ExpungeMessageTask : FSharpFunc<Unit, Task>
    {
        public ImapFolderMessageStore Store;
        public CancellationToken Cancel;
        public UniqueId MessageId;

        internal ExpungeMessageTask(ImapFolderMessageStore store, CancellationToken cancel, UniqueId messageId)
        {
            Store = store;
            Cancel = cancel;
            MessageId = messageId;
        }

        public override Task Invoke(Unit unit) => Store.Folder.RemoveFlagsAsync(MessageId, MessageFlags.Seen, true, Cancel);
    }
}
