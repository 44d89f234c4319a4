using System;
using System.Xml.Linq;

namespace Morph.Server.FSLogic.Models.CustomApiServer.DataServiceRequests
{
    /// <summary>
    /// The settings document of a space's API server environment to store for the first time.
    /// </summary>
    [Serializable]
    public sealed class CreateEnvironmentDataRequest
    {
        public CreateEnvironmentDataRequest(XDocument configurationXml)
        {
            this.ConfigurationXml = configurationXml;
        }

        public XDocument ConfigurationXml { get; }
    }

    /// <summary>
    /// The new settings document of a space's API server environment, with the row version the stored one
    /// must have.
    /// </summary>
    [Serializable]
    public sealed class UpdateEnvironmentDataRequest
    {
        public UpdateEnvironmentDataRequest(XDocument configurationXml, DocumentVersionMatchCondition rowVersion)
        {
            this.ConfigurationXml = configurationXml;
            this.RowVersion = rowVersion;
        }

        public XDocument ConfigurationXml { get; }

        public DocumentVersionMatchCondition RowVersion { get; }
    }
}
