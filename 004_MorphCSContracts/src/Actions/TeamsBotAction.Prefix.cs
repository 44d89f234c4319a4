namespace Morph.CSContracts.Actions
{
	public partial class TeamsBotAction
	{
		/// <summary>
		/// The name the connector setting goes by in validation messages.
		/// </summary>
		private const string ERRORS_PARAM_PREFIX = "Teams bot connection";
	}
}
