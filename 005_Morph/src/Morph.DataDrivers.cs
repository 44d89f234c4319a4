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

internal sealed class SheetHelper
{
  public SheetHelper()
  {
  }

  public static string UnzipToTempDirectory(string zipPath)
  {
    if (zipPath == null)
      throw new ArgumentNullException("dirToZip");
    // The folder is created before extraction so that a failed unzip can remove the partial
    // contents and leave nothing behind in the temp path.
    string directory = SheetHelper.CreateTempDirectory();
    try
    {
      ZipArchiveUtil.UnzipFileToEmptyDirectory(zipPath, directory);
    }
    catch (Exception)
    {
      SheetHelper.DeleteDirectoryQuietly(directory);
      throw;
    }
    return directory;
  }

  public static string CreateTempDirectory()
  {
    string str = Path.Combine(Path.GetTempPath(), "EasyMorph", Guid.NewGuid().ToString());
    // Clears any leftover folder of the same name so the unzip target is empty.
    SheetHelper.DeleteDirectoryQuietly(str);
    Directory.CreateDirectory(str);
    return str;
  }

  public static void DeleteDirectoryQuietly(string directory)
  {
    if (directory == null)
      throw new ArgumentNullException("dirToDelete");
    // Failures are swallowed so cleanup never masks the exception that triggered it.
    try
    {
      if (!Directory.Exists(directory))
        return;
      Directory.Delete(directory, true);
    }
    catch
    {
    }
  }

  public static string CellReference(int rowIndex, int columnIndex)
  {
    return SheetHelper.ToColumnLetters(columnIndex) + SheetHelper.ToOneBasedText(rowIndex);
  }

  /// <summary>
  /// A missing row yields a whole-column reference like "C", a missing column a whole-row reference
  /// like "5".
  /// </summary>
  public static string CellReference(int? rowIndex, int? columnIndex)
  {
    if (!rowIndex.HasValue && !columnIndex.HasValue)
      throw new ArgumentException("At least one of columnIndex and rowIndex must contain a value.");
    return !columnIndex.HasValue ? SheetHelper.ToOneBasedText(rowIndex.Value) : (!rowIndex.HasValue ? SheetHelper.ToColumnLetters(columnIndex.Value) : SheetHelper.CellReference(rowIndex.Value, columnIndex.Value));
  }

  /// <summary>
  /// Sheet rows are 1-based, so index 0 renders as "1"; the invariant culture keeps digits
  /// independent of the current locale.
  /// </summary>
  public static string ToOneBasedText(int index)
  {
    return (index + 1).ToString((IFormatProvider) CultureInfo.InvariantCulture);
  }

  /// <summary>
  /// Converts a 0-based column index to letters, bijective base 26: 0 gives "A", 25 gives "Z", 26
  /// gives "AA", 701 gives "ZZ". The recursion passes quotient - 1 because there is no zero digit.
  /// </summary>
  public static string ToColumnLetters(int columnIndex)
  {
    int quotient = columnIndex / 26;
    if (quotient > 0)
    {
      ReadOnlySpan<char> readOnlySpan = (ReadOnlySpan<char>) SheetHelper.ToColumnLetters(quotient - 1);
      char ch = (char) (columnIndex % 26 + 65);
      ReadOnlySpan<char> chars = new ReadOnlySpan<char>(in ch);
      return string.Concat(readOnlySpan, chars);
    }
    return Convert.ToString((char) (columnIndex % 26 + 65));
  }

  /// <summary>
  /// Inverse of ToColumnLetters but 1-based: "A" gives 1, "AA" gives 27. Expects uppercase A to Z
  /// only; other characters are not checked.
  /// </summary>
  public static int ColumnLettersToIndex(string letters)
  {
    int result = 0;
    int multiplier = 1;
    for (int index = letters.Length - 1; index >= 0; --index)
    {
      result += ((int) letters[index] - 65 + 1) * multiplier;
      multiplier *= 26;
    }
    return result;
  }

