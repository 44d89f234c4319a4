/*
 * Adapts an IMAP folder from MailKit to the generic IMessageFetcher contract keyed by UniqueId.
 * Each method builds a MessageBodyFetcher step that captures this fetcher together with its
 * arguments, then runs it through Ply's task primitives. The Folder and SummaryItems fields on the
 * instance are therefore what every step receives. ExtendedPropertyRegistry holds static Exchange
 * Web Services property definitions and a property set.
 */
using MailKit;
using MailKit.Net.Imap;
using System;
using System.Collections;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Ply;
using Morph.Engine.Email;

/// <summary>
/// Extended MAPI property definitions and the item property set
/// </summary>
internal static class ExtendedPropertyRegistry
{
    /// <summary>
    /// Both extended properties are string-typed MAPI properties built from a numeric tag. They are
    /// created once as static fields and shared by every use.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly Microsoft.Exchange.WebServices.Data.ExtendedPropertyDefinition FirstExtendedProperty = new Microsoft.Exchange.WebServices.Data.ExtendedPropertyDefinition(0x0C1A, Microsoft.Exchange.WebServices.Data.MapiPropertyType.String);
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly Microsoft.Exchange.WebServices.Data.ExtendedPropertyDefinition SecondExtendedProperty = new Microsoft.Exchange.WebServices.Data.ExtendedPropertyDefinition(0x1000, Microsoft.Exchange.WebServices.Data.MapiPropertyType.String);
    /// <summary>
    /// Requests only the item's Id and its ParentFolderId.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static readonly Microsoft.Exchange.WebServices.Data.PropertySet IdentityPropertySet = new Microsoft.Exchange.WebServices.Data.PropertySet(Microsoft.Exchange.WebServices.Data.ItemSchema.Id, Microsoft.Exchange.WebServices.Data.ItemSchema.ParentFolderId);
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    internal static int StateCounter;
}

/// <summary>
/// Implementation of email fetch operations for IMAP
/// </summary>
[Serializable]
[CompilationMapping(SourceConstructFlags.ObjectType)]
internal sealed partial class ImapMessagesFetcher : IMessageFetcher<UniqueId>
{
    /// <summary>
    /// Captured via this by each step, together with SummaryItems.
    /// </summary>
    internal ImapFolder Folder;
    internal MessageSummaryItems SummaryItems;

    /// <summary>
    /// Unlike the members below, this method is not an explicit interface implementation, so it can
    /// be called on the class directly. Its result is an F# option holding the summary paired with
    /// the fetched message.
    /// </summary>
    internal Task<FSharpOption<Tuple<IMessageSummary, FetchedMessage>>> FetchSummaryAsync(UniqueId uid, CancellationToken cancellationToken)
    {
        return TplPrimitives.runAsTask<FSharpOption<Tuple<IMessageSummary, FetchedMessage>>>(new MessageBodyFetcher.FetchUidSummaryStep(this, uid, cancellationToken));
    }

    Task<FSharpOption<FetchedMessage>> IMessageFetcher<UniqueId>.FetchMessageAsync(UniqueId uid, CancellationToken cancellationToken)
    {
        return TplPrimitives.runAsTask<FSharpOption<FetchedMessage>>(new MessageBodyFetcher.FetchSingleMessageStep(this, uid, cancellationToken));
    }

    Task<FSharpOption<Tuple<FetchedMessage, string[]>>> IMessageFetcher<UniqueId>.FetchMessageAndStoreAttachmentsAsync(UniqueId uid, string folder, bool cleanDir, CancellationToken cancellationToken)
    {
        // The folder and cleanDir arguments travel to FindMessageStep unchanged. The result pairs
        // the message with a string array.
        return TplPrimitives.runAsTask<FSharpOption<Tuple<FetchedMessage, string[]>>>(new MessageBodyFetcher.FindMessageStep(this, uid, folder, cleanDir, cancellationToken));
    }

    Task<bool> IMessageFetcher<UniqueId>.CheckMessageHasAttachments(UniqueId uid, bool includeInline, CancellationToken cancellationToken)
    {
        return TplPrimitives.runAsTask<bool>(new MessageBodyFetcher.CheckUidStep(this, uid, includeInline, cancellationToken));
    }

    Task IMessageFetcher<UniqueId>.AfterFetchAsync(UniqueId[] uids, AfterFetchContext operation, CancellationToken cancellationToken)
    {
        var executionPly = new MessageBodyFetcher.ProcessUidsAccessStep(this, uids, operation, cancellationToken);
        // run returns a value-task-like result instead of a Task.
        var plyResult = TplPrimitives.run<Unit>(executionPly);
        // A synchronous success returns the shared completed Task without allocating one. Pending
        // or faulted results are converted with AsTask, so their exceptions and completion still
        // reach the caller.
        if (plyResult.IsCompletedSuccessfully) { return Task.CompletedTask; }
        else { return plyResult.AsTask(); }
    }
}
