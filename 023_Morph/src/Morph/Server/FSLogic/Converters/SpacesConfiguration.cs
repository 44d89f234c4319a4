using System.Xml.Linq;
using Morph.CSContracts.Encryption;

namespace Morph.Server.FSLogic.Converters
{
    /// <summary>
    /// The spaces configuration kept in the signatures vault under one credential id, as the XML
    /// document of its container.
    /// </summary>
    public sealed class SpacesConfiguration
    {
        public SpacesConfiguration(string id, XDocument document)
        {
            this.Id = id;
            this.Document = document;
        }

        public string Id { get; }

        public XDocument Document { get; }

        /// <summary>The configuration of a server that has saved none yet: an empty document.</summary>
        public static SpacesConfiguration Default(string id) => new SpacesConfiguration(id, new XDocument(new XElement("SpacesConfiguration")));

        public static SpacesConfiguration FromContainer(DbSignatureCredentialContainer container) => new SpacesConfiguration(container.Id, container.XDocument);

        public DbSignatureCredentialContainer ToContainer() => new DbSignatureCredentialContainer(this.Id, this.Document);
    }
}
