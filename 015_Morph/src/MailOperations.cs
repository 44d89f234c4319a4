internal static partial class MailOperations
{
    [System.Serializable]
    internal sealed class FindFolderByNameStep : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Ply.Ply<Microsoft.FSharp.Core.FSharpOption<Microsoft.Exchange.WebServices.Data.Folder>>>
    {
        /// <summary>
        /// The provider whose FolderCache property supplies the name-to-folder dictionary. Despite
        /// its name, this field holds the provider, not the dictionary.
        /// </summary>
        public ExchangeFolderProvider FolderCache;
        /// <summary>
        /// Key looked up in the dictionary. A null name makes Dictionary.ContainsKey throw
        /// ArgumentNullException.
        /// </summary>
        public string FolderName;
        /// <summary>
        /// DebuggerNonUserCode makes the debugger step over this constructor, which only stores its
        /// arguments.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal FindFolderByNameStep(ExchangeFolderProvider folderProvider, string folderName)
        {
            FolderCache = folderProvider;
            FolderName = folderName;
        }
        /// <summary>
        /// Looks a folder up by name in the provider's folder dictionary and returns it as an
        /// option inside an already completed Ply, so awaiting the result never waits.
        /// </summary>
        public override Ply.Ply<Microsoft.FSharp.Core.FSharpOption<Microsoft.Exchange.WebServices.Data.Folder>> Invoke(Microsoft.FSharp.Core.Unit unit)
        {
            // Value is read on each Invoke, so the lookup sees whatever dictionary the provider's
            // FolderCache yields at call time.
            System.Collections.Generic.Dictionary<string, Microsoft.Exchange.WebServices.Data.Folder> folders = FolderCache.FolderCache.Value;
            Microsoft.FSharp.Core.FSharpOption<Microsoft.Exchange.WebServices.Data.Folder> folder;
            // Matching follows the dictionary's own key comparer. For example, with an entry under
            // "Archive", FolderName "Archive" gives Some(folder), and a name with no entry gives
            // None instead of throwing KeyNotFoundException.
            if (folders.ContainsKey(FolderName))
            {
                folder = Microsoft.FSharp.Core.FSharpOption<Microsoft.Exchange.WebServices.Data.Folder>.Some(folders[FolderName]);
            }
            else
            {
                // A null FSharpOption is how F# represents None, so callers see a missing folder
                // as None.
                folder = null;
            }
            // The Ply is built from a ready value, so it completes synchronously.
            return new Ply.Ply<Microsoft.FSharp.Core.FSharpOption<Microsoft.Exchange.WebServices.Data.Folder>>(folder);
        }
    }
    /// <summary>
    /// Function object that builds the folder dictionary by calling GetFolderDictionary on the
    /// provider each time it is invoked. It keeps no result of its own.
    /// </summary>
    [System.Serializable]
    internal sealed class FolderCacheLoader : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, System.Collections.Generic.Dictionary<string, Microsoft.Exchange.WebServices.Data.Folder>>
    {
        /// <summary>
        /// Hidden from debugger variable windows by the DebuggerBrowsable attribute. This is the
        /// provider asked for the dictionary.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public ExchangeFolderProvider Session;
        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal FolderCacheLoader(ExchangeFolderProvider session)
        {
            Session = session;
        }
        public override System.Collections.Generic.Dictionary<string, Microsoft.Exchange.WebServices.Data.Folder> Invoke(Microsoft.FSharp.Core.Unit unit)
        {
            // Every Invoke makes a fresh call, and any exception from GetFolderDictionary
            // propagates to the caller unchanged.
            return Session.GetFolderDictionary();
        }
    }
    /// <summary>
    /// Function object that binds the provider's inbox folder through EWS and returns it in a
    /// completed Ply.
    /// </summary>
    [System.Serializable]
    internal sealed class FolderBindStep : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Ply.Ply<Microsoft.Exchange.WebServices.Data.Folder>>
    {
        public ExchangeFolderProvider Session;
        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal FolderBindStep(ExchangeFolderProvider session)
        {
            Session = session;
        }
        public override Ply.Ply<Microsoft.Exchange.WebServices.Data.Folder> Invoke(Microsoft.FSharp.Core.Unit unit)
        {
            // Folder.Bind is a synchronous round trip to the service using the provider's Service
            // and InboxFolderId. A failing bind throws out of Invoke rather than producing a
            // result value, so callers must catch it themselves.
            return new Ply.Ply<Microsoft.Exchange.WebServices.Data.Folder>(Microsoft.Exchange.WebServices.Data.Folder.Bind(Session.Service, Session.InboxFolderId));
        }
    }
    [System.Serializable]
    internal sealed partial class FolderNamesLoader : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Ply.Ply<System.Collections.Generic.IList<string>>>
    {
        /// <summary>
        /// Provider the folder names are read from.
        /// </summary>
        public ExchangeFolderProvider Session;
        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal FolderNamesLoader(ExchangeFolderProvider session)
        {
            Session = session;
        }
    }
    [System.Serializable]
    internal sealed partial class FolderListLoader : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Ply.Ply<System.Collections.Generic.IList<Microsoft.Exchange.WebServices.Data.Folder>>>
    {
        /// <summary>
        /// Provider the folder list is read from.
        /// </summary>
        public ExchangeFolderProvider Session;
        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal FolderListLoader(ExchangeFolderProvider session)
        {
            Session = session;
        }
    }
    [System.Serializable]
    internal sealed partial class ItemDeleteStep : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Ply.Ply<Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Core.Unit, System.Exception>>>
    {
        /// <summary>
        /// Message store adapter whose Service connection is used for the delete.
        /// </summary>
        public MessageStoreAdapter Context;
        /// <summary>
        /// Id of the message to delete.
        /// </summary>
        public Microsoft.Exchange.WebServices.Data.ItemId MessageId;
        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal ItemDeleteStep(MessageStoreAdapter context, Microsoft.Exchange.WebServices.Data.ItemId messageId)
        {
            Context = context;
            MessageId = messageId;
        }
    }
    /// <summary>
    /// Turns one GetItemResponse from a batch bind into Ok(item id) or Error(exception), and
    /// requires that a returned item sits in TargetFolder.
    /// </summary>
    [System.Serializable]
    internal sealed class GetItemResponseMapper : Microsoft.FSharp.Core.FSharpFunc<Microsoft.Exchange.WebServices.Data.GetItemResponse, Microsoft.FSharp.Core.FSharpResult<Microsoft.Exchange.WebServices.Data.ItemId, System.Exception>>
    {
        /// <summary>
        /// The folder every bound item must belong to. Its Id is compared with each item's parent,
        /// and its DisplayName goes into the wrong-folder error.
        /// </summary>
        public Microsoft.Exchange.WebServices.Data.Folder TargetFolder;
        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal GetItemResponseMapper(Microsoft.Exchange.WebServices.Data.Folder targetFolder)
        {
            TargetFolder = targetFolder;
        }
        public override Microsoft.FSharp.Core.FSharpResult<Microsoft.Exchange.WebServices.Data.ItemId, System.Exception> Invoke(Microsoft.Exchange.WebServices.Data.GetItemResponse response)
        {
            // The folder check runs first and only when the response carries an item. So a Success
            // or Warning response for an item in another folder still yields
            // Error(WrongMailMessageFolderException) rather than Ok.
            if (response.Item != null)
            {
                Microsoft.Exchange.WebServices.Data.FolderId parentFolderId = response.Item.ParentFolderId;
                Microsoft.Exchange.WebServices.Data.FolderId targetFolderId = TargetFolder.Id;
                // F# generic equality on FolderId, a type not defined in F#, falls back to
                // FolderId's Object.Equals rather than plain reference comparison.
                if (!Microsoft.FSharp.Core.LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<Microsoft.Exchange.WebServices.Data.FolderId>(parentFolderId, targetFolderId))
                {
                    Morph.CSContracts.WrongMailMessageFolderException error = new Morph.CSContracts.WrongMailMessageFolderException(TargetFolder.DisplayName);
                    return Microsoft.FSharp.Core.FSharpResult<Microsoft.Exchange.WebServices.Data.ItemId, System.Exception>.NewError(error);
                }
            }
            // Reached when the response has no item or the item is in TargetFolder. The service's
            // overall result then decides the outcome.
            switch (response.Result)
            {
                case Microsoft.Exchange.WebServices.Data.ServiceResult.Success:
                // A Warning is treated the same as Success, so the item's id is returned as Ok.
                case Microsoft.Exchange.WebServices.Data.ServiceResult.Warning:
                    return Microsoft.FSharp.Core.FSharpResult<Microsoft.Exchange.WebServices.Data.ItemId, System.Exception>.NewOk(response.Item.Id);
                case Microsoft.Exchange.WebServices.Data.ServiceResult.Error:
                    // ErrorItemNotFound is singled out so callers can tell a missing message
                    // (MailMessageNotFoundException) from other service failures. Those become a
                    // plain Exception carrying the service's ErrorMessage.
                    if (response.ErrorCode == Microsoft.Exchange.WebServices.Data.ServiceError.ErrorItemNotFound)
                    {
                        return Microsoft.FSharp.Core.FSharpResult<Microsoft.Exchange.WebServices.Data.ItemId, System.Exception>.NewError(new Morph.CSContracts.MailMessageNotFoundException());
                    }
                    return Microsoft.FSharp.Core.FSharpResult<Microsoft.Exchange.WebServices.Data.ItemId, System.Exception>.NewError(new System.Exception(response.ErrorMessage));
                default:
                    // Any other ServiceResult value throws instead of returning Error. Inside
                    // ItemBatchBindStep this escapes Invoke and ends the whole batch without a
                    // result array.
                    throw new Morph.CSContracts.Exceptions.UnsupportedEnumValueException(response.Result);
            }
        }
    }
    [System.Serializable]
    internal sealed partial class ItemIdResultAwaiter : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Ply.Ply<Microsoft.FSharp.Core.FSharpResult<Microsoft.Exchange.WebServices.Data.ItemId, System.Exception>>>
    {
        /// <summary>
        /// Awaiter of a task yielding an ItemId result, stored at construction and hidden from
        /// debugger views.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public System.Runtime.CompilerServices.TaskAwaiter<Microsoft.FSharp.Core.FSharpResult<Microsoft.Exchange.WebServices.Data.ItemId, System.Exception>> Awaiter;
        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal ItemIdResultAwaiter(System.Runtime.CompilerServices.TaskAwaiter<Microsoft.FSharp.Core.FSharpResult<Microsoft.Exchange.WebServices.Data.ItemId, System.Exception>> awaiter)
        {
            Awaiter = awaiter;
        }
    }
    /// <summary>
    /// Stateless action that permanently deletes a bound message. Its shape, EmailMessage to Unit,
    /// fits the Projection field of EmailBindProjectStep and EmailBindTryStep.
    /// </summary>
    [System.Serializable]
    internal sealed class EmailDeleteAction : Microsoft.FSharp.Core.FSharpFunc<Microsoft.Exchange.WebServices.Data.EmailMessage, Microsoft.FSharp.Core.Unit>
    {
        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal EmailDeleteAction() { }
        /// <summary>
        /// One shared instance suffices because the action holds no state.
        /// </summary>
        internal static readonly MailOperations.EmailDeleteAction Instance = new MailOperations.EmailDeleteAction();
        public override Microsoft.FSharp.Core.Unit Invoke(Microsoft.Exchange.WebServices.Data.EmailMessage message)
        {
            // HardDelete removes the item permanently instead of moving it to Deleted Items.
            // EmailMoveToWellKnownFolderAction, by contrast, moves the item there.
            message.Delete(Microsoft.Exchange.WebServices.Data.DeleteMode.HardDelete);
            // F# represents unit as null, so returning null is the unit result.
            return null;
        }
    }
    [System.Serializable]
    internal sealed partial class MarkReadStep : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Ply.Ply<Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Core.Unit, System.Exception>>>
    {
        /// <summary>
        /// Adapter whose service connection performs the read-state change.
        /// </summary>
        public MessageStoreAdapter Context;
        /// <summary>
        /// Read state to apply: true marks the message read, false marks it unread.
        /// </summary>
        public bool MarkAsRead;
        /// <summary>
        /// Id of the message whose read state is changed.
        /// </summary>
        public Microsoft.Exchange.WebServices.Data.ItemId MessageId;
        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal MarkReadStep(MessageStoreAdapter context, bool markAsRead, Microsoft.Exchange.WebServices.Data.ItemId messageId)
        {
            Context = context;
            MarkAsRead = markAsRead;
            MessageId = messageId;
        }
    }
    [System.Serializable]
    internal sealed partial class ItemMoveToFolderStep : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Ply.Ply<Microsoft.FSharp.Core.FSharpResult<Microsoft.Exchange.WebServices.Data.ItemId, System.Exception>>>
    {
        /// <summary>
        /// Adapter whose service connection performs the move.
        /// </summary>
        public MessageStoreAdapter Context;
        /// <summary>
        /// Destination folder of the move.
        /// </summary>
        public Microsoft.Exchange.WebServices.Data.Folder TargetFolder;
        /// <summary>
        /// Id of the message to move.
        /// </summary>
        public Microsoft.Exchange.WebServices.Data.ItemId MessageId;
        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal ItemMoveToFolderStep(MessageStoreAdapter context, Microsoft.Exchange.WebServices.Data.Folder targetFolder, Microsoft.Exchange.WebServices.Data.ItemId messageId)
        {
            Context = context;
            TargetFolder = targetFolder;
            MessageId = messageId;
        }
    }
    [System.Serializable]
    internal sealed partial class ItemHardDeleteStep : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Ply.Ply<Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Core.Unit, System.Exception>>>
    {
        /// <summary>
        /// Adapter whose service connection performs the hard delete.
        /// </summary>
        public MessageStoreAdapter Context;
        /// <summary>
        /// Id of the message to delete permanently.
        /// </summary>
        public Microsoft.Exchange.WebServices.Data.ItemId MessageId;
        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal ItemHardDeleteStep(MessageStoreAdapter context, Microsoft.Exchange.WebServices.Data.ItemId messageId)
        {
            Context = context;
            MessageId = messageId;
        }
    }
    /// <summary>
    /// Binds one email with the given property set, applies Projection to it, and wraps the
    /// projected value as Ok in a completed Ply.
    /// </summary>
    [System.Serializable]
    internal sealed class EmailBindProjectStep<T0> : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Ply.Ply<Microsoft.FSharp.Core.FSharpResult<T0, System.Exception>>>
    {
        public MessageStoreAdapter Context;
        /// <summary>
        /// Function applied to the bound message. It may make service calls itself, as the delete,
        /// read-state and move actions do, so those side effects happen inside this step.
        /// </summary>
        public Microsoft.FSharp.Core.FSharpFunc<Microsoft.Exchange.WebServices.Data.EmailMessage, T0> Projection;
        /// <summary>
        /// Properties loaded by the bind. In EWS, reading a property the set did not load throws,
        /// so the projection can only use what this set requests.
        /// </summary>
        public Microsoft.Exchange.WebServices.Data.PropertySet Properties;
        public Microsoft.Exchange.WebServices.Data.ItemId MessageId;
        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal EmailBindProjectStep(MessageStoreAdapter context, Microsoft.FSharp.Core.FSharpFunc<Microsoft.Exchange.WebServices.Data.EmailMessage, T0> projection, Microsoft.Exchange.WebServices.Data.PropertySet properties, Microsoft.Exchange.WebServices.Data.ItemId messageId)
        {
            Context = context;
            Projection = projection;
            Properties = properties;
            MessageId = messageId;
        }
        /// <summary>
        /// There is no exception handling here, so a failing Bind or a throwing Projection
        /// propagates out of Invoke and this step never produces Error itself. EmailBindTryStep
        /// wraps this step to turn those exceptions into Error.
        /// </summary>
        public override Ply.Ply<Microsoft.FSharp.Core.FSharpResult<T0, System.Exception>> Invoke(Microsoft.FSharp.Core.Unit unit)
        {
            // The bind must come first because the projection works on the loaded message object.
            Microsoft.Exchange.WebServices.Data.EmailMessage message = Microsoft.Exchange.WebServices.Data.EmailMessage.Bind(Context.Service, MessageId, Properties);
            T0 projected = Projection.Invoke(message);
            Microsoft.FSharp.Core.FSharpResult<T0, System.Exception> result = Microsoft.FSharp.Core.FSharpResult<T0, System.Exception>.NewOk(projected);
            return new Ply.Ply<Microsoft.FSharp.Core.FSharpResult<T0, System.Exception>>(result);
        }
    }
    [System.Serializable]
    internal sealed partial class ItemDeleteAwaiter : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Ply.Ply<Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Core.Unit, System.Exception>>>
    {
        /// <summary>
        /// Awaiter of a task yielding a unit result for a delete, hidden from debugger views.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public System.Runtime.CompilerServices.TaskAwaiter<Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Core.Unit, System.Exception>> Awaiter;
        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal ItemDeleteAwaiter(System.Runtime.CompilerServices.TaskAwaiter<Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Core.Unit, System.Exception>> awaiter)
        {
            Awaiter = awaiter;
        }
    }
    [System.Serializable]
    internal sealed partial class ItemMarkReadAwaiter : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Ply.Ply<Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Core.Unit, System.Exception>>>
    {
        /// <summary>
        /// Awaiter of a task yielding a unit result for a mark-read operation, hidden from debugger
        /// views.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public System.Runtime.CompilerServices.TaskAwaiter<Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Core.Unit, System.Exception>> Awaiter;
        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal ItemMarkReadAwaiter(System.Runtime.CompilerServices.TaskAwaiter<Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Core.Unit, System.Exception>> awaiter)
        {
            Awaiter = awaiter;
        }
    }
    /// <summary>
    /// Action that sets a bound message's read flag to ReadState and saves the change on the
    /// server.
    /// </summary>
    [System.Serializable]
    internal sealed class EmailSetReadAction : Microsoft.FSharp.Core.FSharpFunc<Microsoft.Exchange.WebServices.Data.EmailMessage, Microsoft.FSharp.Core.Unit>
    {
        public bool ReadState;
        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal EmailSetReadAction(bool readState)
        {
            ReadState = readState;
        }
        public override Microsoft.FSharp.Core.Unit Invoke(Microsoft.Exchange.WebServices.Data.EmailMessage message)
        {
            // The property must be set before Update, because Update sends the changes made on
            // this object since it was bound.
            message.IsRead = ReadState;
            // AutoResolve lets the service resolve a change made since the bind instead of
            // rejecting the update.
            message.Update(Microsoft.Exchange.WebServices.Data.ConflictResolutionMode.AutoResolve);
            return null;
        }
    }
    [System.Serializable]
    internal sealed partial class ItemMoveAwaiter : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Ply.Ply<Microsoft.FSharp.Core.FSharpResult<Microsoft.Exchange.WebServices.Data.ItemId, System.Exception>>>
    {
        /// <summary>
        /// Awaiter of a task yielding an ItemId result for a move, hidden from debugger views.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public System.Runtime.CompilerServices.TaskAwaiter<Microsoft.FSharp.Core.FSharpResult<Microsoft.Exchange.WebServices.Data.ItemId, System.Exception>> Awaiter;
        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal ItemMoveAwaiter(System.Runtime.CompilerServices.TaskAwaiter<Microsoft.FSharp.Core.FSharpResult<Microsoft.Exchange.WebServices.Data.ItemId, System.Exception>> awaiter)
        {
            Awaiter = awaiter;
        }
    }
    /// <summary>
    /// Binds a batch of message ids in one service call and checks each response against
    /// TargetFolder through GetItemResponseMapper.
    /// </summary>
    [System.Serializable]
    internal sealed class ItemBatchBindStep : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Ply.Ply<Microsoft.FSharp.Core.FSharpResult<Microsoft.Exchange.WebServices.Data.ItemId, System.Exception>[]>>
    {
        public MessageStoreAdapter Context;
        public Microsoft.Exchange.WebServices.Data.Folder TargetFolder;
        /// <summary>
        /// Ids as strings; each is turned into an ItemId before the call.
        /// </summary>
        public string[] MessageIds;
        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal ItemBatchBindStep(MessageStoreAdapter context, Microsoft.Exchange.WebServices.Data.Folder targetFolder, string[] messageIds)
        {
            Context = context;
            TargetFolder = targetFolder;
            MessageIds = messageIds;
        }
        public override Ply.Ply<Microsoft.FSharp.Core.FSharpResult<Microsoft.Exchange.WebServices.Data.ItemId, System.Exception>[]> Invoke(Microsoft.FSharp.Core.Unit unit)
        {
            Microsoft.FSharp.Core.FSharpFunc<Microsoft.Exchange.WebServices.Data.GetItemResponse, Microsoft.FSharp.Core.FSharpResult<Microsoft.Exchange.WebServices.Data.ItemId, System.Exception>> mapper = new MailOperations.GetItemResponseMapper(TargetFolder);
            // An empty id list returns an empty result array at once and skips the service call.
            if (MessageIds.Length == 0)
            {
                return new Ply.Ply<Microsoft.FSharp.Core.FSharpResult<Microsoft.Exchange.WebServices.Data.ItemId, System.Exception>[]>(System.Array.Empty<Microsoft.FSharp.Core.FSharpResult<Microsoft.Exchange.WebServices.Data.ItemId, System.Exception>>());
            }
            Microsoft.Exchange.WebServices.Data.ItemId[] itemIds;
            // Builds one ItemId per input string at the same index, so converted[i] comes from
            // MessageIds[i].
            Microsoft.Exchange.WebServices.Data.ItemId[] converted = new Microsoft.Exchange.WebServices.Data.ItemId[MessageIds.Length];
            int index = 0;
            for (; index < converted.Length; index = index + 1)
            {
                converted[index] = new Microsoft.Exchange.WebServices.Data.ItemId(MessageIds[index]);
            }
            itemIds = converted;
            // All ids go to the service in a single BindToItems request that loads
            // MessagePropertySets.ExtendedPropertySet.
            Microsoft.Exchange.WebServices.Data.ServiceResponseCollection<Microsoft.Exchange.WebServices.Data.GetItemResponse> responses = Context.Service.BindToItems(itemIds, MessagePropertySets.ExtendedPropertySet);
            // SeqModule.ToArray forces the lazy map, so every response is mapped inside Invoke and
            // any exception from the mapper surfaces here. For example, responses [Success in
            // TargetFolder, Error ErrorItemNotFound] give [Ok(id),
            // Error(MailMessageNotFoundException)], in the order of the response collection.
            Ply.Ply<Microsoft.FSharp.Core.FSharpResult<Microsoft.Exchange.WebServices.Data.ItemId, System.Exception>[]> result = new Ply.Ply<Microsoft.FSharp.Core.FSharpResult<Microsoft.Exchange.WebServices.Data.ItemId, System.Exception>[]>(Microsoft.FSharp.Collections.SeqModule.ToArray<Microsoft.FSharp.Core.FSharpResult<Microsoft.Exchange.WebServices.Data.ItemId, System.Exception>>(Microsoft.FSharp.Collections.SeqModule.Map<Microsoft.Exchange.WebServices.Data.GetItemResponse, Microsoft.FSharp.Core.FSharpResult<Microsoft.Exchange.WebServices.Data.ItemId, System.Exception>>(mapper, responses)));
            return result;
        }
    }
    [System.Serializable]
    internal sealed partial class ItemHardDeleteAwaiter : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Ply.Ply<Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Core.Unit, System.Exception>>>
    {
        /// <summary>
        /// Awaiter of a task yielding a unit result for a hard delete, hidden from debugger views.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public System.Runtime.CompilerServices.TaskAwaiter<Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Core.Unit, System.Exception>> Awaiter;
        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal ItemHardDeleteAwaiter(System.Runtime.CompilerServices.TaskAwaiter<Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Core.Unit, System.Exception>> awaiter)
        {
            Awaiter = awaiter;
        }
    }
    [System.Serializable]
    internal sealed partial class ItemBindByIdStep : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Ply.Ply<Microsoft.FSharp.Core.FSharpResult<Microsoft.Exchange.WebServices.Data.ItemId, System.Exception>>>
    {
        /// <summary>
        /// Adapter whose service connection performs the bind.
        /// </summary>
        public MessageStoreAdapter Context;
        /// <summary>
        /// Id of the message to bind.
        /// </summary>
        public Microsoft.Exchange.WebServices.Data.ItemId MessageId;
        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal ItemBindByIdStep(MessageStoreAdapter context, Microsoft.Exchange.WebServices.Data.ItemId messageId)
        {
            Context = context;
            MessageId = messageId;
        }
    }
    [System.Serializable]
    internal sealed partial class ItemReadStateAwaiter : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Ply.Ply<Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Core.Unit, System.Exception>>>
    {
        /// <summary>
        /// Awaiter of a task yielding a unit result for a read-state operation, hidden from
        /// debugger views.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
        public System.Runtime.CompilerServices.TaskAwaiter<Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Core.Unit, System.Exception>> Awaiter;
        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal ItemReadStateAwaiter(System.Runtime.CompilerServices.TaskAwaiter<Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Core.Unit, System.Exception>> awaiter)
        {
            Awaiter = awaiter;
        }
    }
    /// <summary>
    /// Action that moves a bound message to TargetFolder and returns the id the message has after
    /// the move.
    /// </summary>
    [System.Serializable]
    internal sealed class EmailMoveToFolderAction : Microsoft.FSharp.Core.FSharpFunc<Microsoft.Exchange.WebServices.Data.EmailMessage, Microsoft.Exchange.WebServices.Data.ItemId>
    {
        public MessageStoreAdapter Context;
        public Microsoft.Exchange.WebServices.Data.Folder TargetFolder;
        /// <summary>
        /// Property set used when the moved item is bound again.
        /// </summary>
        public Microsoft.Exchange.WebServices.Data.PropertySet Properties;
        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal EmailMoveToFolderAction(MessageStoreAdapter context, Microsoft.Exchange.WebServices.Data.Folder targetFolder, Microsoft.Exchange.WebServices.Data.PropertySet properties)
        {
            Context = context;
            TargetFolder = targetFolder;
            Properties = properties;
        }
        public override Microsoft.Exchange.WebServices.Data.ItemId Invoke(Microsoft.Exchange.WebServices.Data.EmailMessage message)
        {
            // Move takes the destination by folder id and returns the item that now represents the
            // message in its new location.
            Microsoft.Exchange.WebServices.Data.Item movedItem = message.Move(TargetFolder.Id);
            // The moved item is bound again by the id Move returned, and that item's Id is the
            // result. The pre-move id is not reused because EWS gives a moved item a new id.
            return Microsoft.Exchange.WebServices.Data.EmailMessage.Bind(Context.Service, movedItem.Id, Properties).Id;
        }
    }
    /// <summary>
    /// Performs the same bind and projection as EmailBindProjectStep, but runs it through Ply's
    /// tryWith so any exception from the bind or the projection becomes an Error result instead of
    /// escaping.
    /// </summary>
    [System.Serializable]
    internal sealed class EmailBindTryStep<T0> : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Ply.Ply<Microsoft.FSharp.Core.FSharpResult<T0, System.Exception>>>
    {
        public MessageStoreAdapter Context;
        public Microsoft.FSharp.Core.FSharpFunc<Microsoft.Exchange.WebServices.Data.EmailMessage, T0> Projection;
        public Microsoft.Exchange.WebServices.Data.PropertySet Properties;
        public Microsoft.Exchange.WebServices.Data.ItemId MessageId;
        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal EmailBindTryStep(MessageStoreAdapter context, Microsoft.FSharp.Core.FSharpFunc<Microsoft.Exchange.WebServices.Data.EmailMessage, T0> projection, Microsoft.Exchange.WebServices.Data.PropertySet properties, Microsoft.Exchange.WebServices.Data.ItemId messageId)
        {
            Context = context;
            Projection = projection;
            Properties = properties;
            MessageId = messageId;
        }
        public override Ply.Ply<Microsoft.FSharp.Core.FSharpResult<T0, System.Exception>> Invoke(Microsoft.FSharp.Core.Unit unit)
        {
            // A new EmailBindProjectStep is built on each Invoke from this step's fields.
            // ExceptionResultStep treats every exception type alike, so a missing message, a
            // network failure or a projection failure all come back as Error(exception).
            return Ply.TplPrimitives.tryWith<Microsoft.FSharp.Core.FSharpResult<T0, System.Exception>>(new MailOperations.EmailBindProjectStep<T0>(Context, Projection, Properties, MessageId), MailOperations.ExceptionResultStep<T0>.Instance);
        }
    }
    [System.Serializable]
    internal sealed partial class ItemReadStateStep : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Ply.Ply<Microsoft.FSharp.Core.FSharpResult<Microsoft.FSharp.Core.Unit, System.Exception>>>
    {
        /// <summary>
        /// Adapter whose service connection reads the read state.
        /// </summary>
        public MessageStoreAdapter Context;
        /// <summary>
        /// Id of the message whose read state is read.
        /// </summary>
        public Microsoft.Exchange.WebServices.Data.ItemId MessageId;
        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal ItemReadStateStep(MessageStoreAdapter context, Microsoft.Exchange.WebServices.Data.ItemId messageId)
        {
            Context = context;
            MessageId = messageId;
        }
    }
    /// <summary>
    /// Action that moves a bound message to the DeletedItems well-known folder and returns the
    /// moved item's id. Unlike EmailDeleteAction's hard delete, this keeps the message recoverable.
    /// </summary>
    [System.Serializable]
    internal sealed class EmailMoveToWellKnownFolderAction : Microsoft.FSharp.Core.FSharpFunc<Microsoft.Exchange.WebServices.Data.EmailMessage, Microsoft.Exchange.WebServices.Data.ItemId>
    {
        public MessageStoreAdapter Context;
        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal EmailMoveToWellKnownFolderAction(MessageStoreAdapter context)
        {
            Context = context;
        }
        public override Microsoft.Exchange.WebServices.Data.ItemId Invoke(Microsoft.Exchange.WebServices.Data.EmailMessage message)
        {
            Microsoft.Exchange.WebServices.Data.Item movedItem = message.Move(Microsoft.Exchange.WebServices.Data.WellKnownFolderName.DeletedItems);
            // Binding again with IdOnly fetches just the identifier, the only property used from
            // the result.
            return Microsoft.Exchange.WebServices.Data.EmailMessage.Bind(Context.Service, movedItem.Id, Microsoft.Exchange.WebServices.Data.PropertySet.IdOnly).Id;
        }
    }
    /// <summary>
    /// Handler that turns a caught exception into Error, wrapped in a completed Ply, for use as the
    /// handler of tryWith.
    /// </summary>
    [System.Serializable]
    internal sealed class ExceptionResultStep<T0> : Microsoft.FSharp.Core.FSharpFunc<System.Exception, Ply.Ply<Microsoft.FSharp.Core.FSharpResult<T0, System.Exception>>>
    {
        [System.Diagnostics.DebuggerNonUserCodeAttribute]
        internal ExceptionResultStep() { }
        /// <summary>
        /// Static fields of a generic class exist once per closed type, so there is one shared
        /// instance for each T0.
        /// </summary>
        internal static readonly MailOperations.ExceptionResultStep<T0> Instance = new MailOperations.ExceptionResultStep<T0>();
        public override Ply.Ply<Microsoft.FSharp.Core.FSharpResult<T0, System.Exception>> Invoke(System.Exception exception)
        {
            // The exception object is passed through as-is, so callers can still match on its
            // type, for example MailMessageNotFoundException.
            Microsoft.FSharp.Core.FSharpResult<T0, System.Exception> result = Microsoft.FSharp.Core.FSharpResult<T0, System.Exception>.NewError(exception);
            return new Ply.Ply<Microsoft.FSharp.Core.FSharpResult<T0, System.Exception>>(result);
        }
    }
}
