using System;
using System.Xml.Linq;
using Morph.CSContracts.Util;


namespace Morph.Server.FSLogic.Models.Mail
{
    /// <summary>
    /// The members of <see cref="EmailProviderConfigBase"/> its callers use: the provider's type, and
    /// reading back what a provider's ToXml wrote.
    /// </summary>
    public abstract partial class EmailProviderConfigBase
    {
        /// <summary>
        /// Must stay the same for encrypting and decrypting, or passwords that are already stored can
        /// no longer be decrypted.
        /// </summary>
        internal const string MailPwdSalt = "MAIL-PASSWORD-SALT-PLACEHOLDER";

        /// <summary>
        /// Name of the element every provider writes; its Type attribute holds the provider type.
        /// </summary>
        internal const string XmlElementName = "Provider";

        protected EmailProviderConfigBase(ProviderConfigType providerConfigType)
        {
            this.providerConfigType = providerConfigType;
        }

        public ProviderConfigType ProviderConfigType => providerConfigType;

        /// <summary>
        /// The element every provider starts its ToXml with.
        /// </summary>
        protected XElement NewProviderElement() =>
            new XElement(XmlElementName, new XAttribute("Type", providerConfigType.ToString()));

        /// <summary>
        /// A blank password is stored as an empty string and not encrypted, and reads back empty.
        /// </summary>
        internal static string ProtectPassword(string password) =>
            string.IsNullOrEmpty(password) ? string.Empty : StringProtector.Encrypt(password, MailPwdSalt);

        internal static string UnprotectPassword(string storedPassword) =>
            string.IsNullOrEmpty(storedPassword) ? string.Empty : StringProtector.Decrypt(storedPassword, MailPwdSalt);

        /// <summary>
        /// Reads what a provider's ToXml wrote; an unknown Type throws.
        /// </summary>
        internal static EmailProviderConfigBase FromXml(XElement element)
        {
            if (element == null) throw new ArgumentNullException(nameof(element));

            var type = Enum.Parse<ProviderConfigType>((string)element.Attribute("Type"));
            switch (type)
            {
                case ProviderConfigType.None: return new NoneProviderConfig();
                case ProviderConfigType.MSExchange: return MSExchangeProviderConfig.FromXml(element);
                case ProviderConfigType.Smtp: return SmtpEmailProviderConfig.FromXml(element);
                case ProviderConfigType.ImportedConnector: return ImportedConnectorProviderConfig.FromXml(element);
                default: throw new NotSupportedException($"Unsupported email provider type '{type}'.");
            }
        }
    }
}
