// Stand-in for the product identifiers (SKUs) of the maker's licence shop, the other half of 005's
// ProductFactory (Morph/DataDrivers/BridaRen/Model/BridaRen.Model.cs). The real identifiers are the shop's and
// stand nowhere in this tree; each constant carries its own name as a marker, so a product that the shop's offer
// names by its real SKU is not recognised (ProductFactory throws UnsupportedVersion and the offer request ends on
// its error path). Nothing here makes a product, an order or a licence.
namespace Morph.DataDrivers.BridaRen.Model;

public static partial class ProductFactory
{
    public const string PRODUCT_SKU_1_YEAR = nameof(PRODUCT_SKU_1_YEAR);

    public const string PRODUCT_SKU_3_MONTH = nameof(PRODUCT_SKU_3_MONTH);
}
