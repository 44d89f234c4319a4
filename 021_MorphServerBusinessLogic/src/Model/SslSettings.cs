/*
 * Holds whether SSL is forced and which certificate source is used, and maps both to and from the
 * SslSettings element that ServerSettings reads and writes. The certificate case goes into a Type
 * attribute, and each case writes its own child elements. A file certificate's password is
 * encrypted through StringProtector on write and decrypted on read.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Morph.CSContracts.Util;
using Morph.Scheduler;
using Morph.Server.FSLogic.Models.ServerSettings;

namespace Morph.Server.BusinessLogic.Model
{
    [Serializable]
    public class SslSettings
    {
        public const string XmlElementName = "SslSettings";
        /// <summary>
        /// ToXml passes this value to StringProtector.Encrypt and ReadFromXml passes it to Decrypt,
        /// so the two stay paired.
        /// </summary>
        private const string SslPwdSalt = "SSL-PASSWORD-SALT-PLACEHOLDER";

        public bool ForceSSL { get; set; }

        /// <summary>
        /// Starts as NoneCertificate, so a new instance, or one read without a Certificate element,
        /// writes Type None.
        /// </summary>
        public SslCertificateStorage Certificate { get; set; } = new NoneCertificate();

        internal XElement ToXml()
        {
            var certificateXml = new XElement("Certificate");

            // ReadFromXml switches on the same three Type strings, so a new SslCertificateStorage
            // subclass needs a branch in both places; otherwise it throws NotSupportedException
            // here.
            switch (this.Certificate)
            {
                case NoneCertificate _:
                    certificateXml.AddStringAttribute("Type", "None");
                    break;
                case FileCertificate file:
                    certificateXml.AddStringAttribute("Type", "File");
                    // A blank password is written as an empty element instead of being encrypted.
                    var protectedPwd = !String.IsNullOrWhiteSpace(file.Password)
                        ? StringProtector.Encrypt(file.Password, SslPwdSalt)
                        : String.Empty;

                    certificateXml.Add(new XElement("FilePath", file.FilePath));
                    certificateXml.Add(new XElement("Password", protectedPwd));
                    break;
                case ThumbprintCertificate thumb:
                    certificateXml.AddStringAttribute("Type", "Thumbprint");
                    certificateXml.Add(new XElement("Thumbprint", thumb.Thumbprint));
                    break;
                default:
                    throw new NotSupportedException("Unsupported certificate storage type.");
            }

            var result = new XElement(XmlElementName,
                new XElement("ForceSSL", ForceSSL),
                certificateXml
                );

            return result;
        }

        internal static SslSettings ReadFromXml(XElement sslSettingsNode)
        {
            if (sslSettingsNode == null)
            {
                throw new ArgumentNullException(nameof(sslSettingsNode));
            }

            var result = new SslSettings
            {
                ForceSSL = sslSettingsNode.GetXElementBoolValue("ForceSSL")
            };

            var certificateElement = sslSettingsNode.Element("Certificate");

            // Without a Certificate element, the NoneCertificate default is kept.
            if (certificateElement != null)
            {
                // Any Type value other than the three cases below throws NotSupportedException.
                var type = certificateElement.GetXAttributeValue("Type", sourceCaseCanVary: true);
                switch (type)
                {
                    case "None":
                        result.Certificate = new NoneCertificate();
                        break;
                    case "File":
                        // Only a nonblank stored password is decrypted; an empty or missing one is
                        // kept as read.
                        string? pwd = certificateElement.GetXElementValue("Password");

                        if (!string.IsNullOrWhiteSpace(pwd))
                        {
                            pwd = StringProtector.Decrypt(pwd, SslPwdSalt);
                        }

                        result.Certificate = new FileCertificate
                        {
                            FilePath = certificateElement.GetXElementValue("FilePath"),
                            Password = pwd
                        };
                        break;
                    case "Thumbprint":
                        var thumbprint = certificateElement.GetXElementValue("Thumbprint");

                        result.Certificate = new ThumbprintCertificate()
                        {
                            Thumbprint = thumbprint
                        };
                        break;
                    default:
                        throw new NotSupportedException("Unsupported certificate storage type.");
                }
            }

            return result;
        }

        /// <summary>
        /// Includes the certificate case's own description, which for a file certificate omits the
        /// password.
        /// </summary>
        public HumanReadableDescription ToHumanReadable()
        {
            var descr = new HumanReadableDescription();

            descr.Add(String.Format("Force SSL: '{0}'", ForceSSL));
            descr.Join("Certificate:", this.Certificate.ToHumanReadable());

            return descr;
        }
    }
}
