using Morph.CSContracts.ReferenceBooks.Countries;

namespace Morph.DataDrivers.BridaRen.Model;

/// <summary>
/// Represents customer details provided by user.
/// <remarks>Almost all members are optional due to API works like that. Details look this in OpenAPI schema:
/// <code>
/// "CustomerDetails": {
/// "required": [
/// "personFullName",
/// "customerAddress"
/// ],
/// </code>
/// So only PersonFullName is required is actual modules, which is BuySubscriptionForCreateProtal only.
/// CustomerAddress is actually not required either, but in TordaNix it is required to exclude incomplete details situation.
/// <see cref="BuySubscriptionForCreatePortalOptions"/>
/// </remarks>
/// </summary>
public sealed class CustomerDetails
{
    /// <summary>
    /// Starts empty rather than null, so it is never null unless set to null.
    /// </summary>
    public string PersonFullName { get; set; } = string.Empty;
    public string? Organization { get; set; }
    /// <summary>
    /// Null here makes the fallback email print every address line as "(empty)".
    /// </summary>
    public CustomerAddress? CustomerAddress { get; set; }
    public string? TaxId { get; set; }
}

public sealed class CustomerAddress
{
    public string? AddressLine1 { get; set; }
    public string? AddressLine2 { get; set; }
    public string? City { get; set; }
    public Country? Country { get; set; }
    public string? Zip { get; set; }
    /// <summary>
    /// Defaults to the None variant, so State is non-null unless assigned null.
    /// </summary>
    public CustomerCountryState State { get; set; } = new CustomerCountryState.None();
}
