using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Microsoft.FSharp.Core;


namespace Morph.Server.FSLogic.Models.Mail
{
    /// <summary>
    /// The members of <see cref="EmailSendingSettings"/> its callers use: the active provider, the
    /// settings every provider shares, the configs of every provider set so far (one of each type,
    /// so that switching back to a provider finds its details again), and their XML.
    /// </summary>
    public sealed partial class EmailSendingSettings
    {
        private readonly Dictionary<ProviderConfigType, EmailProviderConfigBase> _items =
            new Dictionary<ProviderConfigType, EmailProviderConfigBase>();

        /// <summary>No provider, no default recipients, no subject prefix.</summary>
        public EmailSendingSettings()
        {
            _activeProviderConfig = new NoneProviderConfig();
            _common = new EmailSendingCommon();
            _lock = new object();
        }

        public EmailProviderConfigBase ActiveProviderConfig
        {
            get { lock (_lock) { return _activeProviderConfig; } }
        }

        public EmailSendingCommon Common
        {
            get { lock (_lock) { return _common; } }
        }

        /// <summary>The stored config of each provider type that has one, by type.</summary>
        public IReadOnlyList<EmailProviderConfigBase> Items
        {
            get { lock (_lock) { return _items.Values.OrderBy(c => c.ProviderConfigType).ToArray(); } }
        }

        /// <summary>The stored config of the given provider class, active or not.</summary>
        public bool TryGetSetting<T>(out T setting) where T : EmailProviderConfigBase
        {
            lock (_lock)
            {
                setting = _items.Values.OfType<T>().FirstOrDefault();
                return setting != null;
            }
        }

        /// <summary>
        /// The config becomes the active one and replaces the stored config of its type; the configs
        /// of the other types are kept. Common settings are replaced only when given.
        /// </summary>
        public void SetActiveConfig(EmailProviderConfigBase providerConfig, FSharpOption<EmailSendingCommon> common)
        {
            if (providerConfig == null) throw new ArgumentNullException(nameof(providerConfig));

            lock (_lock)
            {
                _activeProviderConfig = providerConfig;
                if (providerConfig.ProviderConfigType != ProviderConfigType.None)
                {
                    _items[providerConfig.ProviderConfigType] = providerConfig;
                }
                if (common != null)
                {
                    _common = common.Value ?? new EmailSendingCommon();
                }
            }
        }

        public XElement ToXml(string name)
        {
            lock (_lock)
            {
                var commonNode = new XElement("Common",
                    new XElement("DefaultRecipients", (_common.DefaultRecipients ?? Array.Empty<string>()).Select(r => new XElement("Recipient", r))));
                if (_common.SubjectPrefix != null) commonNode.Add(new XElement("SubjectPrefix", _common.SubjectPrefix));

                return new XElement(name,
                    new XElement("ActiveProvider", _activeProviderConfig.ProviderConfigType.ToString()),
                    commonNode,
                    new XElement("Providers", _items.Values.OrderBy(c => c.ProviderConfigType).Select(c => c.ToXml())));
            }
        }

        /// <summary>
        /// Takes over what <see cref="ToXml"/> wrote, in place of what is held. An active provider
        /// whose config is not in the element reads as no provider.
        /// </summary>
        public void FillFromXml(XElement element)
        {
            if (element == null) throw new ArgumentNullException(nameof(element));

            var items = (element.Element("Providers")?.Elements(EmailProviderConfigBase.XmlElementName) ?? Enumerable.Empty<XElement>())
                .Select(EmailProviderConfigBase.FromXml)
                .Where(c => c.ProviderConfigType != ProviderConfigType.None)
                .ToList();

            var common = new EmailSendingCommon();
            var commonNode = element.Element("Common");
            if (commonNode != null)
            {
                common.DefaultRecipients = (commonNode.Element("DefaultRecipients")?.Elements("Recipient") ?? Enumerable.Empty<XElement>())
                    .Select(r => r.Value)
                    .ToArray();
                common.SubjectPrefix = (string)commonNode.Element("SubjectPrefix");
            }

            var activeName = (string)element.Element("ActiveProvider");
            EmailProviderConfigBase active = null;
            if (Enum.TryParse<ProviderConfigType>(activeName, out var activeType))
            {
                active = items.FirstOrDefault(c => c.ProviderConfigType == activeType);
            }

            lock (_lock)
            {
                _items.Clear();
                foreach (var item in items)
                {
                    _items[item.ProviderConfigType] = item;
                }
                _activeProviderConfig = active ?? new NoneProviderConfig();
                _common = common;
            }
        }
    }
}
