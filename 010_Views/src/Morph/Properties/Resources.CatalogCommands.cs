namespace Morph.Properties
{
	/// <summary>
	/// Texts of the catalog delete-fields page (Morph.Commands.CatalogCommandDeleteFieldsControl) while it loads the field
	/// names of the chosen item (the resource set holds no entry for them; each text is read off its key).
	/// </summary>
	public partial class Resources
	{
		public static string MSGFETCHINGFIELDNAMESFORTREEITEM_ACTNCOMMANDDELETEFIELDSCONTROL_FETCHFIELDNAMES => "Fetching the field names of the item...";

		public static string ERRFECTHINGFIELDNAMESFORTREEITEM_ACTNCOMMANDDELETEFIELDSCONTROL_FETCHFIELDNAMES => "Error fetching the field names of the item";
	}
}
