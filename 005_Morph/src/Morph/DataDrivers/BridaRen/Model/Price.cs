using System.Globalization;

namespace Morph.DataDrivers.BridaRen.Model;

/// <summary>
/// Represents the price of a product or service, presented in it's original currency form.
/// </summary>
/// <remarks>
/// For most cases Currency is tied to server's location, so it's always 'EUR' (depends on locale of server).
/// When product is sold, however, the currency is determined by settings in EmShop admin panel.
/// </remarks>
public sealed class Price
{
    public decimal Value { get; set; } = default!;
    public string Currency { get; set; } = default!;
    /// <summary>
    /// Example: Value 12.5 and Currency "EUR" give "12.5 EUR"; the invariant culture keeps the dot
    /// regardless of locale.
    /// </summary>
    public override string ToString() => $"{this.Value.ToString(CultureInfo.InvariantCulture)} {this.Currency}";
}
