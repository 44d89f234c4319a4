/*
 * Declares the calls to the BridaRen web API: a ping, trial license requests, mailing list
 * subscription, recommendations, sales callbacks, offers, order placement and licensed content
 * download. Every call takes a cancellation token. The client is disposable, so its owner must
 * dispose it when done.
 */
namespace Morph.DataDrivers.BridaRen;

using Morph.DataDrivers.BridaRen.Dto;
using System;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

public interface IBridaRenWebApiClient : IDisposable
{
    /// <summary>
    /// Ping BridaRen And Verify That API is working.
    /// </summary>
    Task PingAsync(CancellationToken cancellationToken);

    Task<TrialLicenseResponseDto> LicensesRequestTrialAsync(TrialLicenseRequestDto request, CancellationToken cancellationToken);

    /// <summary>
    /// Completes with no value, unlike the calls that return a DTO.
    /// </summary>
    Task MaillistsSubscribe(MaillistSubscribeRequestDto request, CancellationToken cancellationToken);

    Task SubmitNewRecommendation(NewRecommendationRequestDto request, CancellationToken cancellationToken);

    Task<CustomerRequestSalesCallbackResponseDto> RequestSalesCallbackAsync(
        CustomerRequestSalesCallbackRequestDto request, CancellationToken cancellationToken);

    /// <summary>
    /// Returns the offer as a plain string rather than as a DTO.
    /// </summary>
    Task<string> RequestOfferAsync(RequestOfferRequestDto request, CancellationToken cancellationToken);

    Task<LicensePlaceOrderResponseDto> OrdersPlaceAsync(LicensePlaceOrderRequestDto request, CancellationToken cancellationToken);

    /// <summary>
    /// Looks up the license content by a purchase session ID string instead of a request DTO.
    /// </summary>
    Task<DownloadContentLicenseResultDto> ContentDeliveryDownloadLicenseAsync(string purchaseSessionId, CancellationToken cancellationToken);
}
