/*
 * Names three launcher panels, with fixed values zero through two.
 */
namespace App.Controls;

public enum LauncherPanel {
	ErrorsDialog = 0,
	Sidebar = 1,
	Launcher = 2
}
