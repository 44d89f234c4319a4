using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.Integrators;
using Newtonsoft.Json.Linq;

#nullable enable
namespace Morph.DataDrivers.GoogleApi.Analytics;

/// <summary>
/// The Universal Analytics (v3) list readers GoogleUniversalAnalyticsDriver delegates to: each takes the connector,
/// signs in as the driver does and reads every page of one list ("items", then "nextLink").
/// </summary>
public abstract class GoogleUniversalAnalyticsReader
{
    private readonly GoogleAnalyticsDataConnector connector;

    protected GoogleUniversalAnalyticsReader(GoogleAnalyticsDataConnector connector)
    {
        this.connector = connector ?? throw new ArgumentNullException(nameof(connector));
    }

    protected async Task<List<JToken>> ReadAllItems(string url, CancellationToken token)
    {
        using var client = new HttpClient(new HttpClientHandler { AutomaticDecompression = DecompressionMethods.GZip });
        IntegratorRequestService service = IntegratorRequestService.ForClient(client)
            .ConfigureAuth(a => a.UseOAuth2(connector))
            .WithThrottle(connector.Throttle.Value)
            .UsingFallbackRetryStrategy(2000, 1000, 3)
            .WithErrorService(new GoogleSharedErrorService());
        var items = new List<JToken>();
        string? next = url;
        while (next != null)
        {
            JToken page = await service.GetRequest(next).ExecuteGetJToken(token).ConfigureAwait(false);
            if (page.Type != JTokenType.Object)
            {
                break;
            }
            items.AddRange(page["items"]?.Children() ?? Enumerable.Empty<JToken>());
            next = page.Value<string>("nextLink");
        }
        return items;
    }
}

/// <summary>Reads the account summaries: accounts, their web properties and their views.</summary>
public sealed class GoogleUniversalAnalyticsAccountsDriver : GoogleUniversalAnalyticsReader
{
    public GoogleUniversalAnalyticsAccountsDriver(GoogleAnalyticsDataConnector connector) : base(connector) { }

    public async Task<IList<GaAccount>> GetAllAccounts(CancellationToken token)
    {
        var items = await ReadAllItems(GoogleUniversalAnalyticsDriver.ManagementURI + "/accountSummaries", token).ConfigureAwait(false);
        return items.Select(a => new GaAccount
        {
            Id = a.Value<string>("id") ?? string.Empty,
            Name = a.Value<string>("name") ?? string.Empty,
            Properties = (a["webProperties"]?.Children() ?? Enumerable.Empty<JToken>()).Select(p => new GaProperty
            {
                Id = p.Value<string>("id") ?? string.Empty,
                Name = p.Value<string>("name") ?? string.Empty,
                Views = (p["profiles"]?.Children() ?? Enumerable.Empty<JToken>()).Select(v => new GaView
                {
                    Id = v.Value<string>("id") ?? string.Empty,
                    Name = v.Value<string>("name") ?? string.Empty
                }).ToArray()
            }).ToArray()
        }).ToList();
    }
}

/// <summary>Reads the segments the user can use.</summary>
public sealed class GoogleUniversalAnalyticsSegmentsDriver : GoogleUniversalAnalyticsReader
{
    public GoogleUniversalAnalyticsSegmentsDriver(GoogleAnalyticsDataConnector connector) : base(connector) { }

    public async Task<IList<GaSegment>> GetAllSegments(CancellationToken token)
    {
        var items = await ReadAllItems(GoogleUniversalAnalyticsDriver.ManagementURI + "/segments", token).ConfigureAwait(false);
        return items.Select(s => new GaSegment
        {
            Id = s.Value<string>("segmentId") ?? s.Value<string>("id") ?? string.Empty,
            Name = s.Value<string>("name") ?? string.Empty
        }).ToList();
    }
}

/// <summary>Reads the metadata columns (metrics and dimensions, told apart by attributes.type).</summary>
public sealed class GoogleUniversalAnalyticsColumnsDriver : GoogleUniversalAnalyticsReader
{
    public GoogleUniversalAnalyticsColumnsDriver(GoogleAnalyticsDataConnector connector) : base(connector) { }

    public async Task<IList<GaColumn>> GetAllColumns(CancellationToken token)
    {
        var items = await ReadAllItems(GoogleUniversalAnalyticsDriver.MetadataURI + "/columns", token).ConfigureAwait(false);
        return items.Select(c => new GaColumn(
            c.Value<string>("id") ?? string.Empty,
            c["attributes"]?.Value<string>("uiName") ?? string.Empty,
            string.Equals(c["attributes"]?.Value<string>("type"), "METRIC", StringComparison.OrdinalIgnoreCase))).ToList();
    }
}
