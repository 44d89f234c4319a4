namespace Morph.Properties
{
	/// <summary>
	/// Texts of the OAuth2 authorization dialog (the resource set holds no entry for them; each text is read off its name).
	/// </summary>
	public partial class Resources
	{
		/// <summary>The placeholder of the dialog's code box, and its message when Continue is pressed with the box empty.</summary>
		public static string Pleaseenterauthorizationcodehere => "Please enter the authorization code here";
	}
}
