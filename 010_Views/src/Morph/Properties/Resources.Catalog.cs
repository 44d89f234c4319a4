namespace Morph.Properties
{
	/// <summary>
	/// Texts of the catalog item window (the resource set holds no entry for them; each text is read off its name).
	/// </summary>
	public partial class Resources
	{
		/// <summary>Shown at the image name box when the item is saved with no image chosen.</summary>
		public static string Catalog_ImageNameEmpty => "The image name cannot be empty.";
	}
}
