internal static partial class MessageBoxHelper {
	/// <summary>
	/// A showing flag and two event handlers, shared as static state across this partial class.
	/// </summary>
	private static bool isShowing;
	private static EventHandler? showingHandler;
	private static EventHandler? closedHandler;
}
