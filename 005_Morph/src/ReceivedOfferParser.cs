using Amazon.S3;
using Microsoft.FSharp.Core;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;
using Morph.DataDrivers.BridaRen;
using Morph.DataDrivers.BridaRen.Model;
using Morph.DataServices.Aux.Containers;
using Morph.FSContracts;
using ParquetSharp;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

internal sealed class ReceivedOfferParser
{
  public ReceivedOfferParser()
  {
  }

  public int SupportedVersion()
  {
    return 1;
  }

  public ReceivedOffer ParseReceivedOffer(string xml)
  {
    XElement xelement = XDocument.Parse(xml).Element((XName) "EaselToEMConnect");
    // A missing attribute defaults to 0, which never equals the supported version, so documents
    // without a version are refused.
    if (XmlUtil.GetXAttributeIntValue(xelement, "schemaVersion", 0) != this.SupportedVersion())
      throw new UnsupportedVersion("The EaselToEMConnect schema version is not supported.");
    return new ReceivedOffer()
    {
      Offer = this.ParseOffer(xelement.Element((XName) "offer")),
      PurchaseSessionId = XmlUtil.GetXElementValue(xelement, "purchaseSessionId", string.Empty)
    };
  }

  private Offer ParseOffer(XElement offerNode)
  {
    if (offerNode == null)
      throw new ArgumentNullException("offerNode");
    // Only "purchaseOffer" and "collectIntent" are accepted; any other kind, including a missing
    // one, throws.
    string xattributeValue = XmlUtil.GetXAttributeValue(offerNode, "kind", true, false);
    if (xattributeValue != "purchaseOffer")
    {
      if (xattributeValue != "collectIntent")
        throw new UnsupportedVersion("Unknown offer kind \"" + xattributeValue + "\".");
      XElement element = offerNode.Element((XName) "purchaseOfferDetails");
      return (Offer) new Offer.CollectIntentOffer()
      {
        RequestCustomerDetails = XmlUtil.GetXElementBoolValue(element, "requestCustomerDetails", false),
        Reason = XmlUtil.GetXElementValue(element, "reason", string.Empty)
      };
    }
    XElement element1 = offerNode.Element((XName) "purchaseOfferDetails");
    return (Offer) new Offer.PurchaseOffer()
    {
      RequestCustomerDetails = XmlUtil.GetXElementBoolValue(element1, "requestCustomerDetails", false),
      OfferDateKind = this.ParseOfferDateKind(XmlUtil.GetXElementValue(element1, "offerDateKind", string.Empty)),
      ProductsSet = this.ParseProductsSet(element1.Element((XName) "productsSet"))
    };
  }

  private ProductsSet ParseProductsSet(XElement productsSetNode)
  {
    if (productsSetNode == null)
      throw new ArgumentNullException("productsSetNode");
    XElement element = productsSetNode.Element((XName) "products");
    return new ProductsSet()
    {
      ProductVariation = XmlUtil.GetXAttributeValue(element, "productsVariation", true, false),
      Products = Enumerable.Select<XElement, OfferProductListItem>(element.Elements((XName) "item"), (Func<XElement, OfferProductListItem>) (item =>
      {
        if (item == null)
          throw new ArgumentNullException("productsListItemNode");
        Product byProductSku = ProductFactory.GetByProductSKU(XmlUtil.GetXElementValue(item, "sku", string.Empty));
        // A missing extension date stays null instead of defaulting to a date.
        DateTime? eXtensionUntil = XmlUtil.GetXElementNullableDateTimeValue(item, "extensionTill", new DateTime?());
        Price purchasePrice1 = this.ParsePrice(item.Element((XName) "purchasePrice"));
        Price standardPrice1 = this.ParsePrice(item.Element((XName) "standardPrice"));
        FSharpOption<Price> specialPrice1 = this.ParseOptionalPrice(item.Element((XName) "specialPrice"));
        return new OfferProductListItem()
        {
          Product = byProductSku,
          ExtensionTill = eXtensionUntil,
          PurchasePrice = purchasePrice1,
          StandardPrice = standardPrice1,
          SpecialPrice = specialPrice1
        };
      })).ToList<OfferProductListItem>()
    };
  }

  private FSharpOption<Price> ParseOptionalPrice(XElement priceNode)
  {
    return priceNode == null ? FSharpOption<Price>.None : OptionExt.SomeIfNotNull<Price>(this.ParsePrice(priceNode));
  }

  private Price ParsePrice(XElement priceNode)
  {
    if (priceNode == null)
      throw new ArgumentNullException("priceNode");
    Price price = new Price()
    {
      Currency = XmlUtil.GetXAttributeValue(priceNode, "currency", true, false)
    };
    // An empty or non-numeric price is an error rather than zero, since a zero price would be
    // indistinguishable from a free product.
    Decimal? nullable = NumberUtil.ParseTextToNumber(priceNode.Value, false);
    Price price1 = price;
    Decimal num = nullable.HasValue ? nullable.GetValueOrDefault() : throw new Exception("Price value cannot be empty.");
    price1.Value = num;
    return price;
  }

  /// <summary>
  /// Absolute and relative are the only date kinds; anything else, including an empty value,
  /// throws.
  /// </summary>
  private OfferDateKind ParseOfferDateKind(string value)
  {
    if (value != "absolute")
    {
      if (value != "relative")
        throw new UnsupportedVersion("Unknown offer date kind \"" + value + "\".");
      return OfferDateKind.Relative;
    }
    return OfferDateKind.Absolute;
  }
}
