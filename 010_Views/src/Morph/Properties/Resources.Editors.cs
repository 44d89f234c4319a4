namespace Morph.Properties
{
	/// <summary>
	/// Texts of the editors' controls (the resource set holds no entry for them; each text is read off its name).
	/// </summary>
	public partial class Resources
	{
		/// <summary>The clearable text box's check: {0} is the field's name.</summary>
		public static string FIELD_CANNOT_BE_EMPTY_MESSAGE => "{0} cannot be empty.";
	}
}
