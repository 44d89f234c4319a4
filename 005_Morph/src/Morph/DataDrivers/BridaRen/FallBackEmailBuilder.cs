/*
 * Builds a plain-text support email for an in-app purchase order that could not finish. Build
 * picks the subject from the reason and fills the body with BuildUniversalEmailBody, which writes
 * one "key: value" line per order field. Both supported reasons share the same recipient and body
 * and differ only in subject. The builder holds no state, and each body gets its own
 * StringBuilder.
 */
using System;
using System.Text;
using Morph.DataDrivers.BridaRen.Model;
using Morph.FSContracts;

namespace Morph.DataDrivers.BridaRen;

/// <summary>
/// Provides methods for constructing fallback email content based on user order and license information.
/// </summary>
public class FallBackEmailBuilder
{
    public FallBackEmailBuilder()
    {
    }

    /// <summary>
    /// A null placeOrderRequest throws ArgumentNullException before the reason is checked. A null
    /// licenseKeyAttributes is allowed and only drops its line from the body.
    /// </summary>
    public FallbackEmailModel Build( FallbackEmailReason fallbackEmailReason, LicenseKeyAttributes? licenseKeyAttributes, PlaceOrderRequest placeOrderRequest )
    {
        _ = placeOrderRequest ?? throw new ArgumentNullException( nameof(placeOrderRequest) );

        switch( fallbackEmailReason )
        {
            case FallbackEmailReason.VerificationEmailNotReceived:
                return new FallbackEmailModel()
                       {
                           RecipientEmail = "support@tordanix.com",
                           Subject = "Customer haven't received confirmation email",
                           TextMessage = BuildUniversalEmailBody(licenseKeyAttributes, placeOrderRequest),
                       };
            case FallbackEmailReason.BridaRenUnreachable:
                return new FallbackEmailModel()
                       {
                           RecipientEmail = "support@tordanix.com",
                           Subject = "Cannot process in-app purchase order request",
                           TextMessage = BuildUniversalEmailBody(licenseKeyAttributes, placeOrderRequest),
                       };
            // Any reason other than the two handled above throws NotSupportedException instead of
            // returning an email, and that includes values added to the enum later.
            default:
                throw new NotSupportedException( $"Fallback email reason {fallbackEmailReason} is not supported." );
        }
    }

    string BuildUniversalEmailBody( LicenseKeyAttributes? licenseKeyAttributes, PlaceOrderRequest placeOrderRequest )
    {
        var body = new StringBuilder();

        // Every field line goes through this helper, so a null or empty value still produces a
        // line. For example, AppendLine("TaxId", null) writes "TaxId: (empty)" and a newline.
        void AppendLine( string key, string? value )
        {
            body.Append( key );
            body.Append( ": " );
            body.Append( string.IsNullOrEmpty( value ) ? "(empty)" : value );
            body.AppendLine();
        }

        // must be taken from PlaceOrderRequest.Email, as user never was email verified
        // if offer didn't require purchase
        AppendLine( "Email", placeOrderRequest.Email );

        AppendLine( "Plan or free trial", placeOrderRequest.OrderLine?.Product?.HintName );
        AppendLine( "Plan duration", placeOrderRequest.OrderLine?.Product?.DurationMonth.ToString() );
        AppendLine( "LicenseSignature", placeOrderRequest.OrderLine?.LicenseSignature );
        if( licenseKeyAttributes != null )
            AppendLine( "LicenseKeyAttributes", licenseKeyAttributes.AsText() );

        // Unlike AppendLine's "(empty)" fallback, this line is written only inside MatchSome's
        // callback for the purchase order value.
        placeOrderRequest.PurchaseOrder.MatchSome(x => AppendLine( "PurchaseOrder", x ));

        // must have by workflow
        if( placeOrderRequest.PaymentType != null )
            AppendLine( "PaymentType", placeOrderRequest.PaymentType.AsText() );
        else
            AppendLine( "PaymentType", "(null)" );

        // Notes and LicensesCount
        placeOrderRequest.Intent.MatchSome(intentPayload =>
        {
            AppendLine( "LicensesCount", intentPayload.LicensesCountText );
            AppendLine( "Notes", intentPayload.Notes );
        });

        // Both branches return 1, and the result is not used; only the lines they append matter.
        // When there are no details, a single "CustomerDetails: None" line is written.
        placeOrderRequest.CustomerDetails.Match(
           detailsOk =>
           {
               AppendLine( "PersonFullName", detailsOk.PersonFullName );
               AppendLine( "Organization", detailsOk.Organization );
               AppendLine( "TaxId", detailsOk.TaxId );

               AppendLine( "CustomerAddress.AddressLine1", detailsOk.CustomerAddress?.AddressLine1 );
               AppendLine( "CustomerAddress.AddressLine2", detailsOk.CustomerAddress?.AddressLine2 );
               AppendLine( "CustomerAddress.City", detailsOk.CustomerAddress?.City );
               // Country is written only when present, whereas the other address fields print
               // "(empty)" when missing.
               if( detailsOk.CustomerAddress?.Country is { } country )
                   AppendLine( "CustomerAddress.Country", country.Name );

               // Only the two shown subclasses produce a State line. A null address, or any other
               // subclass, writes nothing for State.
               switch( detailsOk.CustomerAddress?.State )
               {
                   case CustomerCountryState.StateTwoLetterISOCode stateTwoLetterIso:
                       AppendLine( "CustomerAddress.State", stateTwoLetterIso.Value );
                       break;
                   case CustomerCountryState.None:
                       AppendLine( "CustomerAddress.State", "None" );
                       break;
               }

               AppendLine( "CustomerAddress.Zip", detailsOk.CustomerAddress?.Zip );

               return 1;
           },
           () =>
           {
               AppendLine( "CustomerDetails", "None" );

               return 1;
           } );

        return body.ToString();
    }
}
