/*
 * Builds the Exchange Web Services helpers (folder provider, message finder, message store and
 * fetcher) around the one ExchangeService held in the service field. The connector field goes only
 * to the folder provider.
 */
using System;
using Microsoft.Exchange.WebServices.Data;

internal sealed partial class ExchangeFolderSource : IEmailServiceFactory<Folder, ItemId, ItemId>
{
  /// <summary>
  /// Listener, pretty printing and request/response flags are all set before TraceEnabled is
  /// switched on.
  /// </summary>
  internal static void ConfigureTracing(ExchangeService exchangeService)
  {
    exchangeService.TraceListener = new MailOperations.EwsTraceListener();
    exchangeService.TraceEnablePrettyPrinting = true;
    exchangeService.TraceFlags = TraceFlags.EwsRequest | TraceFlags.EwsResponse;
    exchangeService.TraceEnabled = true;
  }

  internal ExchangeService GetService()
  {
    return service;
  }

  internal MessageStoreAdapter CreateItemService()
  {
    return new MessageStoreAdapter(service);
  }

  IFoldersService<Folder> IEmailServiceFactory<Folder, ItemId, ItemId>.CreateFoldersService()
  {
    return ExchangeFolderProvider.Create(service, connector);
  }

  IMessagesFinder<Folder, ItemId> IEmailServiceFactory<Folder, ItemId, ItemId>.CreateMessagesFinder()
  {
    return new FolderMessageSearch(service);
  }

  IMessagesService<Folder, ItemId> IEmailServiceFactory<Folder, ItemId, ItemId>.CreateMessagesService()
  {
    return new MessageStoreAdapter(service);
  }

  IMessageFetcher<ItemId> IEmailServiceFactory<Folder, ItemId, ItemId>.CreateMessagesFetcher()
  {
    // The fetcher gets a message store adapter of its own over the same service, and null for its
    // third argument.
    return new ExchangeMessagesFetcher(service, new MessageStoreAdapter(service), null);
  }

  /// <summary>
  /// Nothing is released here, so the service stays usable by any helpers already handed out.
  /// </summary>
  void IDisposable.Dispose()
  {
  }
}
