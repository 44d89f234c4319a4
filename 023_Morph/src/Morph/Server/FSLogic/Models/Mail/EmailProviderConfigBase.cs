using System;
using System.Xml.Linq;


namespace Morph.Server.FSLogic.Models.Mail
{
    /// <summary>
    /// Base type for configurations of email providers.
    /// </summary>
    [Serializable]
    public abstract partial class EmailProviderConfigBase
    {
        // ReSharper disable InconsistentNaming

        internal ProviderConfigType providerConfigType;

        // ReSharper restore InconsistentNaming

        /// <summary>
        /// Returns an XML element that contains the description of this provider configuration.
        /// </summary>
        /// <returns>An XML element that contains the description of this provider configuration.</returns>
        public abstract XElement ToXml();

        /// <summary>
        /// Gets the name of the provider.
        /// </summary>
        public abstract string ProviderName { get; }
    }
}
