namespace Views
{
	/// <summary>
	/// Texts the Views editors and dialogs read by name (the resource set holds no entry for them; each text is read off its
	/// name, as in Morph.Properties.Resources).
	/// </summary>
	internal static class LocalizableResources
	{
		/// <summary>The title and message of the note shown when an export has been saved.</summary>
		public static string CommandSaveComplete => "Save complete";

		/// <summary>The caption of the folder picker of the Dropbox list-files editor.</summary>
		public static string DropboxListFilesConnectorBrowseDialogTitle => "Browse for the Dropbox folder";
	}
}
