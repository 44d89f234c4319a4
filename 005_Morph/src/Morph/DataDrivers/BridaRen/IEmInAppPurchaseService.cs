/*
 * Declares the in-app purchase flow. An offer is requested for an email and license attributes,
 * and an order is then placed. Downloading the purchased license takes the order result, so it can
 * only follow PlaceOrderAsync. OpenPaymentUrl accepts only an automatically placed order.
 */
namespace Morph.DataDrivers.BridaRen;

using Morph.DataDrivers.BridaRen.Model;
using System.Threading;
using System.Threading.Tasks;

public interface IEmInAppPurchaseService
{
    Task<ReceivedOffer> RequestOfferAsync(string email,
        LicenseKeyAttributes licenseKeyAttributes, CancellationToken cancellationToken);

    Task<PlaceOrderResult> PlaceOrderAsync(PlaceOrderRequest placeOrderRequest, CancellationToken cancellationToken);

    Task<PurchasedLicenseResult> DownloadPurchasedLicenseAsync(PlaceOrderResult placeOrderResult,
        CancellationToken cancellationToken);

    FallbackEmailModel BuildFallbackEmail(FallbackEmailReason fallbackEmailReason,
        LicenseKeyAttributes licenseKeyAttributes, PlaceOrderRequest placeOrderRequest);

    void OpenPaymentUrl(PlaceOrderResult.PlacedAutomaticaly orderPlacedAutomaticaly);
}
