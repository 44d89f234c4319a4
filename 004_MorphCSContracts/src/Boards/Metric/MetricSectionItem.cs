/*
 * One metric tile on a board, referring to a catalog item and holding its computed value and
 * format. It also holds flags for missing or incomplete data and a configuration error message.
 */
using System;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Results;

namespace Morph.CSContracts.Boards.Metric;

public class MetricSectionItem : BoardSectionItem, IBoardItemCanBeIncomplete {
    public Guid? CatalogItemId { get; set; }
    public string? DisplayName { get; set; }
    public string? Icon { get; set; }
    public CatalogItemComputedMetric? Value { get; set; }
    public MetricFormatDefinition? FormatDefinition { get; set; }
    public bool IsMissing { get; set; }
    public bool IsIncomplete { get; set; }
    public string? ConfigurationError { get; set; }
}
