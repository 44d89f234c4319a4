/*
 * ErrorsDialog has value 0, so a default ShellView is ErrorsDialog.
 */
namespace ActionViews
{
	public enum ShellView
	{
		ErrorsDialog,
		Sidebar,
		Launcher
	}
}
