namespace Morph.DataDrivers.RepositoryProviders.Conversion
{
	using System;
	using System.Xml.Linq;

	/// <summary>
	/// Runs IsConnection server element rename.
	/// </summary>
	public sealed class ConnectorCoversionStrategyV12 : PipelineConversionStrategyBase
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ConnectorCoversionStrategyV12"/> class.
		/// </summary>
		public ConnectorCoversionStrategyV12()
			: base(12)
		{
		}

		/// <summary>
		/// Converts the specified root.
		/// </summary>
		/// <param name="root">The root.</param>
		/// <returns></returns>
		public override XElement Convert(XElement root)
		{
			foreach (var element in root.DescendantsAndSelf("ServerParameters"))
			{
				var isConnectionAttr = element.Attribute("isConnection");
				if (isConnectionAttr != null)
				{
					element.Add(new XAttribute("IsConnection", isConnectionAttr.Value));
					isConnectionAttr.Remove();
				}
			}

			return root;
		}
	}
}
