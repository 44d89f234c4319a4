namespace Morph.DataDrivers.BridaRen.Dto;

public static class TopErrorCode
{
    /// <summary>
    /// The constant name differs from the wire value; compare against the value BadArgument.
    /// </summary>
    public const string ValidationError = "BadArgument";

    public const string Forbidden = "Forbidden";

    public const string Unauthorized = "Unauthorized";

    public const string NotFound = "NotFound";

    public const string Generic = "Generic";

    /// <summary>
    /// An outgoing request from BridaRen failed: downstream service answered
    /// with a non-success HTTP status (e.g. 502 Bad Gateway).
    /// Often a transient failure on the downstream side.
    /// </summary>
    public const string ExternalServiceError = "ExternalServiceError";

    /// <summary>
    /// An outgoing request from BridaRen could not reach the downstream service
    /// (e.g. connection refused, DNS resolution failure, or timeout).
    /// </summary>
    public const string ExternalServiceUnreachable = "ExternalServiceUnreachable";

    /// <summary>
    /// Groups failures specific to in-app purchases, apart from the generic codes.
    /// </summary>
    public const string InAppPurchaseError = "InAppPurchaseError";
}
