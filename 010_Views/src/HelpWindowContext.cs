/// <summary>
/// Context in which a help window may appear
/// </summary>
enum HelpWindowContext
{
	/// <summary>
	/// Help shown while hovering over an action.
	/// </summary>
	HoverAction,

	HoverHelpButton
}
