namespace Morph.DataDrivers.BridaRen.Model;

/// <summary>
/// Represents a product available in the purchasing processes via EMB API.
/// Products are linked to license SKUs which define features of TordaNix eligible to be unlocked
/// and product's duration.
/// </summary>
public sealed class Product
{
    public string ProductSKU { get; set; } = string.Empty;
    public int DurationMonth { get; set; }
    public string DurationString { get; set; } = string.Empty;
    public string HintName { get; set; } = string.Empty;

    /// <summary>
    /// DurationString is not copied, so the clone's duration text is empty until it is set again.
    /// </summary>
    public Product Clone()
        => new()
           {
               DurationMonth = this.DurationMonth,
               HintName = this.HintName,
               ProductSKU = this.ProductSKU,
           };
}
