namespace Morph.CSContracts
{
	public partial class TypifiedDate
	{
		/// <summary>
		/// How a description names the current date ("from today to ...").
		/// </summary>
		public const string Today = "today";
	}
}
