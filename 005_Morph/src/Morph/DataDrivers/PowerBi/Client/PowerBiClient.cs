using System;
using System.Net.Http;

namespace Morph.DataDrivers.PowerBi.Client;

/// <summary>
/// The Power BI REST API clients of one access token: each request carries the current token,
/// which SetAccessToken replaces (after a renewal) for every client at once.
/// </summary>
public sealed class PowerBiClient : IDisposable
{
    /// <summary>Base address of the Power BI REST API; the report, dashboard and group paths start below it.</summary>
    public const string ApiBaseUrl = "https://api.powerbi.com/v1.0/";

    /// <summary>Base address of the signed-in user's resources; the dataset and dataflow paths start below it.</summary>
    public const string MyOrgApiBaseUrl = "https://api.powerbi.com/v1.0/myorg/";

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
        GroupClient = new PowerBiGroupClient(CreateHttpClient(ApiBaseUrl, timeout), tokenProvider);
        DashboardClient = new PowerBiDashboardClient(CreateHttpClient(ApiBaseUrl, timeout), tokenProvider);
        DataflowClient = new PowerBiDataflowClient(CreateHttpClient(MyOrgApiBaseUrl, timeout), tokenProvider);
        ReportClient = new PowerBiReportClient(CreateHttpClient(ApiBaseUrl, timeout), tokenProvider);
        DatasetClient = new PowerBiDatasetClient(CreateHttpClient(MyOrgApiBaseUrl, timeout), tokenProvider);
    }

    public PowerBiGroupClient GroupClient { get; }

    public PowerBiDashboardClient DashboardClient { get; }

    public PowerBiDataflowClient DataflowClient { get; }

    public PowerBiReportClient ReportClient { get; }

    public PowerBiDatasetClient DatasetClient { get; }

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

    private static HttpClient CreateHttpClient(string baseUrl, TimeSpan? timeout)
    {
        var httpClient = new HttpClient { BaseAddress = new Uri(baseUrl) };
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
        DatasetClient.Dispose();
    }
}
