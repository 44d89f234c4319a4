/// <summary>
/// How the action catalog shows an action's help on hover (Global.Configuration.WorkflowEditorConfiguration,
/// chosen in HoverHelpSettingsView): at once as a tooltip flyout (StandardToolTips), after a pause over the tile's
/// help button (HoverHelpButton), or through the action itself (HoverAction). The first is the default.
/// </summary>
enum HoverMode
{
	StandardToolTips, HoverHelpButton, HoverAction
}
