// The state of the Exchange messages finder (FolderMessageSearch.cs) and its retried search.
using System;
using System.Threading;
using Microsoft.Exchange.WebServices.Data;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.Engine.Email;

#nullable disable

internal sealed partial class FolderMessageSearch
{
    internal FolderMessageSearch(ExchangeService exchangeService)
    {
        ExchangeService = exchangeService;
    }

    /// <summary>
    /// The search, tried again (up to three times in all) when the folder changed under it.
    /// </summary>
    internal Item[] FindItemsWithRetries(Folder folder, MessagesFilter filter, EmailAttachmentsSimpleFilter attachmentsFilter, MessagesSearchMode mode, CancellationToken cancel)
    {
        return RetryUpToThreeTimes(cancel, FSharpFunc<Unit, Item[]>.FromConverter(_ => FindItems(folder, filter, attachmentsFilter, mode, cancel)));
    }
}
