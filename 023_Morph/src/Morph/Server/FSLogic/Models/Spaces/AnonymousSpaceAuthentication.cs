using System;
using System.Xml;
using System.Xml.Linq;

namespace Morph.Server.FSLogic.Models.Spaces
{
    /// <summary>
    /// Access to a space without sign-in. Written as an "Anonymous" element with an Enabled
    /// attribute, the form ServerSpaceAccessConfigReader reads.
    /// </summary>
    [Serializable]
    public sealed class AnonymousSpaceAuthentication : SpaceAuthentication
    {
        public AnonymousSpaceAuthentication(bool enabled)
        {
            this.enabled = enabled;
            this.spaceAccessRestriction = SpaceAccessRestriction.Anonymous;
            this.authenticationTypeName = "Anonymous";
        }

        public bool Enabled => this.enabled;

        public override SpaceAuthentication Clone()
        {
            return new AnonymousSpaceAuthentication(this.enabled);
        }

        public override XElement ToXml(ICryptor cryptor)
        {
            return new XElement(XName.Get(this.authenticationTypeName),
                new XAttribute(XName.Get("Enabled"), XmlConvert.ToString(this.enabled)));
        }
    }
}
