/*
 * Enumerates three launcher panels with fixed integer values 0 to 2.
 */
namespace App {
    public enum LauncherPanel : int {
		ErrorsDialog=0,
		Sidebar=1,
		Launcher=2,
	}
}
