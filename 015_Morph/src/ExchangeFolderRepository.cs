/*
 * Turns an Exchange Web Services connection into the folder, finder, message-service and fetcher
 * components the package base class asks for. Each factory builds a fresh EWS-backed object over
 * the same Service instance, so all components share one mailbox session. ConfigureTracing sends
 * pretty-printed request and response traces to a custom listener. Dispose releases nothing here.
 */
using Microsoft.Exchange.WebServices.Data;
using MimeKit;
using Morph.CSContracts;
using Morph.DataServices;
using Morph.DataServices.Interfaces;
using Morph.FSContracts;
using System;
using static Morph.CSContracts.Functions;

[Serializable]
internal sealed partial class ExchangeFolderRepository : DataServiceBasedPackage<Microsoft.Exchange.WebServices.Data.Folder, ItemId, ItemId>
{
    internal static void ConfigureTracing(ExchangeService service)
    {
        service.TraceListener = new EewsTraceListener();
        service.TraceEnablePrettyPrinting = true;
        // Only request and response payloads are traced, not the other EWS trace categories.
        service.TraceFlags = TraceFlags.EwsRequest | TraceFlags.EwsResponse;
        // Listener, formatting and flags are set before tracing is switched on, so tracing starts
        // with them already in place.
        service.TraceEnabled = true;
    }

    internal ExchangeService GetExchangeService() => Service;

    internal ExchangeMessagesService CreateItemService()
    {

        return new ExchangeMessagesService(Service);

    }

    IFoldersService<Microsoft.Exchange.WebServices.Data.Folder> DataServiceBasedPackage<Microsoft.Exchange.WebServices.Data.Folder, ItemId, ItemId>.CreateFoldersService()
    {
        return ExchangeFolderNamesService.CreateUsingLookingForWellKnownFolders(Service, ExchangeConnector);
    }

    IMessagesFinder<Microsoft.Exchange.WebServices.Data.Folder, ItemId> DataServiceBasedPackage<Microsoft.Exchange.WebServices.Data.Folder, ItemId, ItemId>.CreateMessagesFinder()
    {
        return new ExchangeMessagesFinder(Service);
    }

    IMessagesService<Microsoft.Exchange.WebServices.Data.Folder, ItemId> DataServiceBasedPackage<Microsoft.Exchange.WebServices.Data.Folder, ItemId, ItemId>.CreateMessagesService()
    {
        return new ExchangeMessagesService(Service);
    }

    IMessagesFetcher<ItemId> DataServiceBasedPackage<Microsoft.Exchange.WebServices.Data.Folder, ItemId, ItemId>.CreateMessagesFetcher()
    {
        // The fetcher gets its own ExchangeMessagesService over the same Service, and its third
        // argument is passed as null.
        return new MessagesFetcher(Service, new ExchangeMessagesService(Service), null);
    }

    void IDisposable.Dispose()
    {
    }
}
