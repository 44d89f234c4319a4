using System.Xml.Linq;

namespace Morph.CSContracts.Encryption
{
    /// <summary>
    /// Provider/user credentials, such as SSH/PEM, SQL Server/Platform details, and OAUTH2 (web-based providers).
    /// </summary>
    public class ProviderCredentialsContainer
    {
        /// <summary>
        /// Id of the provider, e.g. Pem or SQLServer or Web or ...
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Provider's credentials, such as SSH/PEM, SQL Server/Platform, and OAUTH2 
        /// </summary>
        public XDocument XDocument { get; set; }

        /// <summary>
        /// Both values are stored as given, without null checks. The properties stay publicly
        /// settable afterwards.
        /// </summary>
        public ProviderCredentialsContainer(string id, XDocument document)
        {
            this.Id = id;
            this.XDocument = document;
        }
    }
}
