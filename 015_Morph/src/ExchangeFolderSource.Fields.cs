// The state of an Exchange folder source (src/ExchangeFolderSource.cs): the EWS service built from the
// connector's server address, version and credentials, and the connector its folder lookups read.
using System;
using System.Threading;
using Microsoft.Exchange.WebServices.Data;
using Morph.CSContracts.DataConnectors;

internal sealed partial class ExchangeFolderSource
{
    internal readonly ExchangeService service;
    internal readonly ExchangeDataConnector connector;

    internal ExchangeFolderSource(ExchangeService service, ExchangeDataConnector connector)
    {
        this.service = service;
        this.connector = connector;
    }

    internal ExchangeService Service => service;

    internal static ExchangeFolderSource Create(ExchangeDataConnector connector, CancellationToken cancellationToken)
    {
        return Connect(connector, cancellationToken);
    }

    internal static ExchangeFolderSource Connect(ExchangeDataConnector connector, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        ExchangeService exchangeService = new ExchangeService(connector.Version, TimeZoneInfo.Local);
        if (connector.UseWindowsCredentials)
        {
            exchangeService.UseDefaultCredentials = true;
        }
        else
        {
            exchangeService.Credentials = new WebCredentials(connector.UserName, connector.Password);
        }
        exchangeService.Url = new Uri(connector.ServerAddress);
        return new ExchangeFolderSource(exchangeService, connector);
    }
}