  public static string QuoteIfSpecial(string value)
  {
    char[] chArray = new char[11]
    {
      '\'',
      ',',
      ' ',
      '^',
      '+',
      '-',
      '&',
      '=',
      '<',
      '>',
      '%'
    };
    // Embedded apostrophes are escaped before the quote check, so any value that had one is always
    // quoted, since the apostrophe is itself a special character.
    value = value.Replace("'", "\\'");
    if (value.IndexOfAny(chArray) >= 0)
      value = StringUtil.InQuotes(value);
    return value;
  }

  /// <summary>
  /// Only a value both starting and ending with an apostrophe is unwrapped; a single "'" also
  /// matches both tests and becomes empty.
  /// </summary>
  public static string UnquoteValue(string value)
  {
    if (value.StartsWith("'") && value.EndsWith("'"))
      value = value.Substring(1, value.Length - 2).Replace("\\'", "'");
    return value;
  }

  /// <summary>
  /// Decoding only runs when an escaped underscore ("_x005F") may be present, leaving other names
  /// untouched and avoiding a decode pass on every name.
  /// </summary>
  public static string DecodeXmlName(string name)
  {
    if (name.IndexOf('_') >= 0 && name.IndexOf("x005F", StringComparison.OrdinalIgnoreCase) >= 0)
      name = XmlConvert.DecodeName(name);
    return name;
  }

  /// <summary>
  /// Parses a reference such as "AB12" into a 1-based column (28) and row (12); any malformed input
  /// yields column 0 and row 0 for both outputs.
  /// </summary>
  [MethodImpl(MethodImplOptions.AggressiveInlining)]
  public static void ParseCellReference(ReadOnlySpan<char> reference, out int column, out int row)
  {
    column = 0;
    row = 0;
    int letterCount = 0;
    int length = reference.Length;
    int index = 0;
    for (; index < length; ++index)
    {
      uint ch = (uint) reference[index];
      uint letter = ch - 65U;
      if (letter <= 25U)
      {
        ++letterCount;
        // More than three letters exceeds the "XFD" column range, so the reference is rejected
        // rather than overflowing into a bogus column.
        if (letterCount > 3)
        {
          column = 0;
          row = 0;
          return;
        }
        column = column * 26 + ((int) letter + 1);
      }
      else
      {
        uint digit = ch - 48U;
        if (digit <= 9U)
        {
          // A row number may not start with zero, so "A0" and "A01" are both rejected.
          if (digit == 0U)
          {
            column = 0;
            row = 0;
            return;
          }
          row = (int) digit;
          break;
        }
        column = 0;
        row = 0;
        return;
      }
    }
    // Skips the first digit already consumed by the break above; if the loop ran to the end with
    // letters only, row stays 0 and the reference counts as invalid.
    ++index;
    for (; index < length; ++index)
    {
      uint digit = (uint) reference[index] - 48U;
      if (digit > 9U)
      {
        column = 0;
        row = 0;
        return;
      }
      row = row * 10 + (int) digit;
    }
  }
}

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

internal sealed class ColumnOffsetReader : ColumnReaderBase
{
  protected readonly CancellationToken Cancellation;
  protected readonly int Ordinal;

  public ColumnOffsetReader(int ordinal, ProtoColumn protoColumn, CancellationToken cancellation)
  {
    this.Ordinal = ordinal;
    this.column = protoColumn;
    this.Cancellation = cancellation;
  }

  /// <summary>
  /// The row offset must fit in an int; checked makes a larger value throw OverflowException
  /// instead of wrapping negative.
  /// </summary>
  internal override void ReadColumnValue(long offset, ColumnReader reader)
  {
    int num = checked ((int) offset);
    ((ColumnAssembler) this.column).Offset(num);
  }
}

internal sealed class S3ConnectionInfo
{
  private readonly string bucketName;
  private readonly AmazonS3CompatibleDataConnector connector;
  private readonly TimeSpan timeout;

  public S3ConnectionInfo(string bucketName, AmazonS3CompatibleDataConnector connector, TimeSpan timeout)
  {
    this.bucketName = bucketName;
    this.connector = connector;
    this.timeout = timeout;
  }

  public string GetBucketName()
  {
    return this.bucketName;
  }

  public AmazonS3CompatibleDataConnector GetConnector()
  {
    return this.connector;
  }

  public TimeSpan GetTimeout()
  {
    return this.timeout;
  }

