using System;
using Microsoft.FSharp.Core;

namespace Morph.DataDrivers.BridaRen.Model;

/// <summary>
/// Represents a product offering with pricing and optional extension period. Depending on license key state it represents
/// free trial, extension, or new purchase.
/// </summary>
/// <remarks>
/// If ProductsSet = null, no extensions, products or anything else. In this case the API returns 'SMTH->send for intent' record.
/// The UI should be prepared for this case to show a proper message.
/// </remarks>
public sealed class OfferProductListItem
{
    /// <summary>
    /// Product and both prices start as null and must be assigned before the UI helpers dereference
    /// them.
    /// </summary>
    public Product Product { get; set; } = null!;
    public Price StandardPrice { get; set; } = null!;
    public Price PurchasePrice { get; set; } = null!;
    /// <summary>
    /// None when there is no special price; PurchasePrice is the one shown in the review text.
    /// </summary>
    public FSharpOption<Price> SpecialPrice { get; set; } = FSharpOption<Price>.None;
    
    /// <summary>
    /// Indicates the extension period end date, if any. In other words, if this is set, the offer
    /// course denotes the actual extension of the license, not new purchase.
    /// </summary>
    public DateTime? ExtensionTill { get; set; }
}
