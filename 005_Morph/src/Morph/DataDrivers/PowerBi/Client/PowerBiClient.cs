using System;
using System.Net.Http;

namespace Morph.DataDrivers.PowerBi.Client;

/// <summary>
/// The Power BI REST API clients of one access token: each request carries the current token,
/// which SetAccessToken replaces (after a renewal) for every client at once.
/// </summary>
public sealed class PowerBiClient : IDisposable
{
    /// <summary>Base address of the Power BI REST API; the clients' paths start below it.</summary>
    public const string ApiBaseUrl = "https://api.powerbi.com/v1.0/";

    private string accessToken;

    public PowerBiClient(string accessToken)
        : this(accessToken, null)
    {
    }

    public PowerBiClient(string accessToken, TimeSpan timeout)
        : this(accessToken, (TimeSpan?)timeout)
    {
    }

    private PowerBiClient(string accessToken, TimeSpan? timeout)
    {
        SetAccessToken(accessToken);
        PowerBiBaseClient.AccessTokenProvider tokenProvider = () => this.accessToken;
        GroupClient = new PowerBiGroupClient(CreateHttpClient(timeout), tokenProvider);
        DashboardClient = new PowerBiDashboardClient(CreateHttpClient(timeout), tokenProvider);
        DataflowClient = new PowerBiDataflowClient(CreateHttpClient(timeout), tokenProvider);
        ReportClient = new PowerBiReportClient(CreateHttpClient(timeout), tokenProvider);
    }

    public PowerBiGroupClient GroupClient { get; }

    public PowerBiDashboardClient DashboardClient { get; }

    public PowerBiDataflowClient DataflowClient { get; }

    public PowerBiReportClient ReportClient { get; }

    /// <summary>
    /// Replaces the token that the following requests carry.
    /// </summary>
    public void SetAccessToken(string accessToken)
    {
        if (string.IsNullOrWhiteSpace(accessToken))
        {
            throw new ArgumentException("Access token cannot be null, empty or consist of whitespace only.", nameof(accessToken));
        }
        this.accessToken = accessToken;
    }

    private static HttpClient CreateHttpClient(TimeSpan? timeout)
    {
        var httpClient = new HttpClient { BaseAddress = new Uri(ApiBaseUrl) };
        if (timeout.HasValue)
        {
            httpClient.Timeout = timeout.Value;
        }
        return httpClient;
    }

    public void Dispose()
    {
        GroupClient.Dispose();
        DashboardClient.Dispose();
        DataflowClient.Dispose();
        ReportClient.Dispose();
    }
}
