namespace Morph.Properties
{
	/// <summary>
	/// Texts of the server link control (the resource set holds no entry for them; each text is read off its name).
	/// The control shows their names (nameof), as its comments say.
	/// </summary>
	public partial class Resources
	{
		/// <summary>Shown when the session kept for the server is not the one the server knows.</summary>
		public static string MorphServerSessionActivityMessage => "The server session is no longer active.";

		public static string MorphServerError => "The server reported an error.";

		public static string ConnectToServerFailed => "Failed to connect to the server";

		public static string DisconnectFromServerFailed => "Failed to disconnect from the server";

		/// <summary>The message of the error dialog that the link's security settings dialog shows when its settings cannot be read or stored.</summary>
		public static string ServerErrorDialogMessage => "A server settings error occurred.";
	}
}
