namespace Morph.DataDrivers.BridaRen.Dto;

/// <summary>
/// Body that RequestOfferAsync posts to "windows/login/offer". SupportedOfferVersion comes from
/// ReceivedOfferParser.SupportedVersion(), so it always matches the parser that will read the
/// reply.
/// </summary>
public sealed class RequestOfferRequestDto
{
    /// <summary>
    /// Email user is registered with.
    /// Empty is OK if KeyAttributes.Type is "freeplus"
    /// or "free".
    /// </summary>
    public string Email { get; set; }

    /// <summary>
    /// User information extracted from the license key.
    /// </summary>
    public LicenseKeyAttributesDto LicenseKeyAttributes { get; set; }

    /// <summary>
    /// This version of the app supports Offers
    /// API v4.
    /// Version history:
    /// 2 - Initial version
    /// 3 - First price, then premium
    /// 4 - Premium only
    /// Example:
    /// 4
    /// </summary>
    public int SupportedOfferVersion { get; set; }
}
