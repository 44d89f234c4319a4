/*
 * Expunges an IMAP folder and returns a required message UID wrapped in a Ply value. It also
 * checks per-message results against summaries fetched from the server, turning any successful UID
 * the server no longer reports into a not-found error. The two expunge methods run the same steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MailKit;
using MailKit.Net.Imap;
using Microsoft.FSharp.Core;
using Morph.CSContracts;

internal static partial class ImapOperations
{
    internal static Ply.Ply<UniqueId> ExpungeAndRequireUid(ImapFolderMessageStore store, UniqueId? messageUid)
    {
        ImapFolder folder = store.Folder;
        // Expunge runs before the UID check, so the folder is already expunged even when the
        // exception below is thrown.
        folder.Expunge(default(CancellationToken));
        if (!messageUid.HasValue)
        {
            throw new Exception(StringLookup.LookupString(-1667703017));
        }
        // Combining zero with the continuation produces the Ply that carries the caller's UID.
        return Ply.TplPrimitives.combine(
            Ply.TplPrimitives.zero,
            FSharpFunc<Unit, Ply.Ply<UniqueId>>.FromConverter(_ => new Ply.Ply<UniqueId>(messageUid.Value)));
    }

    internal static Ply.Ply<FSharpResult<UniqueId, Exception>[]> MatchResultsToSummaries(
        FSharpResult<UniqueId, Exception>[] results,
        IList<IMessageSummary> summaries)
    {
        // A hash set makes each result lookup constant time, and duplicate summary UIDs collapse
        // into one entry.
        HashSet<UniqueId> knownUids = new HashSet<UniqueId>(summaries.Select(summary => summary.UniqueId));
        if (results == null)
        {
            throw new ArgumentNullException(StringLookup.LookupString(-1667703484));
        }

        // The output keeps the input's length and order, so index i still refers to the same
        // request. For example, [Ok 5, Error e, Ok 9] with summaries {5} becomes [Ok 5, Error e,
        // Error not-found].
        FSharpResult<UniqueId, Exception>[] filtered = new FSharpResult<UniqueId, Exception>[results.Length];
        for (int index = 0; index < filtered.Length; index++)
        {
            FSharpResult<UniqueId, Exception> result = results[index];
            if (result.IsError)
            {
                // Errors that already exist are passed through with their original exception.
                filtered[index] = FSharpResult<UniqueId, Exception>.NewError(result.ErrorValue);
            }
            else if (knownUids.Contains(result.ResultValue))
            {
                filtered[index] = FSharpResult<UniqueId, Exception>.NewOk(result.ResultValue);
            }
            else
            {
                filtered[index] = FSharpResult<UniqueId, Exception>.NewError(new MailMessageNotFoundException());
            }
        }

        return new Ply.Ply<FSharpResult<UniqueId, Exception>[]>(filtered);
    }

    /// <summary>
    /// This method repeats ExpungeAndRequireUid step for step, including expunging before the UID
    /// check.
    /// </summary>
    internal static Ply.Ply<UniqueId> ExpungeAndRequireUidTask(ImapFolderMessageStore store, UniqueId? messageUid)
    {
        ImapFolder folder = store.Folder;
        folder.Expunge(default(CancellationToken));
        if (!messageUid.HasValue)
        {
            throw new Exception(StringLookup.LookupString(-1667703017));
        }
        return Ply.TplPrimitives.combine(
            Ply.TplPrimitives.zero,
            FSharpFunc<Unit, Ply.Ply<UniqueId>>.FromConverter(_ => new Ply.Ply<UniqueId>(messageUid.Value)));
    }
}
