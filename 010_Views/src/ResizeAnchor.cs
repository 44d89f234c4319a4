/// <summary>
/// Nine resize anchors: None (zero), four edges and four corners.
/// </summary>
enum ResizeAnchor
{
	None,
	Left,
	Right,
	Top,
	Bottom,
	TopLeft,
	TopRight,
	BottomLeft,
	BottomRight
}
