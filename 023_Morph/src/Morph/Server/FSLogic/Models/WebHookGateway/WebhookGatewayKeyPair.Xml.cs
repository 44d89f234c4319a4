using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Xml.Linq;

namespace Morph.Server.FSLogic.Models.WebHookGateway
{
    /// <summary>
    /// A key pair of the webhook gateway as the keystore keeps it in the vault and exports it: an element with its
    /// public key hash, public key and full (private) key as Base64, and its generation date.
    /// </summary>
    public partial class WebhookGatewayKeyPair
    {
        public WebhookGatewayKeyPair()
        {
        }

        public WebhookGatewayKeyPair(string publicKeyHash, byte[] publicKey, byte[] fullKey, DateTime generationDate)
        {
            this.publicKeyHash = publicKeyHash;
            this.publicKey = publicKey;
            this.fullKey = fullKey;
            this.generationDate = generationDate;
        }

        /// <summary>A new RSA key pair: PKCS#1 keys (as the gateway client signs with them), hashed by SHA-256 of the public key.</summary>
        public static WebhookGatewayKeyPair Generate()
        {
            using var rsa = RSA.Create(2048);
            var publicKey = rsa.ExportRSAPublicKey();
            return new WebhookGatewayKeyPair(HashOf(publicKey), publicKey, rsa.ExportRSAPrivateKey(), DateTime.UtcNow);
        }

        public static string HashOf(byte[] publicKey) => Convert.ToBase64String(SHA256.HashData(publicKey));

        public XElement ToXml(string elementName) =>
            new XElement(elementName,
                new XElement("PublicKeyHash", this.publicKeyHash),
                new XElement("PublicKey", Convert.ToBase64String(this.publicKey ?? Array.Empty<byte>())),
                new XElement("FullKey", Convert.ToBase64String(this.fullKey ?? Array.Empty<byte>())),
                new XElement("GenerationDate", this.generationDate.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture)));

        public static WebhookGatewayKeyPair NewFromXml(XElement element)
        {
            if (element == null) throw new ArgumentNullException(nameof(element), "No key pair element");
            string Value(string name) => (string)element.Element(name) ?? throw new FormatException("The key pair has no " + name);
            return new WebhookGatewayKeyPair(Value("PublicKeyHash"), Convert.FromBase64String(Value("PublicKey")), Convert.FromBase64String(Value("FullKey")),
                DateTime.Parse(Value("GenerationDate"), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal));
        }
    }
}
