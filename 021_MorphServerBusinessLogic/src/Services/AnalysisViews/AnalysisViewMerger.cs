using System.Xml.Linq;
using ContractsAnalysisView = Morph.CSContracts.Analysis.AnalysisView;

namespace Morph.Server.BusinessLogic.Services.AnalysisViews;

/// <summary>
/// How an <see cref="AnalysisViewLayout"/> becomes AnalysisView XML.
/// </summary>
/// <remarks>
/// The layout is applied over an existing document: filters, columns and sort order are
/// replaced by the layout's, and only <see cref="ContractsAnalysisView.Read"/> and
/// <see cref="ContractsAnalysisView.Save"/> see XML.
/// </remarks>
public static class AnalysisViewMerger
{
	/// <param name="documentXml">The source's current AnalysisView XML, or <c>null</c>/empty for none.</param>
	/// <returns>The updated document.</returns>
	public static string Merge(string? documentXml, AnalysisViewLayout layout)
	{
		ArgumentNullException.ThrowIfNull(layout);

		var view = new ContractsAnalysisView();

		// Null, empty or whitespace starts from a blank view; other text must parse as XML or this
		// throws.
		if (!string.IsNullOrWhiteSpace(documentXml))
		{
			view.Read(XElement.Parse(documentXml), false);
		}

		// Each step clears its part first, so the layout replaces filters, columns and sort rather
		// than adding to them.
		ApplyFilters(view, layout);
		ApplyColumns(view, layout);
		ApplySort(view, layout);
		view.LayoutMode = layout.LayoutMode;

		// Resolved against the merged view, so a key the document does not know gives whatever
		// FindByKey returns for a miss.
		view.SelectedAnalysisObject = view.AnalysisObjects.FindByKey(layout.SelectedAnalysisObject);

		return view.Save("AnalysisView", false).ToString(SaveOptions.DisableFormatting);
	}

	private static void ApplyFilters(ContractsAnalysisView targetView, AnalysisViewLayout layout)
	{
		targetView.Filters.Clear();

		foreach (var filterLayout in layout.Filters)
		{
			targetView.Filters.Add(new CSContracts.Filters.Filter
			{
				ColumnName = filterLayout.ColumnName,
				Width = Math.Clamp(filterLayout.Width, 225, 600),
				FacetData = new CSContracts.Facets.BasicFilterSavedState
				{
					FieldName = filterLayout.ColumnName,
					SortColumn = filterLayout.SortColumn,
					SortOrder = filterLayout.SortOrder,
				},
				PresentationInfo = new CSContracts.Filters.ListFacetPresentationInfo
				{
					ValueColumnWidth = filterLayout.ValueColumnWidth,
					CountColumnWidth = filterLayout.CountColumnWidth,
				},
			});
		}
	}

	private static void ApplyColumns(ContractsAnalysisView targetView, AnalysisViewLayout layout)
	{
		targetView.Columns.Clear();

		foreach (var columnLayout in layout.Columns)
		{
			targetView.Columns.Add(new CSContracts.Analysis.AnalysisColumn(columnLayout.ColumnName)
			{
				Width = columnLayout.Width,
			});
		}
	}

	private static void ApplySort(ContractsAnalysisView targetView, AnalysisViewLayout layout)
	{
		targetView.SortDescriptions.Clear();

		if (layout.Sort != null)
		{
			targetView.SortDescriptions.Add(new CSContracts.SortDescription(layout.Sort.ColumnName, layout.Sort.SortOrder));
		}
	}
}
