/*
 * Formats offer items and products into display strings for the order collection and order review
 * screens. A set ExtensionTill marks an extension; its date is formatted with the invariant
 * culture and upper-cased.
 */
using System;
using System.Linq;
using System.Globalization;
using Morph.DataDrivers.BridaRen.Model;

namespace Morph.DataDrivers.BridaRen.Helpers;

public static class OfferProductUIHelper
{
    public static string GetOrderCollectionUIItemDescription(OfferProductListItem item)
    {
        _ = item ?? throw new ArgumentNullException( nameof(item) );

        // Without ExtensionTill, the description is just the product's DurationString.
        return item.ExtensionTill.HasValue ?
            $"from {item.ExtensionTill.Value.ToString(CultureInfo.InvariantCulture).ToUpperInvariant()} + next {item.Product.DurationString}" :
            item.Product.DurationString;
    }
    
    public static string GetOrderReviewUILicenseText(OfferProductListItem item)
    {
        _ = item ?? throw new ArgumentNullException( nameof(item) );

        // Both branches append PurchasePrice, which is formatted by Price.ToString as value then
        // currency.
        return item.ExtensionTill.HasValue ?
            $"{item.Product.HintName} from {item.ExtensionTill.Value.ToString(CultureInfo.InvariantCulture).ToUpperInvariant()} {item.PurchasePrice}" :
            $"{item.Product.HintName} {item.PurchasePrice}";
    }
    
    /// <summary>
    /// This overload for a bare product returns only HintName, with no price or extension date.
    /// </summary>
    public static string GetOrderReviewUILicenseText(Product product )
    {
        _ = product ?? throw new ArgumentNullException( nameof(product) );

        return product.HintName;
    }
}
