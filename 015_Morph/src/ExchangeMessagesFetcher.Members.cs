// The constructor of the Exchange message fetcher (ExchangeMessagesFetcher.cs) and the Invoke body
// of its after-fetch step (EmailAttachmentHelpers.ItemBatchJob).
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Ply;

#nullable disable

internal sealed partial class ExchangeMessagesFetcher
{
    /// <summary>
    /// useTextBody (None: false) picks the body the summaries carry: the server's text body, or the
    /// body property the other property sets read. The plain fetch binds the message without its
    /// attachments, the fetch that stores them binds them too.
    /// </summary>
    internal ExchangeMessagesFetcher(ExchangeService service, IMessagesService<Folder, ItemId> folderItems, FSharpOption<bool> useTextBody)
    {
        Service = service;
        FolderItems = folderItems;
        IncludeAttachments = useTextBody != null && useTextBody.Value;
        MessageProperties = MessagePropertySets.BuildMessageProperties(IncludeAttachments, false);
        ItemProperties = MessagePropertySets.BuildMessageProperties(IncludeAttachments, true);
    }

    /// <summary>
    /// Marks read or deletes the fetched messages one after another through the messages service;
    /// the first failure ends the run with its error.
    /// </summary>
    internal static async Task<Unit> ApplyAfterFetchAsync(IMessagesService<Folder, ItemId> folderItems, ItemId[] itemIds, AfterFetchEmailOption option, CancellationToken token)
    {
        if (option == AfterFetchEmailOption.DoNothing)
        {
            return null;
        }
        if (option != AfterFetchEmailOption.MarkRead && option != AfterFetchEmailOption.DeleteOnServer)
        {
            throw new ArgumentOutOfRangeException(nameof(option));
        }
        foreach (ItemId itemId in itemIds)
        {
            token.ThrowIfCancellationRequested();
            FSharpResult<Unit, Exception> result = option == AfterFetchEmailOption.MarkRead
                ? await folderItems.MarkAsReadAsync(token, itemId).ConfigureAwait(false)
                : await folderItems.DeleteAsync(token, itemId).ConfigureAwait(false);
            if (result.IsError)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(result.ErrorValue).Throw();
            }
        }
        return null;
    }
}

internal static partial class EmailAttachmentHelpers
{
    internal sealed partial class ItemBatchJob
    {
        public override Ply<Unit> Invoke(Unit unit)
        {
            TaskAwaiter<Unit> awaiter = ExchangeMessagesFetcher.ApplyAfterFetchAsync(Context.FolderItems, ItemIds, Target.AfterFetch, Token).GetAwaiter();
            return TplPrimitives.Binder<Unit>.Await<TaskAwaiter<Unit>, Unit>(ref awaiter, new UnitAwaitStep(awaiter));
        }
    }

    [Serializable]
    internal sealed class UnitAwaitStep : FSharpFunc<Unit, Ply<Unit>>
    {
        public TaskAwaiter<Unit> Awaiter;

        internal UnitAwaitStep(TaskAwaiter<Unit> awaiter)
        {
            Awaiter = awaiter;
        }

        public override Ply<Unit> Invoke(Unit unit)
        {
            Awaiter.GetResult();
            return TplPrimitives.ret<Unit>(null);
        }
    }
}
