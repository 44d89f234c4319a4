namespace Morph.DataDrivers.RepositoryProviders.Conversion
{
	using System.Collections.Generic;

	/// <summary>
	/// Converts the data connector pipelilne
	/// </summary>
	public class DataConnectorPipelineConverter : PipelineDataConverterBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DataConnectorPipelineConverter"/> class.
		/// </summary>
		/// <param name="currentVersion">The current version.</param>
		public DataConnectorPipelineConverter(int currentVersion)
			: base(new List<PipelineConversionStrategyBase>
		{
			new ConnectorCoversionStrategyV8(),
			new ConnectorCoversionStrategyV12()
		},
				currentVersion, true)
		{
		}
	}
}
