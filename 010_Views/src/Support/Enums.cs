/*
 * Enums for panel kinds, vertical and horizontal directions, and parameter scopes.
 */
namespace Support;

public enum PanelKind
{
	ErrorsDialog,
	Sidebar,
	Launcher
}

internal enum VerticalDirection
{
	Up,
	Down
}

internal enum HorizontalDirection
{
	Left,
	Right
}

public enum ParameterScope
{
	Normal,
	ParametersOnly,
	ParametersExceptCurrent
}
