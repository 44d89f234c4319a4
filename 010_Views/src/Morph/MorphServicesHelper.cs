/*
 * Wraps calls to a remote licensing and sales web service. Each public method opens its own
 * authorized client through Connect, sends one request directly or through an in-app purchase
 * service, and disposes the client when it finishes. The trial, mailing-list and callback requests
 * turn validation failures into plain exceptions whose message carries the validation summary. The
 * purchase methods describe the installed license through _GetCurrentLicenseKeyAttributes.
 * DownloadPurchasedLicense takes the result of PlaceOrder, so orders are placed first.
 */
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.DataDrivers.BridaRen;
using Morph.DataDrivers.BridaRen.Dto;
using Morph.DataDrivers.BridaRen.Model;
using Morph.DataDrivers.BridaRen.Models;
using Morph.Engine.Licensing.Types;
using Morph.Licensing;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Morph
{
    internal static class MorphServicesHelper
    {
        public const string ServicesUrl = @"https://services.vendor.example";

        /// <summary>
        /// Builds new options and awaits authorization on every call, with a 20-second timeout, so
        /// each public method pays one authorization round trip; CancellationToken.None means
        /// callers cannot cancel it.
        /// </summary>
        private static async Task<IBridaRenWebApiClient> Connect() =>
            await BridaRenAuthorizationBroker.AuthorizeAsync(new BridaRenConnectionOptions(
                new Uri("https://services.tordanix.com"),
                TimeSpan.FromSeconds(20),
                1)
            {
                AccessKey = "TordaNix-Desktop-UEl8tXULiR6dufEB-s3VpD"
            }, CancellationToken.None);

        public static async Task RequestTrialKey(string emailAddress, string firstName, string lastName)
        {
            try
            {
                // The using declaration disposes the client when the try block ends, including
                // when the request throws.
                using var client = await Connect();
                await client.LicensesRequestTrialAsync(new TrialLicenseRequestDto()
                    {
                        Email = emailAddress,
                        FirstName = firstName,
                        LastName = lastName,
                        LicenseSignature = LicenseManager.GetSignature()
                    }, CancellationToken.None);
            }
            catch (DataValidationException e)
            {
                // Only DataValidationException is converted; any other exception propagates
                // unchanged. For example, message "Invalid" with summary "Email required" becomes
                // "Invalid\r\nDetails:\r\nEmail required". The new base Exception keeps neither
                // the original type nor its stack trace.
                var message = e.Message;
                if (!string.IsNullOrEmpty(e.ValidationSummary))
                    message += "\r\nDetails:\r\n" + e.ValidationSummary;
                throw new Exception(message);
            }
        }

        public static async Task SubscribeMaillist(string emailAddress)
        {
            try
            {
                using var client = await Connect();
                // The ping runs first, so an unreachable service fails before the subscription
                // request is sent.
                await client.PingAsync(CancellationToken.None);
                await client.MaillistsSubscribe(new MaillistSubscribeRequestDto()
                    {
                        Email = emailAddress,
                    }, CancellationToken.None);
            }
            catch (DataValidationException e)
            {
                var message = e.Message;
                if (!string.IsNullOrEmpty(e.ValidationSummary))
                    message += "\r\nDetails:\r\n" + e.ValidationSummary;
                throw new Exception(message);
            }
        }

        public static async Task RequestSalesCallback(string name, string country, string email, string phone, string message)
        {
            try
            {
                using var client = await Connect();
                await client.PingAsync(CancellationToken.None);
                // The user's current UTC offset is attached to the request next to the contact
                // details.
                await client.RequestSalesCallbackAsync(new CustomerRequestSalesCallbackRequestDto()
                    {
                        Name = name,
                        Country = country,
                        Email = email,
                        PhoneNumber = phone,
                        Message = message,
                        UserTimeZone = HelperUtil.FormatUtcOffset()
                    }, CancellationToken.None);
            }
            catch (DataValidationException e)
            {
                var errorMessage = e.Message;
                if (!string.IsNullOrEmpty(e.ValidationSummary))
                    errorMessage += "\r\nDetails:\r\n" + e.ValidationSummary;
                throw new Exception(errorMessage);
            }
        }

        /// <summary>
        /// The offer request carries the attributes of the installed license alongside the email.
        /// </summary>
        public static async Task<ReceivedOffer> RequestOffer(string email)
        {
            using var client = await Connect();
            return await new EmInAppPurchaseService(client).RequestOfferAsync(
                email,
                _GetCurrentLicenseKeyAttributes(),
                CancellationToken.None);
        }

        public static async Task<PlaceOrderResult> PlaceOrder(PlaceOrderRequest request)
        {
            using var client = await Connect();
            return await new EmInAppPurchaseService(client).PlaceOrderAsync(request, CancellationToken.None);
        }

        /// <summary>
        /// Needs the PlaceOrderResult returned by PlaceOrder. It opens a new connection rather than
        /// reusing the one used to place the order.
        /// </summary>
        public static async Task<PurchasedLicenseResult> DownloadPurchasedLicense(PlaceOrderResult placedOrder)
        {
            using var client = await Connect();
            return await new EmInAppPurchaseService(client).DownloadPurchasedLicenseAsync(placedOrder, CancellationToken.None);
        }

        public static async Task<FallbackEmailModel> BuildFallbackEmail(
            FallbackEmailReason reason,
            PlaceOrderRequest request)
        {
            // A client is authorized even though the email is built without awaiting anything,
            // because the service is constructed around it.
            using var client = await Connect();
            var attrs = _GetCurrentLicenseKeyAttributes();
            return new EmInAppPurchaseService(client).BuildFallbackEmail(
                reason, 
                attrs,
                request);
        }

        public static async Task SubmitNewRecommendation(NewRecommendation model)
        {
            using var client = await Connect();
            var request = NewRecommendationRequestDto.FromModel(model);
            await client.SubmitNewRecommendation(request, CancellationToken.None);
        }

        /// <summary>
        /// Cases are tested in order: a result flagged free or invalid maps to Free whatever its
        /// type, then Plus, then the Professional type, whose tuple gives IsDemo (Item1) and
        /// ExpirationDate (Item2).
        /// </summary>
        private static LicenseKeyAttributes _GetCurrentLicenseKeyAttributes()
        {
            var currentLicenseAttributes = LicenseManager.LicenseInfo.GetLicenseResultForInvoicing();
            switch (currentLicenseAttributes)
            {
                case LicenseResultForInvoicing x when x.IsFreeOrInvalid:
                    return new LicenseKeyAttributes.Free();
                case LicenseResultForInvoicing x when x.IsPlus:
                    return new LicenseKeyAttributes.Plus();
                case LicenseResultForInvoicing.Professional x:
                    return new LicenseKeyAttributes.Professional
                    {
                        IsDemo = x.Item.Item1,
                        ExpirationDate = x.Item.Item2,
                    };
                default:
                    // Any other result throws, with a localized message keyed by this method's
                    // name.
                    throw new NotSupportedException(Localizer.Localize(nameof(_GetCurrentLicenseKeyAttributes)));
            }
        }
    }
}
