namespace Morph.CSContracts.DataConnectors
{
	/// <summary>
	/// Names of the data connector kinds, used to label a step's connector setting in validation messages.
	/// </summary>
	public static class DataConnectorKindUtil
	{
		public const string DataConnectorKindNameCloudStorage = "Cloud storage connector";
	}
}
