/*
 * Reads cell values from one column of an XML worksheet. It finds the document related to an offer
 * catalog through a ZipDocumentStore, walks the cell elements under one container element of the
 * root, and keeps those whose parsed reference lies in the range's start column between its start
 * and end rows. Each kept row maps to the concatenated text of the cell's matching descendants.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

sealed class XmlResultReader
{
	private readonly ZipDocumentStore documentStore;

	public XmlResultReader(ZipDocumentStore documentStore)
	{
		if (documentStore == null)
			throw new ArgumentNullException(StringResolver.Lookup(-1523360300));

		this.documentStore = documentStore;
	}

	/// <summary>
	/// Returns null when the catalog has no matching relation. Throws SystemFailureException when a
	/// relation exists but its document cannot be loaded.
	/// </summary>
	private System.Xml.Linq.XDocument GetXmlDocument(OfferCatalog catalog)
	{
		var relation = catalog.FindMatching();
		if (relation == null)
			return null;
		var document = documentStore.LoadDocumentFor(relation);
		if (document == null)
			throw new Morph.CSContracts.Exceptions.SystemFailureException(StringResolver.Lookup(-1523360309) + relation.GetRelationId() +
			                                                   StringResolver.Lookup(-1523360332) + catalog.Name +
			                                                   StringResolver.Lookup(-1523360356));
		return document;
	}

	public Dictionary<int, string> GetFilteredValues(IRange range, OfferCatalog catalog, CancellationToken cancellationToken)
	{
		if (range is not CellPositionRange cellRange)
			throw new ArgumentException(StringResolver.Lookup(-1523360401), StringResolver.Lookup(-1523360443));

		if (!cellRange.IsFinite())
			throw new Exception(StringResolver.Lookup(-1523360456));

		Dictionary<int, string> results = [];

		cancellationToken.ThrowIfCancellationRequested();
		var document = GetXmlDocument(catalog);
		if (document == null)
			return results;

		var ns = document.Root.Name.Namespace;
		foreach (var e in document.Root.Element(ns + StringResolver.Lookup(-1523360503)).Elements(ns + StringResolver.Lookup(-1523360521)))
		{
			cancellationToken.ThrowIfCancellationRequested();
			SheetHelper.ParseCellReference(e.Attribute(StringResolver.Lookup(-1523369253))!.Value.AsSpan(), out var row, out var column);
			// Row bounds are inclusive. For example, a range from row 2 to row 5 accepts rows 2,
			// 3, 4 and 5.
			if (column == cellRange.GetStart().Column &&
			    row >= cellRange.GetStart().Row &&
			    row <= cellRange.GetEnd().Row)
			{
				var v = string.Join(string.Empty, e.Descendants(ns + StringResolver.Lookup(-1523368348)).Select(
					                    x =>
						                    x.Value));
				// Dictionary.Add throws if a second cell resolves to a row already collected.
				results.Add(row, v);
			}
		}

		return results;
	}
}