  public RequestPayer GetRequestPayer()
  {
    // Null leaves the request-payer header off; it is only sent when the bucket is configured as
    // requester-pays.
    return !this.GetConnector().RequesterPays ? (RequestPayer) null : RequestPayer.Requester;
  }
}

internal sealed class UShortRecord : BiffRecord
{
  public ushort Value;

  public UShortRecord(BiffRecord record)
    : base(record)
  {
  }

  public UShortRecord()
  {
    this.SetTypeCode((ushort) 153);
  }

  public override void ReadBody()
  {
    // The payload is read as a single little-endian 16-bit value; a payload shorter than two bytes
    // throws EndOfStreamException.
    using (MemoryStream memoryStream = new MemoryStream(this.GetPayload()))
    {
      using (BinaryReader binaryReader = new BinaryReader((Stream) memoryStream))
        this.Value = binaryReader.ReadUInt16();
    }
  }
}

internal sealed class OfferCatalog
{
  public readonly string Name;
  public readonly IReadOnlyCollection<SheetRelation> Items;
  private readonly MatchCriteria criteria;

  private OfferCatalog(string name, IReadOnlyCollection<SheetRelation> items, MatchCriteria criteria)
  {
    StringUtil.EnsureNonEmptyStringArgument(name, "reportPath");
    if (items == null)
      throw new ArgumentNullException("subreports");
    this.Name = name;
    this.Items = items;
    this.criteria = criteria;
  }

  public static OfferCatalog Load(ZipDocumentStore store, CatalogDefinition definition, MatchCriteria criteria)
  {
    if (definition == null)
      throw new ArgumentNullException("slr");
    XDocument xdocument = store.LoadDocumentAt(definition.__na05f4c9bde89bf0ffe8a9f00());
    // A catalog whose document is absent loads as empty rather than failing, so callers always get
    // a non-null Items collection.
    if (xdocument == null)
      return new OfferCatalog(definition.__nce8c64132e4b1a127c33a174(), (IReadOnlyCollection<SheetRelation>) Array.Empty<SheetRelation>(), criteria);
    XNamespace @namespace = xdocument.Root.Name.Namespace;
    IEnumerable<XElement> xelements = ((XContainer) xdocument.Root).Elements(@namespace + "ReportFullPath");
    // The delegate is cached in a static field so repeated loads reuse one instance; a race only
    // creates an equivalent duplicate.
    Func<XElement, SheetRelation> selector = OfferCatalog.ItemSelectorCache.ItemSelector;
    if (selector == null)
    {
      selector = new Func<XElement, SheetRelation>(SheetRelation.FromXml);
      OfferCatalog.ItemSelectorCache.ItemSelector = selector;
    }
    // Materialized once so Items is a stable snapshot and each element is parsed a single time.
    SheetRelation[] array = Enumerable.ToArray<SheetRelation>(Enumerable.Select<XElement, SheetRelation>(xelements, selector));
    return new OfferCatalog(definition.__nce8c64132e4b1a127c33a174(), (IReadOnlyCollection<SheetRelation>) array, criteria);
  }

  public SheetRelation FindMatching()
  {
    // SingleOrDefault returns null when nothing matches but throws if more than one item matches
    // the criteria.
    return Enumerable.SingleOrDefault<SheetRelation>((IEnumerable<SheetRelation>) this.Items, (Func<SheetRelation, bool>) (item => item.IsComments(this.criteria)));
  }

  private static class ItemSelectorCache
  {
    public static Func<XElement, SheetRelation> ItemSelector;
  }
}

internal sealed class CodeRecord : BiffRecord
{
  private string code;

  public CodeRecord(BiffRecord record)
    : base(record)
  {
  }

  public CodeRecord()
  {
    this.SetTypeCode((ushort) 519);
  }

  public string GetCode()
  {
    return this.code;
  }

  public void SetCode(string value)
  {
    this.code = value;
  }

  public override void ReadBody()
  {
    using (MemoryStream memoryStream = new MemoryStream(this.GetPayload()))
    {
      using (BinaryReader binaryReader = new BinaryReader((Stream) memoryStream))
        this.SetCode(this.ReadString(binaryReader, 16 /*0x10*/));
    }
  }
}
