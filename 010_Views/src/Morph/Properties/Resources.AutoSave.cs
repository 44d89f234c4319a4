namespace Morph.Properties
{
	/// <summary>
	/// Texts of the auto-save's restore dialogs (the resource set holds no entry for them; each text is read off
	/// its name; the project file extension is the project's own).
	/// </summary>
	public partial class Resources
	{
		public static string STITLE_FILE_RECOVERED => "Recovered file: ";

		public static string SFILTER_PROJECT_FILE => "Project files (*" + Morph.CSContracts.Project.STR_FileExtension + ")|*" + Morph.CSContracts.Project.STR_FileExtension;

		public static string CFG_ProjectFileExtension => Morph.CSContracts.Project.STR_FileExtension;

		public static string SSAVE_FILE => "Save file";

		public static string SERR_COULD_NOT_SAVE_FILE => "The file could not be saved: ";

		public static string SERR_COULD_NOT_RECOVER_FILE => "The file could not be recovered: ";

		public static string SERR_CANNOT_RESTORE_N_SELECTED_FILES => "Several copies are selected; select one copy to restore.";

		public static string SQDISCARD_UNSAVED_COPY => "Discard the unsaved copy?";
	}
}
