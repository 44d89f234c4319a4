/*
 * Where an error can be shown: errors dialog, sidebar or launcher.
 */
namespace Views
{
	public enum ErrorDisplayTarget
	{
		ErrorsDialog,
		Sidebar,
		Launcher
	}
}
