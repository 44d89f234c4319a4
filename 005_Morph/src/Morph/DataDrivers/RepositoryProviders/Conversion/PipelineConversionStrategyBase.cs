namespace Morph.DataDrivers.RepositoryProviders.Conversion
{
	using System.Xml.Linq;

	/// <summary>
	/// Serves as a single base call for all migration strategies.
	/// </summary>
	public abstract class PipelineConversionStrategyBase
	{
		/// <summary>
		/// The supported version
		/// </summary>
		private readonly int _supportedVersion;

		/// <summary>
		/// Converts the specified root.
		/// </summary>
		/// <param name="root">The root.</param>
		/// <returns></returns>
		public abstract XElement Convert(XElement root);

		/// <summary>
		/// Initializes a new instance of the <see cref="PipelineConversionStrategyBase"/> class.
		/// </summary>
		public PipelineConversionStrategyBase()
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PipelineConversionStrategyBase"/> class.
		/// </summary>
		/// <param name="supportedVersion">The supported version.</param>
		public PipelineConversionStrategyBase(int supportedVersion)
		{
			_supportedVersion = supportedVersion;
		}

		/// <summary>
		/// Gets the supported version.
		/// </summary>
		/// <value>
		/// The supported version.
		/// </value>
		public int SupportedVersion { get { return _supportedVersion; } }
	}
}
