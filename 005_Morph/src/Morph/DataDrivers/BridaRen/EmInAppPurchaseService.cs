namespace Morph.DataDrivers.BridaRen;

using System;
using System.Threading;
using System.Threading.Tasks;

using Morph.DataDrivers.BridaRen.Dto;
using Morph.DataDrivers.BridaRen.Model;

/// <summary>
/// Logic to get an offer for a license key and to buy a key.
/// </summary>
public class EmInAppPurchaseService : IEmInAppPurchaseService
{
    /// <summary>
    /// All HTTP traffic goes through this client. Its authorization is fixed when it is built, for
    /// example by BridaRenAuthorizationBroker.
    /// </summary>
    private readonly IBridaRenWebApiClient bridaRenWebApiClient;
    /// <summary>
    /// The helpers are created lazily on first use and never replaced afterwards.
    /// </summary>
    private System.Lazy<ReceivedOfferParser> receivedOfferParser = new();
    private System.Lazy<OrderPlaceRequestDtoBuilder> orderPlaceRequestDtoBuilder = new();
    private System.Lazy<FallBackEmailBuilder> fallBackEmailBuilder = new();

    public EmInAppPurchaseService(IBridaRenWebApiClient bridaRenWebApiClient)
    {
        this.bridaRenWebApiClient = bridaRenWebApiClient;
    }

    /// <summary>
    /// Asks for an adapted price.
    /// </summary>
    /// <param name="email">
    /// Email the user is registered with.
    /// </param>
    /// <param name="licenseKeyAttributes"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    /// <exception cref="DataValidationException">
    /// Indicates that API server has returned some validation errors.
    /// </exception>
    public async Task<ReceivedOffer> RequestOfferAsync(
        string email,
        LicenseKeyAttributes licenseKeyAttributes,
        CancellationToken cancellationToken)
    {
        // Any failure except a validation error becomes a CollectIntentOffer. This way the UI can
        // fall back to collecting customer details instead of crashing, and the exception message
        // is kept as the Reason.
        try
        {
            var requestOfferRequestDto =
                new RequestOfferRequestDto
                {
                    Email = email,
                    LicenseKeyAttributes = RequestOfferRequestDtoBuilderFrom(licenseKeyAttributes),
                    SupportedOfferVersion = this.receivedOfferParser.Value.SupportedVersion(),
                };
            var responseJson =
                await this.bridaRenWebApiClient
                    .RequestOfferAsync(
                        requestOfferRequestDto,
                        cancellationToken);

            return
                this.receivedOfferParser.Value.ParseReceivedOffer(responseJson);
        }
        catch (DataValidationException)
        {
            // Validation errors are rethrown so the caller can show the user the field-level
            // messages.
            throw;
        }
        catch (Exception ex)
        {
            // This includes the ArgumentNullException for null attributes, the
            // NotSupportedException for unknown key types, and the HTTP 401 and 500 exceptions.
            return new ReceivedOffer
            {
                Offer = new Model.Offer.CollectIntentOffer
                {
                    Reason = ex.Message,
                    RequestCustomerDetails = true,
                }
            };
        }
    }

    /// <summary>
    /// Maps each key variant to its wire type string. Only Professional carries an expiration date
    /// and a demo flag. Free and Plus send a type alone, which lets RequestOfferRequestDto.Email be
    /// empty for them.
    /// </summary>
    private Dto.LicenseKeyAttributesDto RequestOfferRequestDtoBuilderFrom(LicenseKeyAttributes licenseKeyAttributes)
    {
        if (licenseKeyAttributes == null)
            throw new ArgumentNullException();

        // Discriminated union pattern matching.
        switch(licenseKeyAttributes)
        {
        case LicenseKeyAttributes.Free:
            {
                return new Dto.LicenseKeyAttributesDto
                {
                    Type = "free",
                };
            }

        case LicenseKeyAttributes.Plus:
            {
                return new Dto.LicenseKeyAttributesDto
                {
                    Type = "freeplus",
                };
            }

        case LicenseKeyAttributes.Professional value:
            {
                return new Dto.LicenseKeyAttributesDto
                {
                    Type = "professional",
                    ExpirationDate = value.ExpirationDate,
                    IsDemo = value.IsDemo,
                };
            }
        }

        // Reached by any LicenseKeyAttributes subtype not listed above. A new subtype must get its
        // own case, or offers fail into a CollectIntentOffer.
        throw new NotSupportedException();
    }

