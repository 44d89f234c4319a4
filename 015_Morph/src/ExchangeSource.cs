/*
 * Adapts an Exchange Web Services connection to the mail-source contract. Each factory method
 * wraps the same service instance in a new folders, finder, messages or fetcher object, so every
 * component sends its requests through one connection. Only the folders factory also receives the
 * store address.
 */
using System;
using Microsoft.Exchange.WebServices.Data;

/// Mail source backed by Exchange Web Services
internal sealed partial class ExchangeSource : MailSourceBase<Folder, ItemId, ItemId>
{
    /// <summary>
    /// Logs each EWS request and response body, pretty-printed, to the custom listener.
    /// TraceEnabled is set last, so the listener and flags are in place before tracing turns on.
    /// </summary>
    internal static void ConfigureTracing(ExchangeService serv)
    {
        serv.TraceListener = new ExchangeTracing.ExchangeTraceListener();
        serv.TraceEnablePrettyPrinting = true;
        serv.TraceFlags = TraceFlags.EwsRequest | TraceFlags.EwsResponse;
        serv.TraceEnabled = true;
    }

    internal ExchangeService GetExchangeService()
    {
        return service;
    }

    internal ExchangeMessagesService CreateExchangeMessagesService()
    {
        return new ExchangeMessagesService(service);
    }

    IFoldersService<Folder> MailSourceBase<Folder, ItemId, ItemId>.CreateFoldersService()
    {
        return ExchangeFoldersFactory.Create(service, storeAddress);
    }

    IMessagesFinder<Folder, ItemId> MailSourceBase<Folder, ItemId, ItemId>.CreateMessagesFinder()
    {
        return new ExchangeMessagesFinder(service);
    }

    IMessagesService<Folder, ItemId> MailSourceBase<Folder, ItemId, ItemId>.CreateMessagesService()
    {
        return new ExchangeMessagesService(service);
    }

    IMessagesFetcher<ItemId> MailSourceBase<Folder, ItemId, ItemId>.CreateMessagesFetcher()
    {
        // The fetcher gets its own new messages service over the shared connection, and null for
        // its third argument.
        return new ExchangeMessagesFetcher(service, new ExchangeMessagesService(service), null);
    }

    void IDisposable.Dispose()
    {
    }
}
