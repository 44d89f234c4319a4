/*
 * Power BI exception that adds three read-only strings to its base: the operation, the dataset id
 * and the DAX query involved.
 */
namespace Morph.DataDrivers.PowerBi.Client
{
	public sealed class PowerBiSemanticModelMetadataUnavailableException : PowerBiExceptionBaseException
	{
		private readonly string operation;

		private readonly string datasetId;

		private readonly string daxQuery;

		public string Operation
		{
			get
			{
				return this.operation;
			}
		}

		public string DatasetId
		{
			get
			{
				return this.datasetId;
			}
		}

		public string DaxQuery
		{
			get
			{
				return this.daxQuery;
			}
		}
	}
}
