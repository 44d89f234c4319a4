namespace Morph.Workflow.Properties
{
	/// <summary>
	/// Names under which the list-folders editors record their property changes (the resource set holds no entry for them;
	/// each text is read off its name, as in Morph.Properties.Resources).
	/// </summary>
	public class Resources
	{
		public static string DisplayPathProperty => "Path";

		public static string DisplayColumnsProperty => "Columns";
	}
}
