/// <summary>
/// How a grid column is highlighted: not at all, as the selected column, as a filtered column, or with the
/// dashed pen of an inactive highlight.
/// </summary>
internal enum HighlightKind
{
	None,
	Selected,
	Filtered,
	Inactive
}
