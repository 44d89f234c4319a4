namespace Morph.Properties
{
	/// <summary>
	/// Texts of the workflow editor's action catalog, module diagram, go to row dialog and run progress window (the resource set holds no entry for them;
	/// each text is read off its name).
	/// </summary>
	public partial class Resources
	{
		public static string Favorites => "Favorites";

		public static string NoFavoritesExist => "No favorite actions yet. Mark an action as favorite to find it here.";

		public static string FlagResultTableCommand => "Flag as result table";

		public static string UnflagResultTableCommand => "Unflag result table";

		public static string RowNumber => "Row number";

		public static string NoRows => "The table has no rows.";

		/// <summary>The go to row dialog's limit: {0} is the row count ("3 rows").</summary>
		public static string RowNumberCannotBeGreaterThanStar => "The row number cannot be greater than the table's {0}.";

		public static string LabelRow => "row";

		/// <summary>The run progress window's timer: hours, minutes and seconds ("26h 5m 3s").</summary>
		public static string FormattedTimeSpan => "{0}h {1}m {2}s";

		/// <summary>The item of the run progress window's warning count tool tip ("3 warnings").</summary>
		public static string WarningAbbreviationOnly => "warning";

		/// <summary>The undo entry of a split of a table's actions into a derived table (TableActionRunner):
		/// the two parts around the source and the derived table's names.</summary>
		public static string CommandDescription_Action_SplitActions => "Split actions of ";

		public static string CommandDescription_Action_SplitActions_From => " from ";
	}
}
