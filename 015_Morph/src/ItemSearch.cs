// The item search and the retry step the Exchange messages finder (FolderMessageSearch.cs) uses.
using System;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.FSharp.Core;
using Morph.Engine.Email;

#nullable disable

internal static class ItemSearch
{
    /// <summary>
    /// One page of the folder's items that pass the filter; a given property set replaces the
    /// view's.
    /// </summary>
    internal static FindItemsResults<Item> SearchFolderItems(FolderMessageSearch search, FolderId folderId, SearchFilter filter, ItemView view, FSharpOption<PropertySet> propertySet)
    {
        if (propertySet != null)
        {
            view.PropertySet = propertySet.Value;
        }
        return search.ExchangeService.FindItems(folderId, filter, view);
    }

    /// <summary>
    /// One attempt of a search: a folder that changed while it was read gives None, so the caller
    /// tries again; any other failure ends the search.
    /// </summary>
    [Serializable]
    internal sealed class DeferredOption<T> : FSharpFunc<int, FSharpOption<T>>
    {
        public FSharpFunc<Unit, T> Action;

        internal DeferredOption(FSharpFunc<Unit, T> action)
        {
            Action = action;
        }

        public override FSharpOption<T> Invoke(int attempt)
        {
            try
            {
                return FSharpOption<T>.Some(Action.Invoke(null));
            }
            catch (MailFolderChangedException)
            {
                return null;
            }
        }
    }
}
