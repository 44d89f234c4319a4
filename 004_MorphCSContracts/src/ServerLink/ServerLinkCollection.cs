using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.ServerLink
{
    /// <summary>
    /// The servers the desktop is linked to, one of them selected; kept in the desktop's configuration under ServerLinks,
    /// one ServerLink element per link (its settings as attributes, the selected one marked Selected).
    /// </summary>
    public class ServerLinkCollection : List<ServerLink>
    {
        private ServerLink selectedServerLink;

        /// <summary>
        /// The selected link: the one last set, or the first link while none is set.
        /// </summary>
        public ServerLink SelectedServerLink
        {
            get { return selectedServerLink != null && Contains(selectedServerLink) ? selectedServerLink : this.FirstOrDefault(); }
            set { selectedServerLink = value; }
        }

        /// <summary>
        /// The link of a host and port as its server URL names them (host:port), or null.
        /// </summary>
        public ServerLink Find(string hostAndPort)
        {
            return this.FirstOrDefault(link => StringUtil.AreStringsEqualCaseInsensitive(link.Host + ":" + link.Port, hostAndPort));
        }

        /// <summary>
        /// Adds the link unless a link of the same host and port is already there; returns the link kept.
        /// </summary>
        public ServerLink AddIfNotContains(ServerLink serverLink)
        {
            ServerLink existing = Find(serverLink.Host + ":" + serverLink.Port);
            if (existing != null)
            {
                return existing;
            }
            Add(serverLink);
            return serverLink;
        }

        public void Read(XElement element)
        {
            foreach (XElement linkElement in element.Elements("ServerLink"))
            {
                var link = new ServerLink
                {
                    Host = XmlUtil.GetXAttributeValue(linkElement, "Host", string.Empty),
                    Port = XmlUtil.GetXAttributeIntValue(linkElement, "Port", 0),
                    UseHttps = XmlUtil.GetXAttributeBoolValue(linkElement, "UseHttps", false),
                    SelectedSpaceName = XmlUtil.GetXAttributeValue(linkElement, "SelectedSpaceName", string.Empty),
                    AllowInvalidSslCertificate = XmlUtil.GetXAttributeBoolValue(linkElement, "AllowInvalidSslCertificate", false),
                    CertificateFingerprint = XmlUtil.GetXAttributeValue(linkElement, "CertificateFingerprint", null),
                };
                Add(link);
                if (XmlUtil.GetXAttributeBoolValue(linkElement, "Selected", false))
                {
                    SelectedServerLink = link;
                }
            }
        }

        public XElement Save(string name)
        {
            var element = new XElement(name);
            foreach (ServerLink link in this)
            {
                var linkElement = new XElement("ServerLink",
                    new XAttribute("Host", link.Host ?? string.Empty),
                    new XAttribute("Port", link.Port),
                    new XAttribute("UseHttps", link.UseHttps),
                    new XAttribute("SelectedSpaceName", link.SelectedSpaceName ?? string.Empty),
                    new XAttribute("AllowInvalidSslCertificate", link.AllowInvalidSslCertificate),
                    new XAttribute("Selected", link == SelectedServerLink));
                if (link.CertificateFingerprint != null)
                {
                    linkElement.Add(new XAttribute("CertificateFingerprint", link.CertificateFingerprint));
                }
                element.Add(linkElement);
            }
            return element;
        }
    }
}