    /// <summary>
    /// Places the order via Text Api v2.
    /// </summary>
    /// <param name="placeOrderRequest"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    public async Task<PlaceOrderResult> PlaceOrderAsync(PlaceOrderRequest placeOrderRequest, CancellationToken cancellationToken)
    {
        // Throws before any network call, so a null request never reaches the builder.
        if (placeOrderRequest == null)
            throw new ArgumentNullException();

        var request = this.orderPlaceRequestDtoBuilder.Value.Build(placeOrderRequest);
        // TordaNixAPI:
        //  Response body will contain a purchase
        //  session Id.
        var response = await this.bridaRenWebApiClient.OrdersPlaceAsync(request, cancellationToken);
        // The strings must match the server exactly, including the spelling "PlacedAutomaticaly".
        // Any other value raises UnsupportedVersion instead of guessing a result. Only
        // PlacedAutomaticaly carries a PaymentUrl.
        var result = response.PlacementResult switch
        {
            "EmailVerificationRequired" => new PlaceOrderResult.EmailVerificationRequired
            {
                Message = response.Message,
                PurchaseSessionId = response.PurchaseSessionId,
            } as PlaceOrderResult,

            "PlacedAutomaticaly" => new PlaceOrderResult.PlacedAutomaticaly
            {
                Message = response.Message,
                PurchaseSessionId = response.PurchaseSessionId,
                PaymentUrl = response.PaymentUrl,
            } as PlaceOrderResult,

            "SentForManualProcessing" => new PlaceOrderResult.SentForManualProcessing
            {
                Message = response.Message,
                PurchaseSessionId = response.PurchaseSessionId,
            } as PlaceOrderResult,

            _ => throw new UnsupportedVersion("Received OrdersPlaceAsync.Result.Type is not recognized")
        };
        return result;
    }

    /// <summary>
    /// Downloads purchased license. Must be called only after
    /// OrderPlaceResult.ProcessingTime time has elapsed.
    /// </summary>
    /// <param name="placeOrderResult"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    /// <exception cref="UnsupportedVersion">
    /// Indicates that API server has returned results in never
    /// versions format of Text API v2 that we can't consume. That 
    /// may happen if API server has been updated, while our client app
    /// has not. Notably, if ResultType is not "v2".
    /// </exception>
    public async Task<PurchasedLicenseResult> DownloadPurchasedLicenseAsync(
        PlaceOrderResult placeOrderResult,
        CancellationToken cancellationToken)
    {
        // Only the PurchaseSessionId of the result is used, so any PlaceOrderResult subtype works.
        if (placeOrderResult == null)
            throw new ArgumentNullException();
        // TordaNixAPI:
        //  Response body of Licensing.Download
        //  will just contain raw license as Base64.
        var response = await this.bridaRenWebApiClient.ContentDeliveryDownloadLicenseAsync(
            placeOrderResult.PurchaseSessionId,
            cancellationToken);
        // Only the "v2" format is understood. Convert.FromBase64String throws FormatException on
        // malformed text, and that exception propagates to the caller.
        if (response.ResultType == "v2")
        {
            // Takes license as Base64 and translates it into bytes.
            return new PurchasedLicenseResult.LicenseContent(
                Convert.FromBase64String(response.LicenseBase64)) as PurchasedLicenseResult;
        }
        else
            throw new UnsupportedVersion("Received ContentDeliveryDownloadLicenseAsync.Result.Type = "
                + response.ResultType + ", while v2 is expected");
    }

    /// <summary>
    /// Provides a model of an email template that consumer
    /// can use to pre-populate the fallback email app with
    /// each time visitor is asked to complete his purchase
    /// by email.
    /// </summary>
    /// <param name="fallbackEmailReason">
    /// Determines why visitor needs to purchase a license via email:
    /// is it because API hasn't returned an offer for his Id or 
    /// because an Offer is NotAvailable (unfulfillable), for instance,
    /// for a non-demo license keys.
    /// </param>
    /// <param name="licenseKeyAttributes">
    /// License key attributes are extracted from the visitor-provided
    /// license key.
    /// </param>
    /// <param name="placeOrderRequest">
    /// API requires us to provide information about user.
    /// </param>
    /// <returns></returns>
    public FallbackEmailModel BuildFallbackEmail(
        FallbackEmailReason fallbackEmailReason,
        LicenseKeyAttributes licenseKeyAttributes,
        PlaceOrderRequest placeOrderRequest)
    {
        // Only placeOrderRequest is checked here. licenseKeyAttributes is passed to the builder as
        // given, even when null.
        if (placeOrderRequest == null)
            throw new ArgumentNullException();

        return
            this.fallBackEmailBuilder.Value.Build(
                fallbackEmailReason,
                licenseKeyAttributes,
                placeOrderRequest);
    }

    /// <summary>
    /// Opens the payment page in the system's default browser.
    /// </summary>
    public void OpenPaymentUrl(PlaceOrderResult.PlacedAutomaticaly orderPlacedAutomaticaly)
    {
        if (orderPlacedAutomaticaly == null)
            throw new ArgumentNullException();

        // A null or empty URL falls through to the exception at the end of the method.
        if (!string.IsNullOrEmpty(orderPlacedAutomaticaly.PaymentUrl))
        {
            // Only absolute http or https URLs are accepted. Because the shell would otherwise
            // launch any scheme or file path that the server returns, schemes such as "file:" are
            // rejected.
            if (!Uri.TryCreate(orderPlacedAutomaticaly.PaymentUrl, UriKind.Absolute, out var paymentUri)
                || (paymentUri.Scheme != Uri.UriSchemeHttps && paymentUri.Scheme != Uri.UriSchemeHttp))
            {
                throw new Exception("Payment url is not an http(s) address, can't open browser");
            }

            // UseShellExecute = true is required for a URL to open in the default browser. Without
            // it, Process.Start tries to run the URL as an executable.
            System.Diagnostics.Process.Start(
                new System.Diagnostics.ProcessStartInfo()
                {
                    FileName = paymentUri.AbsoluteUri,
                    UseShellExecute = true
                });
            return;
        }

        throw new Exception("Payment url is null, can't open browser");
    }
}
