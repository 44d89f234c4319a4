/// <summary>
/// How a grid column is highlighted: not at all, as the selected column, as a filtered column, or with the
/// dashed pen of an inactive highlight.
/// </summary>
internal enum HighlightKind
{
	None,
	Selected,
	Filtered,
	Inactive,
	// The kinds the workspace table sets by a column's lineage (an added column: its background, an overwritten one: its
	// text) and the query grid on an aggregated column; each comes with the column's HighlightColor
	Background,
	Foreground,
	HighlightColumn
}
