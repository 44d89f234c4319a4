using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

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
