using System;
using Microsoft.FSharp.Core;
using Morph.DataDrivers.RestApi.Exceptions;

namespace Morph.DataDrivers.BridaRen;

// BridaRen specific exceptions

// AB#42154: API error responses which have specific meaning (e.g. checkout_failed exception) should be handled as service class specific exception
// (not ApiInternalErrorException), so they can be handled correctly by UI code and user be presented with correct message.
// Until we generate such generic (e.g. NSWag) API client code or build API client classes manually, these classes should be based on this exception,
// so they will be covered with service API exception handling clause in Api.ApiErrorMarshaller.handleApiClientException method and they will have correct HTTP status code.
// And they can be assigned correct code (or other properties in general), when thrown in relevant places (e.g. in InAppPurchaseClient.cs).
public class InAppPurchaseApiException
    : ApiClientException
{
    /// <summary>
    /// Base for purchase-service errors that carry a specific meaning; callers catch subclasses
    /// before this one, so a new subclass needs no change in catch order as long as it derives from
    /// here.
    /// </summary>
    public InAppPurchaseApiException(string message)
        : base(message)
    {}
}

/// <summary>
/// Raised when the purchase flow cannot continue without support staff; derives from the in-app
/// base so it is caught by the same handlers.
/// </summary>
public class InAppPurchaseContactSupportApiException
    : InAppPurchaseApiException
{
    /// <summary>
    /// The message is passed through unchanged to the base exception.
    /// </summary>
    public InAppPurchaseContactSupportApiException(string message)
        : base(message)
    {}
}

/// <summary>
/// It is thrown when API returns error with code c.domain.client_not_confirmed
/// meaning for the specified email we have no record of confirmation.
/// </summary>
public class InAppPurchaseEmailConfirmationPendingApiException
    : InAppPurchaseApiException
{
    /// <summary>
    /// Carries the service message as is; the UI uses the type, not the text, to tell pending
    /// confirmation apart.
    /// </summary>
    public InAppPurchaseEmailConfirmationPendingApiException(string message)
        : base(message)
    {}
}

/// <summary>
/// This exception is thrown (among the other exceptions of this module)
/// when API call from .NET client (e.g. InAppPurchaseClient.cs) ends up in an exception.
/// We have to convert it to an BridaRen own predefined exception type, so it can be handled
/// by the caller, e.g. in MVVM layer.
/// </summary>
/// <param name="message">Error message to be shown in TordaNix UI
/// or diagnostics.</param>
public class ExternalServiceErrorException
    : ApiClientException
{
    /// <summary>
    /// Wraps a failed call from the client into this module's own type so the MVVM layer handles
    /// one known type instead of transport exceptions.
    /// </summary>
    public ExternalServiceErrorException(string message)
        : base(message)
    {
    }
}

/// <summary>
/// Exception thrown when external services are unavailable or unreachable
/// </summary>
public class ExternalServiceUnreachableException : ApiClientException
{
    /// <summary>
    /// Initializes a new instance of the ExternalServiceUnreachableException class
    /// </summary>
    /// <param name="message">Description of service unavailability (e.g. connectivity issue)</param>
    public ExternalServiceUnreachableException(string message)
        : base(message)
    {
    }
}

/// <summary>
/// Exception thrown when the system invoice is not paid.
/// </summary>
public class InAppPurchaseInvoiceNotPaidApiException
    : InAppPurchaseApiException
{
    /// <summary>
    /// Initializes a new instance of the InAppPurchaseInvoiceNotPaidApiException class with a specified error message.
    /// </summary>
    public InAppPurchaseInvoiceNotPaidApiException(string message)
        : base(message)
    {
    }

    /// <summary>
    /// Optional invoice payment provider URL returned by
    /// in-app purchase API when invoice is not paid.
    /// </summary>
    public FSharpOption<string> PaymentUrl { get; set; } = FSharpOption<string>.None;
}

/// <summary>
/// Represents an error that occurs when unexpected BridaRen errors happen and
/// SalesRules prepared replacement error message instead.
/// This error typically indicates that appropriate fallback action should be taken.
/// </summary>
public class GenericApiException
    : ApiClientException
{
    /// <summary>
    /// Initializes a new instance of the GenericApiException class.
    /// </summary>
    /// <param name="message">Preformatted ready to show in UI error message.</param>
    public GenericApiException(string message)
        : base(message)
    {
    }
}
