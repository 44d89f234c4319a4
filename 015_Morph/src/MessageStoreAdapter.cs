/*
 * Adapts an Exchange Web Services mailbox to the generic messages interface keyed by Folder and
 * ItemId. Each method builds one step object from MailOperations, passing it this adapter and its
 * own arguments, and runs that step as a Task through Ply's runAsTask. Results come back as
 * FSharpResult values whose error case is an Exception. The adapter instance, including its
 * Service field, is the state every step receives.
 */
using Microsoft.FSharp.Core;
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Exchange.WebServices.Data;

[Serializable]
internal sealed partial class MessageStoreAdapter : IMessagesService<Folder, ItemId>
{
  internal ExchangeService Service;
  /// <summary>
  /// The projection turns an EmailMessage into the returned value; propertySet and messageId go to
  /// the step unchanged.
  /// </summary>
  internal Task<FSharpResult<TResult, Exception>> ProjectMessageAsync<TResult>(FSharpFunc<EmailMessage, TResult> projection, PropertySet propertySet, ItemId messageId)
  {
    return Ply.TplPrimitives.runAsTask<FSharpResult<TResult, Exception>>(
               
                  new MailOperations.EmailBindTryStep<TResult>(this, projection, propertySet, messageId)
           ); 
  }

  /// <summary>
  /// MarkAsReadAsync and MarkAsUnreadAsync use the same MarkReadStep with isRead fixed to true and
  /// false.
  /// </summary>
  internal Task<FSharpResult<Unit, Exception>> SetReadStateAsync(bool isRead, ItemId messageId)
  {
    return Ply.TplPrimitives.runAsTask<FSharpResult<Unit, Exception>>(
               
                   new MailOperations.MarkReadStep(this, isRead, messageId)
            );
  }
  /// <summary>
  /// The whole messageIds array goes to a single step, which yields an array of results, each
  /// holding an ItemId or an Exception.
  /// </summary>
  Task<FSharpResult<ItemId, Exception>[]> IMessagesService<Folder, ItemId>.FindExistingMessages(CancellationToken cancellationToken, Folder folder, string[] messageIds)
  {
    return Ply.TplPrimitives.runAsTask<FSharpResult<ItemId, Exception>[]>(
               
                   new MailOperations.ItemBatchBindStep(this, folder, messageIds)
            );
  }

  Task<FSharpResult<ItemId, Exception>> IMessagesService<Folder, ItemId>.MoveToFolderAsync(CancellationToken cancellationToken, Folder folder, ItemId messageId)
  {
    return Ply.TplPrimitives.runAsTask<FSharpResult<ItemId, Exception>>(
               
                   new MailOperations.ItemMoveToFolderStep(this, folder, messageId)
            );
  }

  /// <summary>
  /// Only the message id reaches this step; no destination folder is passed.
  /// </summary>
  Task<FSharpResult<ItemId, Exception>> IMessagesService<Folder, ItemId>.MoveToTrashAsync(CancellationToken cancellationToken, ItemId messageId)
  {
    return Ply.TplPrimitives.runAsTask<FSharpResult<ItemId, Exception>>(
                
                   new MailOperations.ItemBindByIdStep(this, messageId)
            );
  }

  Task<FSharpResult<Unit, Exception>> IMessagesService<Folder, ItemId>.DeleteAsync(CancellationToken cancellationToken, ItemId messageId)
  {
    return Ply.TplPrimitives.runAsTask<FSharpResult<Unit, Exception>>(
              
                  new MailOperations.ItemHardDeleteStep(this, messageId)
            );
  }
  Task<FSharpResult<Unit, Exception>> IMessagesService<Folder, ItemId>.MarkAsReadAsync(CancellationToken cancellationToken, ItemId messageId)
  {
    return Ply.TplPrimitives.runAsTask<FSharpResult<Unit, Exception>>(
              
                   new MailOperations.MarkReadStep(this, true, messageId)
            );
  }
  Task<FSharpResult<Unit, Exception>> IMessagesService<Folder, ItemId>.MarkAsUnreadAsync(CancellationToken cancellationToken, ItemId messageId)
  {
    return Ply.TplPrimitives.runAsTask<FSharpResult<Unit, Exception>>(
               
                  new MailOperations.MarkReadStep(this, false, messageId)
            );
  }
  string IMessagesService<Folder, ItemId>.MessageIdToString(ItemId messageId)
  {
    // The text is whatever ItemId.ToString from the Exchange library produces for the id.
    return messageId.ToString();
  }
}
