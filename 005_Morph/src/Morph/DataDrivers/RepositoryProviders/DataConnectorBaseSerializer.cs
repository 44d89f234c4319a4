namespace Morph.DataDrivers.RepositoryProviders
{	
	using Morph.CSContracts.DataConnectors;
	using Morph.CSContracts.Util;
	using Morph.DataDrivers.RepositoryProviders.Conversion;
	using Morph.DataDrivers.RepositoryProviders.Model;
	using System;
	using System.ComponentModel.Design;
	using System.Xml.Linq;

	/// <summary>
	/// Provides functionality for serializing/deserializing <see cref="DataConnector"/>.
	/// </summary>
	public class DataConnectorBaseSerializer : IDataConnectorBaseSerializer
	{
		#region Construct

		/// <summary>
		/// The project version
		/// </summary>
		private readonly int _projectVersion;

		/// <summary>
		/// The data connector converter
		/// </summary>
		private readonly DataConnectorPipelineConverter _dataConnectorConverter;

		/// <summary>
        /// Initializes a new instance of the <see cref="DataConnectorBaseSerializer"/> class.
        /// </summary>
        public DataConnectorBaseSerializer()
        {
			_projectVersion = Convert.ToInt32(ContractsUtil.GetProjectVersion());
			_dataConnectorConverter = new DataConnectorPipelineConverter(ProjectVersion);
        }

        /// <summary>
        /// Gets the project version.
        /// </summary>
        /// <value>
        /// The project version.
        /// </value>
        public int ProjectVersion
        {
            get { return _projectVersion; }
        }

	    #endregion

		#region Methods

	    /// <summary>
	    /// Converts to connector.
	    /// </summary>
	    /// <param name="serializedConnector">The serialized connector.</param>
	    /// <param name="id">The identifier.</param>
	    /// <returns></returns>
	    /// <exception cref="System.ArgumentNullException">serializedConnector</exception>
	    public DataConnectorBase ToDataConnector(SerializedConnectorData serializedConnector, Guid id)
	    {
		    if (serializedConnector == null)
		    {
			    throw new ArgumentNullException("serializedConnector");
		    }

		    var xDocument = XDocument.Parse(serializedConnector.XmlValue);

			xDocument = _dataConnectorConverter.Convert(xDocument, serializedConnector.ProjectVersion); 
		   
		    DataConnectorBase connector = null;
		    var connectorClass = xDocument.Root.Name.ToString();

            if (DataConnectorBase.CanCreate(connectorClass))
            {
                connector = DataConnectorBase.Create(connectorClass, id);
            }
            else
            {
                connector = new UnknownDataConnector(serializedConnector.Name, serializedConnector.XmlValue, id);
            }

            try
            {
                connector.Read(xDocument.Root);                
            }
            catch
            {
                //migrate to unknown type
                connector = new UnknownDataConnector(serializedConnector.Name, serializedConnector.XmlValue, id);
            }


            return connector;
	    }

		/// <summary>
		/// Converts to serializedconnector.
		/// </summary>
		/// <param name="dataConnectorBase">The data connector base.</param>
		/// <returns></returns>
		/// <exception cref="System.ArgumentNullException">dataConnectorBase</exception>
		public SerializedConnectorData ToSerializedConnector(DataConnectorBase dataConnectorBase)
		{
			if (dataConnectorBase == null)
			{
				throw new ArgumentNullException("dataConnectorBase");
			}

			var doc = dataConnectorBase.Save(dataConnectorBase.GetType().Name);
			var indoc = new XDocument(new object[] { doc });

			return new SerializedConnectorData()
			{
				Class = dataConnectorBase.Class,
				Name = dataConnectorBase.Name,
				XmlValue = indoc.ToString(),
				ProjectVersion = ProjectVersion
			};
		}

		#endregion
	}
}
