namespace Morph.Properties
{
	/// <summary>
	/// Texts of the workflow editor's action catalog and module diagram (the resource set holds no entry for them;
	/// each text is read off its name).
	/// </summary>
	public partial class Resources
	{
		public static string Favorites => "Favorites";

		public static string NoFavoritesExist => "No favorite actions yet. Mark an action as favorite to find it here.";

		public static string FlagResultTableCommand => "Flag as result table";

		public static string UnflagResultTableCommand => "Unflag result table";
	}
}
