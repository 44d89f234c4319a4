namespace Morph.DataDrivers.RepositoryProviders.Conversion
{
	using System;
	using System.Xml.Linq;

	/// <summary>
	/// Runs IsConnection server element rename.
	/// </summary>
	public sealed class ConnectorCoversionStrategyV8 : PipelineConversionStrategyBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ConnectorCoversionStrategyV8"/> class.
		/// </summary>
		public ConnectorCoversionStrategyV8()
			: base(8)
		{
		}

		/// <summary>
		/// Converts the specified root.
		/// </summary>
		/// <param name="root">The root.</param>
		/// <returns></returns>
		public override XElement Convert(XElement root)
		{
			var srvr = root;
			var isConectionAttr = srvr.Attribute("isConnection");
			if (isConectionAttr != null)
			{
				srvr.Add(new XAttribute("ServerIsConnection", isConectionAttr.Value));
				isConectionAttr.Remove();
			}

			return root;
		}
	}
}
