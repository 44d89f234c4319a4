/*
 * Exposes message operations on a MailKit IMAP folder through IMessagesService. Most operations
 * first check that the message's UidValidity equals that of the shared Folder field. Each then
 * wraps an ImapOperations task object in a Result helper whose return type is a Result holding
 * either the value or an Exception. A validity mismatch is thrown directly from the call, not
 * returned as an Error, so callers must handle both. Folder and TrashFolder must be set before any
 * operation runs.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MailKit;
using MailKit.Net.Imap;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Ply;

/// <summary>
/// Provides operations on messages stored in an IMAP folder, identified by a <see cref="MailKit.UniqueId"/>.
/// 
/// Operations on a message require its unique ID to belong to the UID validity of the current folder.
/// </summary>
sealed internal partial class ImapFolderMessageStore : IMessagesService<ImapFolder, UniqueId>
{
    /// <summary>
    /// The open folder; every validity check compares against its UidValidity.
    /// </summary>
    internal ImapFolder Folder;
    /// <summary>
    /// Destination of MoveToTrashAsync, which casts it to ImapFolder, so any other IMailFolder
    /// there raises InvalidCastException.
    /// </summary>
    internal IMailFolder TrashFolder;

    /// <summary>
    /// Runs the TryMapUidBody through Ply's runAsTask without any validity check.
    /// </summary>
    internal Task<FSharpResult<TResult, Exception>> MapUidAsync<TResult>(FSharpFunc<UniqueId, TResult> function, UniqueId messageId) =>
        TplPrimitives.runAsTask<FSharpResult<TResult, Exception>>(new ImapOperations.TryMapUidBody<TResult>(function, messageId));

    /// <summary>
    /// Unlike the interface operations, this wraps the fetch without comparing UidValidity first.
    /// </summary>
    internal Task<FSharpResult<UniqueId, Exception>> ResolveUidAsync(CancellationToken cancel, ImapFolder folder, UniqueId messageId) =>
        Result.ofThrowingFuncAsync<UniqueId>(new ImapOperations.FetchUidTask(this, cancel, folder, messageId));

    /// <summary>
    /// The ids arrive as strings, so there is no UidValidity to check here. The result is an array
    /// of per-id Results.
    /// </summary>
    Task<FSharpResult<UniqueId, Exception>[]> IMessagesService<ImapFolder, UniqueId>.FindExistingMessages(
        CancellationToken cancel, ImapFolder folder, string[] requestedIds) =>
        TplPrimitives.runAsTask<FSharpResult<UniqueId, Exception>[]>(
            new ImapOperations.FetchResultsBody(cancel, folder, requestedIds));

    Task<FSharpResult<UniqueId, Exception>> IMessagesService<ImapFolder, UniqueId>.MoveToFolderAsync(
        CancellationToken cancel,
        ImapFolder folder,
        UniqueId messageId)
    {
        // The operation object is built before the check, and it is simply discarded if the check
        // throws.
        var move = new ImapOperations.FetchUidWrapper(this, cancel, folder, messageId);
        // This throws at call time rather than producing a faulted task. A caller that only awaits
        // inside a try still sees it.
        if (messageId.Validity != Folder.UidValidity)
            throw new Exception(StringLookup.LookupString(-1667702794));

        return Result.ofThrowingFuncAsync<UniqueId>(move);
    }

    /// <summary>
    /// Move a message to the Trash/Deleted folder.
    /// </summary>
    Task<FSharpResult<UniqueId, Exception>> IMessagesService<ImapFolder, UniqueId>.MoveToTrashAsync(
        CancellationToken cancel,
        UniqueId messageId)
    {
        if (messageId.Validity != Folder.UidValidity)
            throw new Exception(StringLookup.LookupString(-1667702794));

        // The explicit interface member can only be reached through a cast to the interface.
        // MoveToFolderAsync then repeats the validity check against Folder.
        return (this as IMessagesService<ImapFolder, UniqueId>).MoveToFolderAsync(cancel, (ImapFolder)TrashFolder, messageId);
    }

    /// <summary>
    /// Remove a message from the currently open folder without moving to trash/deleted.
    /// </summary>
    Task<FSharpResult<Unit, Exception>> IMessagesService<ImapFolder, UniqueId>.DeleteAsync(
        CancellationToken cancel,
        UniqueId messageId)
    {
        var delete = new ImapOperations.ExpungeThenRemoveTask(this, cancel, messageId);
        if (messageId.Validity != Folder.UidValidity)
            throw new Exception(StringLookup.LookupString(-1667702794));

        // Failures inside the delete task end up in the returned Result, while the validity check
        // above escapes as a thrown exception.
        return Result.ofThrowingActionAsync(delete);
    }

    Task<FSharpResult<Unit, Exception>> IMessagesService<ImapFolder, UniqueId>.MarkAsReadAsync(
        CancellationToken cancel,
        UniqueId messageId)
    {
        if (messageId.Validity != Folder.UidValidity)
            throw new Exception(StringLookup.LookupString(-1667702794));

        return Result.ofThrowingActionAsync(new ImapOperations.ExpungeThenDeleteTask(this, cancel, messageId));
    }

    /// <summary>
    /// Mark a message as unread.
    /// </summary>
    Task<FSharpResult<Unit, Exception>> IMessagesService<ImapFolder, UniqueId>.MarkAsUnreadAsync(CancellationToken cancel, UniqueId messageId)
    {
        if (messageId.Validity != Folder.UidValidity)
            throw new Exception(StringLookup.LookupString(-1667702794));

        return Result.ofThrowingActionAsync(new ImapOperations.ExpungeMessageTask(this, cancel, messageId));
    }

    /// <summary>
    /// Joins validity and id with a looked-up separator, both in invariant culture. For example,
    /// validity 5 and id 42 give "5", the separator, then "42".
    /// </summary>
    string IMessagesService<ImapFolder, UniqueId>.MessageIdToString(MailKit.UniqueId messageId) =>
        messageId.Validity
            .ToString(System.Globalization.CultureInfo.InvariantCulture) + StringLookup.LookupString(-1667703247)
            + messageId.Id.ToString(System.Globalization.CultureInfo.InvariantCulture);
}
