/*
 * Sends JSON requests over one HttpClient to three server endpoints: an offer request, an order
 * placement, and a license download by purchase session id. The client is either the injected one
 * or one built at construction from the connection options and session, and it lives until
 * Dispose. Each call throws a plain Exception on 401 or 500. Every other status, including other
 * error codes, falls through, and its body is used as the result. Offer responses are returned as
 * raw text, while order and license responses are deserialized with the shared JSON options.
 */
namespace Morph.DataDrivers.BridaRen;

using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

using Morph.DataDrivers.BridaRen.Dto;
using Morph.DataDrivers.BridaRen.Models;

/// <summary>
/// An injected HttpClient is used as is and skips InitializeBridaRenClient, so it must already
/// carry its base address and auth headers.
/// </summary>
public partial class BridaRenWebApiClient(
    BridaRenConnectionOptions connectionOptions,
    BridaRenSession session,
    HttpClient httpClientForInjection = default) : IBridaRenWebApiClient
{
    /// <summary>
    /// Chosen once, at construction. The token strings are copied into the header then, so later
    /// changes to the session object have no effect on requests.
    /// </summary>
    private readonly HttpClient httpClient = httpClientForInjection 
        ?? InitializeBridaRenClient(connectionOptions, session);

    private static HttpClient InitializeBridaRenClient(BridaRenConnectionOptions connectionOptions, BridaRenSession session)
    {
        // The five-minute timeout covers every request. When it expires, HttpClient throws a
        // TaskCanceledException instead of returning a response.
        var httpClient = new HttpClient { Timeout = TimeSpan.FromMinutes(5) };
        // Relative paths such as "windows/login/offer" are resolved against this address. If the
        // address lacks a trailing slash, its last path segment is replaced rather than appended
        // to.
        httpClient.BaseAddress = connectionOptions.ServerEndpoint;
        httpClient.DefaultRequestHeaders.Accept.Add(
            new MediaTypeWithQualityHeaderValue("application/json")); //ACCEPT header
        // Every request carries this Authorization header, built as "<TokenType> <AccessToken>"
        // from the session.
        httpClient.DefaultRequestHeaders.Authorization =
            new AuthenticationHeaderValue(session.TokenType, session.AccessToken);

        return httpClient;
    }

    /// <summary>
    /// Requests an offer from the TordaNix licensing server for a
    /// Professional license based on the supplied key attributes.
    /// </summary>
    /// <param name="requestObject"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    /// <exception cref="Exception"></exception>
    public async Task<string> RequestOfferAsync(
        RequestOfferRequestDto requestObject,
        CancellationToken cancellationToken)
    {
        // Uses the same shared options as the response parsing in the other methods, so property
        // naming matches in both directions.
        string requestJson = JsonSerializer.Serialize(requestObject, JsonHelper.GetCommonOptions());

        var stringContent =
            new StringContent
            (
                requestJson,
                Encoding.UTF8,
                "application/json"
            );

        // The using declaration disposes the response when the method returns, so the body must be
        // read before then.
        using var response =
            await httpClient
                .PostAsync
                (
                    "windows/login/offer",
                    stringContent,
                    cancellationToken
                );

        // The 401 body is appended to the message so any detail from the server reaches the
        // caller.
        if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
        {
            var responseContentUnauthrized =
                await response.Content.ReadAsStringAsync();

            throw new Exception(
                $"Server has responded with 401 Unauthorized HTTP status code. " +
                $"Please try authenticating again. {responseContentUnauthrized}");
        }

        // For a 500 the body is not read, and the message is always the same fixed text.
        if (response.StatusCode == System.Net.HttpStatusCode.InternalServerError)
        {
            throw new Exception
            (
                "Server has responed with HTTP code 500. " +
                "Internal Server Error."
            );
        }

        // Reached for any other status, for example 200, 400 or 404. The body is returned
        // unparsed, whatever it holds.
        string responseContent =
            await
                response.Content
                    .ReadAsStringAsync();
        return responseContent;
    }

    /// <summary>
    /// Uses the same status checks as RequestOfferAsync, but parses the body into a
    /// LicensePlaceOrderResponseDto.
    /// </summary>
    public async Task<LicensePlaceOrderResponseDto> OrdersPlaceAsync(
        LicensePlaceOrderRequestDto requestObject,
        CancellationToken cancellationToken)
    {
        string requestJson = JsonSerializer.Serialize(requestObject, JsonHelper.GetCommonOptions());
        var stringContent =
            new StringContent
            (
                requestJson,
                Encoding.UTF8,
                "application/json"
            );

        using var response =
            await
                httpClient
                    .PostAsync
                    (
                        "licensing/orders/place",
                        stringContent,
                        cancellationToken
                    );

        if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
        {
            var responseContentUnauthrized =
                await response.Content.ReadAsStringAsync();

            throw new Exception(
                $"Server has responded with 401 Unauthorized HTTP status code. " +
                $"Please try authenticating again. {responseContentUnauthrized}");
        }

        if (response.StatusCode == System.Net.HttpStatusCode.InternalServerError)
        {
            throw new Exception
            (
                "Server has responed with HTTP code 500. " +
                "Internal Server Error."
            );
        }

        string responseContent =
            await
                response.Content
                    .ReadAsStringAsync();
        // A body that is the JSON literal null yields null here, and a body that is not valid JSON
        // throws JsonException.
        var licensePlaceOrderResponseDto = JsonSerializer.Deserialize<LicensePlaceOrderResponseDto>(responseContent, JsonHelper.GetCommonOptions());
        return licensePlaceOrderResponseDto;
    }

    /// <summary>
    /// The purchase session id is the string the order placement returned, escaped for the query.
    /// </summary>
    public async Task<DownloadContentLicenseResultDto> ContentDeliveryDownloadLicenseAsync(
        string purchaseSessionId,
        CancellationToken cancellationToken)
    {
        // Escaping turns an id like "a b&c" into "a%20b%26c", so the id cannot split the query
        // string. A null id throws ArgumentNullException before any request is sent.
        using var response =
            await httpClient
                .GetAsync(
                    $"content/delivery/download-license?purchase-session-id={Uri.EscapeDataString(purchaseSessionId)}", 
                    cancellationToken);
        if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
        {
            var responseContentUnauthrized =
                await response.Content.ReadAsStringAsync();

            throw new Exception(
                $"Server has responded with 401 Unauthorized HTTP status code. " +
                $"Please try authenticating again. {responseContentUnauthrized}");
        }

        if (response.StatusCode == System.Net.HttpStatusCode.InternalServerError)
        {
            throw new Exception
            (
                "Server has responed with HTTP code 500. " +
                "Internal Server Error."
            );
        }

        string responseContent =
            await
                response.Content
                    .ReadAsStringAsync();
        // As with order placement, a JSON null body returns null rather than throwing.
        var downloadLicenseResultDto = JsonSerializer.Deserialize<DownloadContentLicenseResultDto>(responseContent, JsonHelper.GetCommonOptions());
        return downloadLicenseResultDto;
    }

    /// <summary>
    /// Releases the HTTP client; every helper call builds its own client and disposes it.
    /// </summary>
    public void Dispose()
    {
        // Also disposes an injected client, so whoever supplied it must not use it afterwards.
        httpClient.Dispose();
    }
}
