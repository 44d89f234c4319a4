using System;
using System.Xml;
using System.Xml.Linq;

namespace Morph.Server.FSLogic.Models.Spaces
{
    /// <summary>
    /// Access to a space with the space password. The hash is kept encrypted in the space config:
    /// ToXml encrypts it and Base64-encodes it, FromXml undoes these steps in reverse order.
    /// A disabled entry keeps its password but does not admit sign-in.
    /// </summary>
    [Serializable]
    public sealed class PwdProtectedAuthentication : SpaceAuthentication
    {
        internal string passwordHash;
        internal DateTime lastPasswordUpdateUtc;

        public PwdProtectedAuthentication(string passwordHash, DateTime lastPasswordUpdateUtc, bool enabled)
        {
            this.passwordHash = passwordHash;
            this.lastPasswordUpdateUtc = lastPasswordUpdateUtc;
            this.enabled = enabled;
            this.spaceAccessRestriction = SpaceAccessRestriction.PwdProtected;
            this.authenticationTypeName = "PwdProtected";
        }

        public string PasswordHash => this.passwordHash;

        public DateTime LastPasswordUpdateUtc => this.lastPasswordUpdateUtc;

        public bool Enabled => this.enabled;

        /// <summary>
        /// The same password with the given enabled state.
        /// </summary>
        public PwdProtectedAuthentication WithEnabled(bool enabled)
        {
            return new PwdProtectedAuthentication(this.passwordHash, this.lastPasswordUpdateUtc, enabled);
        }

        public override SpaceAuthentication Clone()
        {
            return new PwdProtectedAuthentication(this.passwordHash, this.lastPasswordUpdateUtc, this.enabled);
        }

        public override XElement ToXml(ICryptor cryptor)
        {
            return new XElement(XName.Get(this.authenticationTypeName),
                new XAttribute(XName.Get("Enabled"), XmlConvert.ToString(this.enabled)),
                new XElement(XName.Get("PasswordHash"), Convert.ToBase64String(cryptor.Encrypt(this.passwordHash))),
                new XElement(XName.Get("LastPasswordUpdateUtc"), XmlConvert.ToString(this.lastPasswordUpdateUtc, XmlDateTimeSerializationMode.Utc)));
        }

        /// <summary>
        /// Reads an element written by ToXml. Malformed Base64 or a hash encrypted under other
        /// settings throws; a missing Enabled attribute reads as disabled.
        /// </summary>
        public static PwdProtectedAuthentication FromXml(XElement xelem, ICryptor cryptor)
        {
            if (xelem == null) throw new ArgumentNullException(nameof(xelem));

            var pwdHashEncoded = xelem.Element(XName.Get("PasswordHash"))?.Value ?? string.Empty;
            var pwdHash = cryptor.Decrypt(Convert.FromBase64String(pwdHashEncoded));
            var lastUpdate = XmlConvert.ToDateTime(xelem.Element(XName.Get("LastPasswordUpdateUtc")).Value, XmlDateTimeSerializationMode.Utc);
            var enabledAttribute = xelem.Attribute(XName.Get("Enabled"));
            var enabled = enabledAttribute != null && XmlConvert.ToBoolean(enabledAttribute.Value);
            return new PwdProtectedAuthentication(pwdHash, lastUpdate, enabled);
        }
    }
}
