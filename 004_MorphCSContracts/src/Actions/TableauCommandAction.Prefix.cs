namespace Morph.CSContracts.Actions
{
	public partial class TableauCommandAction
	{
		/// <summary>
		/// The name the connector setting goes by in validation messages and before the connector in the
		/// documentation.
		/// </summary>
		private const string ERRORS_PARAM_PREFIX = "Tableau connection";
	}
}
