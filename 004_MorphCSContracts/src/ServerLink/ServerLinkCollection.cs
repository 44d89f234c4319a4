using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.ServerLink
{
    /// <summary>
    /// The servers the desktop is linked to, one of them selected; kept in the desktop's configuration under ServerLinks,
    /// one ServerLink element per link (its settings as attributes, the selected one marked Selected), with one Space
    /// element per space bound on the link (its name, password settings and password; the password protected for the
    /// user where the system can, as the other secrets of the configuration).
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
        /// The link of a host (without regard to case) and port, or null; the link dialog looks up with it whether the
        /// server it edits is already linked.
        /// </summary>
        public ServerLink Find(string host, int port)
        {
            return this.FirstOrDefault(link => StringUtil.AreStringsEqualCaseInsensitive(link.Host, host) && link.Port == port);
        }

        /// <summary>
        /// A copy with a copy of each link (and of its spaces), the same one selected; the link dialog edits it and
        /// hands it back only when confirmed.
        /// </summary>
        public ServerLinkCollection Clone()
        {
            var clone = new ServerLinkCollection();
            foreach (ServerLink link in this)
            {
                ServerLink copy = link.Clone();
                clone.Add(copy);
                if (link == selectedServerLink)
                {
                    clone.SelectedServerLink = copy;
                }
            }
            return clone;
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
                    Label = XmlUtil.GetXAttributeValue(linkElement, "Label", string.Empty),
                };
                foreach (XElement spaceElement in linkElement.Elements("Space"))
                {
                    link.Spaces.Add(new ServerSpace
                    {
                        Name = XmlUtil.GetXAttributeValue(spaceElement, "Name", string.Empty),
                        AllowsPerSpacePassword = XmlUtil.GetXAttributeBoolValue(spaceElement, "AllowsPerSpacePassword", false),
                        UsePerSpacePassword = XmlUtil.GetXAttributeBoolValue(spaceElement, "UsePerSpacePassword", false),
                        Password = XmlUtil.GetStringOrDpapiValue(spaceElement, "Password", "PasswordDpapi") ?? string.Empty,
                    });
                }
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
                if (!string.IsNullOrEmpty(link.Label))
                {
                    linkElement.Add(new XAttribute("Label", link.Label));
                }
                foreach (ServerSpace space in link.Spaces ?? new ServerSpaceCollection())
                {
                    var spaceElement = new XElement("Space",
                        new XAttribute("Name", space.Name ?? string.Empty),
                        new XAttribute("AllowsPerSpacePassword", space.AllowsPerSpacePassword),
                        new XAttribute("UsePerSpacePassword", space.UsePerSpacePassword));
                    XmlUtil.AddStringOrDpapiAttribute(spaceElement, "Password", string.IsNullOrEmpty(space.Password) ? null : space.Password, "PasswordDpapi");
                    linkElement.Add(spaceElement);
                }
                element.Add(linkElement);
            }
            return element;
        }
    }
}
