namespace Morph.Properties
{
	/// <summary>
	/// Texts of the parameter editors (the resource set holds no entry for them; each text is read off its name).
	/// </summary>
	public partial class Resources
	{
		/// <summary>What a calculated parameter's value box shows until the parameter has been evaluated.</summary>
		public static string Auto => "Auto";
	}
}
