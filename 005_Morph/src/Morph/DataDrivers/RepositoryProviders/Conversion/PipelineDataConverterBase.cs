namespace Morph.DataDrivers.RepositoryProviders.Conversion
{
	using System;
	using System.Collections.Generic;
	using System.Xml.Linq;

	/// <summary>
	/// Base class defining the main converter methods.
	/// </summary>
	public abstract class PipelineDataConverterBase 
	{
		/// <summary>
		/// The current version
		/// </summary>
		private readonly int _currentVersion;

		/// <summary>
		/// The can skip
		/// </summary>
		private readonly bool _canSkip;

		/// <summary>
		/// The conversion strategies by version
		/// </summary>
		private Dictionary<int, PipelineConversionStrategyBase> _conversionStrategies = new Dictionary<int, PipelineConversionStrategyBase>();

		/// <summary>
		/// Initializes a new instance of the <see cref="PipelineDataConverterBase"/> class.
		/// </summary>
		/// <param name="supportedConverters">The supported converters.</param>
		/// <param name="currentVersion">The project version.</param>
		/// <param name="canSkip">if set to <c>true</c> [can skip].</param>
		public PipelineDataConverterBase(List<PipelineConversionStrategyBase> supportedConverters, int currentVersion, bool canSkip = true)
		{
			if (supportedConverters == null)
			{
				throw new ArgumentNullException("supportedConverters");
			}

			foreach (var converter in supportedConverters)
			{
				_conversionStrategies.Add(converter.SupportedVersion, converter);
			}

			_currentVersion = currentVersion;
			_canSkip = canSkip;
		}

		/// <summary>
		/// Gets the current version.
		/// </summary>
		/// <value>
		/// The current version.
		/// </value>
		public int CurrentVersion
		{
			get
			{
				return _currentVersion;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance can skip.
		/// </summary>
		/// <value>
		/// <c>true</c> if this instance can skip; otherwise, <c>false</c>.
		/// </value>
		public bool CanSkip
		{
			get
			{
				return _canSkip;
			}
		}

		/// <summary>
		/// Converts the specified input document.
		/// </summary>
		/// <param name="inputDocument">The input document.</param>
		/// <param name="version">The version.</param>
		/// <returns></returns>
		/// <exception cref="System.ArgumentNullException">inputDocument</exception>
		/// <exception cref="System.Exception">The strategy for conversion unknown.</exception>
		public XDocument Convert(XDocument inputDocument, int version)
		{
			if (inputDocument == null)
			{
				throw new ArgumentNullException("inputDocument");
			}

			// start the pipeline
			XElement rootElement = inputDocument.Root;

			for (int i = version + 1; i <= this.CurrentVersion; i++)
			{
				PipelineConversionStrategyBase conversionStrategy;
				if (_conversionStrategies.TryGetValue(i, out conversionStrategy))
				{
					rootElement = conversionStrategy.Convert(rootElement);
				}
				else if (!this.CanSkip)
				{
					throw new Exception("The strategy for conversion unknown.");
				}
			}

			return inputDocument;
		}
	}
}
