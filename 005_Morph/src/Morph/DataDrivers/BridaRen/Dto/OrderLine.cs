/*
 * Pairs a product SKU string with a license signature string.
 */
namespace Morph.DataDrivers.BridaRen.Dto;

public sealed class OrderLine
{
    public string ProductSKU { get; set; }
    public string LicenseSignature { get; set; }
}
