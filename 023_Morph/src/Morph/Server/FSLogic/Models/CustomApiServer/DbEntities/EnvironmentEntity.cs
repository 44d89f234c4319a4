using System;
using System.Xml.Linq;

namespace Morph.Server.FSLogic.Models.CustomApiServer.DbEntities
{
    /// <summary>
    /// The stored settings of a space's API server environment (an F# record over the environment row):
    /// the settings document, when it was last written and the row version a change must match.
    /// </summary>
    [Serializable]
    public sealed class EnvironmentEntity
    {
        public EnvironmentEntity(XDocument configurationXml, DateTime lastUpdated, DocumentVersion rowVersion)
        {
            this.ConfigurationXml = configurationXml;
            this.LastUpdated = lastUpdated;
            this.RowVersion = rowVersion;
        }

        public XDocument ConfigurationXml { get; }

        public DateTime LastUpdated { get; }

        public DocumentVersion RowVersion { get; }
    }
}
