/*
 * Enumerations for views: message locations, parameter scopes, horizontal sides and expand
 * directions.
 */
namespace ChartEditor.Views
{
	public enum MessageLocation
	{
		ErrorsDialog,
		Sidebar,
		Launcher
	}

	public enum ParameterScope
	{
		Normal,
		ParametersOnly,
		ParametersExceptCurrent
	}

	internal enum HorizontalSide
	{
		Left,
		Right
	}

	internal enum ExpandDirection
	{
		Up,
		Down
	}
}
