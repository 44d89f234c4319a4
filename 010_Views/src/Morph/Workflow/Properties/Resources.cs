namespace Morph.Workflow.Properties
{
	/// <summary>
	/// The name under which the list-folders editors record their columns' change (the commands' Columns property; their path
	/// changes are recorded under each command's own path property), and the texts the Workflow files read as
	/// Properties.Resources (which names this class from their namespaces): the action catalog's favorites and the module
	/// diagram's result-table command (the resource set holds no entry for them; each text is read off its name, as in
	/// Morph.Properties.Resources).
	/// </summary>
	public class Resources
	{
		public static string DisplayColumnsProperty => "Columns";

		public static string Favorites => "Favorites";

		public static string NoFavoritesExist => "No favorite actions yet. Mark an action as favorite to find it here.";

		public static string FlagResultTableCommand => "Flag as result table";

		public static string UnflagResultTableCommand => "Unflag result table";
	}
}
