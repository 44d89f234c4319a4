using System.Collections.Generic;
using System.Linq;

namespace Morph.DataDrivers.BridaRen.Model
{
  /// <summary>
  /// Groups offered products with a variation string that defaults to empty rather than null.
  /// </summary>
  public sealed class ProductsSet
  {
    /// <summary>
    /// Starts as an empty list, so a new set never returns null for Products unless null is
    /// assigned later.
    /// </summary>
    private List<OfferProductListItem> products = new List<OfferProductListItem>();
    private string productVariation = string.Empty;

    public List<OfferProductListItem> Products
    {
      get { return products; }
      set { products = value; }
    }

    public string ProductVariation
    {
      get { return productVariation; }
      set { productVariation = value; }
    }
  }

  /// <summary>
  /// Pairs the purchase session id returned with an offer; the id is passed on when an order is
  /// placed.
  /// </summary>
  public class ReceivedOffer
  {
    private string purchaseSessionId;

    /// <summary>
    /// Defaults to Offer.None rather than null, so an offer that was never set reads as "no offer".
    /// </summary>
    private Offer offer = new Offer.None();

    public string PurchaseSessionId
    {
      get { return purchaseSessionId; }
      set { purchaseSessionId = value; }
    }

    public Offer Offer
    {
      get { return offer; }
      set { offer = value; }
    }
  }

  /// <summary>
  /// Types of License Purchase result
  /// </summary>
  public abstract class PurchasedLicenseResult
  {
    /// <summary>
    /// Protected constructor, so results can only be the nested case types such as LicenseContent.
    /// </summary>
    protected PurchasedLicenseResult()
    {
    }

    /// <summary>
    /// License result content as byte array
    /// </summary>
    public sealed class LicenseContent : PurchasedLicenseResult
    {
      /// <summary>
      /// The array is stored as passed in, so changes made by the caller afterwards show through
      /// Value.
      /// </summary>
      private readonly byte[] value;

      public LicenseContent(byte[] value)
      {
        this.value = value;
      }

      public byte[] Value
      {
        get { return value; }
      }
    }
  }

  public static partial class ProductFactory
  {
    /// <summary>
    /// Collection of supported products with pre-defined SKU
    /// </summary>
    private static readonly Product[] nativeProducts = new Product[]
    {
      new Product()
      {
        ProductSKU = PRODUCT_SKU_1_YEAR,
        DurationMonth = 12,
        HintName = "1 year subscription",
        DurationString = "1 year subscription"
      },
      new Product()
      {
        ProductSKU = PRODUCT_SKU_3_MONTH,
        DurationMonth = 3,
        HintName = "3 month subscription",
        DurationString = "3 month subscription"
      }
    };

    /// <summary>
    /// Dictionary of supported products, where KEY is SKU
    /// </summary>
    private static readonly Dictionary<string, Product> nativeProductsSet =
      nativeProducts.ToDictionary(a => a.ProductSKU, a => a);

    /// <summary>
    /// Returns instance of Product supported by the library
    /// by SKU string
    /// </summary>
    /// <param name="sku">SKU string</param>
    /// <exception cref="UnsupportedVersion">Thrown when there are no product with given SKU supported</exception>
    public static Product GetByProductSKU(string sku)
    {
      Product product;
      // A null sku throws ArgumentNullException from TryGetValue instead of UnsupportedVersion.
      if (nativeProductsSet.TryGetValue(sku, out product))
        return product;
      throw new UnsupportedVersion($"There are no supported Product with SKU {sku}. Check the list of supported Products or library version");
    }

    /// <summary>
    /// Returns instance of Product representing EasyMorph Desktop Pro for given duration
    /// </summary>
    /// <param name="licenseDuration">Duration of EasyMorph Desktop Pro in months</param>
    /// <exception cref="UnsupportedVersion">Thrown when there are no product for given duration supported</exception>
    public static Product GetEasyMorphDesktopPro(int licenseDuration)
    {
      // Only 3 and 12 months are mapped; any other length, including 0 or negative, throws.
      switch (licenseDuration)
      {
        case 3: return GetByProductSKU(PRODUCT_SKU_3_MONTH);
        case 12: return GetByProductSKU(PRODUCT_SKU_1_YEAR);
        default:
          throw new UnsupportedVersion($"There is no version for EasyMorph Desktop Pro with licensed duration {licenseDuration}. Check END USER USE LICENSE AGREEMENT for Software for the updated list of available products");
      }
    }
  }
}
