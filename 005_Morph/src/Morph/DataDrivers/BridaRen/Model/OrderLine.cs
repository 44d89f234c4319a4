using System;

namespace Morph.DataDrivers.BridaRen.Model;

/// <summary>
/// Represents the line of order with product details and license key.
/// </summary>
/// <remarks>
/// Although API DTO has LicenseSignature as Option&lt;string&gt; and product as Option&lt;Product&gt;,
/// API doesn't execute the order if LicenseSignature or Product are missing.
/// That's why these are just strings and non-null.
/// </remarks>
public sealed class OrderLine(Product product, string licenseSignature)
{
    /// <summary>
    /// A null product throws at construction, but the setter accepts null later, which is why the
    /// fallback email null-checks it.
    /// </summary>
    public Product Product { get; set; } = product ?? throw new ArgumentNullException(nameof(product));
    /// <summary>
    /// Nullable although the constructor takes a non-null string; the email prints "(empty)" for
    /// null or empty values.
    /// </summary>
    public string? LicenseSignature { get; set; } = licenseSignature;
}
