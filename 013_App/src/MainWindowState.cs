/*
 * Static window state shared by this partial class: the owner and main windows, shown and closed
 * callbacks, and a progress dialog.
 */
using System.Windows;

using App.Controls;

internal static partial class MainWindowState {
	private static Window? ownerWindow;
	public static Window? MainWindow;
	private static Action? shownAction;
	private static Action? closedAction;
	private static ProgressDialog? progressDialog;
}
