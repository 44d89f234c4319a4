/*
 * Password authentication for a space: it holds a password hash and the UTC time of the last
 * password change. ToXml encrypts the hash with the given ICryptor, Base64-encodes it, and writes
 * both values under an element named by authenticationTypeName. FromXml reverses this by
 * Base64-decoding and then decrypting, so the same cryptor must be used for writing and reading.
 */
using System;
using System.Xml.Linq;
using System.Xml;
using Morph.Scheduler;

namespace Morph.Server.FSLogic.Models.Spaces
{
    [Serializable]
    public sealed partial class BasicSpaceAuthentication : SpaceAuthentication
    {
        internal string passwordHash;
        internal DateTime lastPasswordUpdateUtc;

        public string PasswordHash
        {
            get { return this.passwordHash; }
        }

        public DateTime LastPasswordUpdateUtc
        {
            get { return this.lastPasswordUpdateUtc; }
        }
        
        public override XElement ToXml(ICryptor cryptor)
        {
            return Morph.Scheduler.Helper.xadd("LastPasswordUpdateUtc", this.lastPasswordUpdateUtc,
                Morph.Scheduler.Helper.xadd("PasswordHash", Convert.ToBase64String(cryptor.Encrypt(this.passwordHash)),
                    new XElement(XName.Get(this.authenticationTypeName))));
        }

        public override SpaceAuthentication Clone()
        {
            // Both values are copied into a new instance, so changing the clone does not touch
            // this one.
            return new BasicSpaceAuthentication(this.passwordHash, this.lastPasswordUpdateUtc);
        }

        public static BasicSpaceAuthentication FromXml(XElement xelem, ICryptor cryptor)
        {
            if(xelem == null) throw new ArgumentNullException("xelem");

            var pwdHashEncoded = Morph.Scheduler.Helper.xValueOrEmptyString(xelem.Element(XName.Get("PasswordHash")));
            var pwdHashEncrypted = Convert.FromBase64String(pwdHashEncoded);
            var pwdHash = cryptor.Decrypt(pwdHashEncrypted);

            // LastPasswordUpdateUtc is required: if it is absent, Element returns null and reading
            // Value throws NullReferenceException. The text is read as UTC.
            return new BasicSpaceAuthentication(
                        pwdHash,
                        XmlConvert.ToDateTime(xelem.Element(XName.Get("LastPasswordUpdateUtc")).Value, XmlDateTimeSerializationMode.Utc));
        }
    }
}
