using System;
using System.Security.Cryptography;
using System.Xml;
using System.Xml.Linq;

namespace Morph.CSContracts.Util
{
    /// <summary>
    /// Secrets kept in connector and settings XML: the value is stored encrypted with StringProtector
    /// under a key (a salt) that the reader names too. A missing or empty value stays empty and is
    /// not written; one encrypted under another key fails with a CryptographicException.
    /// </summary>
    public static partial class XmlUtil
    {
        private static string Protect(string value, string key) => StringProtector.Encrypt(value, key);

        private static string Unprotect(string stored, string key)
            => string.IsNullOrEmpty(stored) ? string.Empty : StringProtector.Decrypt(stored, key);

        public static string DecryptXAttributeValue(XElement el, string attributeName, string key)
            => Unprotect(el.Attribute(attributeName)?.Value, key);

        public static void EncryptXAttributeIfNotEmpty(XElement el, string attributeName, string value, string key)
        {
            if (string.IsNullOrEmpty(value)) return;
            el.Add(new XAttribute(attributeName, Protect(value, key)));
        }

        public static string GetDecryptedXAttributeStringValue(XElement el, string attributeName, string key)
            => DecryptXAttributeValue(el, attributeName, key);

        public static void AddEncryptedStringAttributeIfNotEmpty(XElement el, string attributeName, string value, string key)
            => EncryptXAttributeIfNotEmpty(el, attributeName, value, key);

        /// <summary>
        /// The writer that pairs with GetProtectedXAttributeValue (the connectors call it under this name).
        /// </summary>
        public static void AddProtectedAttribute(XElement el, string attributeName, string value, string key)
            => AddProtectedStringAttribute(el, attributeName, value, key);

        /// <summary>
        /// Other names the connectors use for the protected attribute pair (GetProtectedXAttributeValue
        /// and AddProtectedStringAttribute).
        /// </summary>
        public static string dpl(XElement el, string attributeName, string key)
            => GetProtectedXAttributeValue(el, attributeName, key);

        public static void dpl(XElement el, string attributeName, string value, string key)
            => AddProtectedStringAttribute(el, attributeName, value, key);

        /// <summary>
        /// The same pair under the name the connectors and the export action call (lsd): read
        /// (element, attribute, key) and write (element, attribute, value, key).
        /// </summary>
        public static string lsd(XElement el, string attributeName, string key)
            => GetProtectedXAttributeValue(el, attributeName, key);

        public static void lsd(XElement el, string attributeName, string value, string key)
            => AddProtectedStringAttribute(el, attributeName, value, key);

        /// <summary>
        /// The pair as the OneDrive and Teams bot connectors call it (lsc): like lsd, but a missing attribute
        /// reads as null, so that a caller can fall back to its default (data.lsc("clientId", key) ?? DefaultClientId).
        /// </summary>
        public static string lsc(XElement el, string attributeName, string key)
            => el.Attribute(attributeName) == null ? null : GetProtectedXAttributeValue(el, attributeName, key);

        public static void lsc(XElement el, string attributeName, string value, string key)
            => AddProtectedStringAttribute(el, attributeName, value, key);

        /// <summary>
        /// Other names the connectors read and write the protected attribute under (Salesforce, Azure OpenAI,
        /// the OData connector's long MSAL text).
        /// </summary>
        public static string GetSecretAttributeValue(XElement el, string attributeName, string key)
            => GetProtectedXAttributeValue(el, attributeName, key);

        public static void AddSecretAttributeIfNotEmpty(XElement el, string attributeName, string value, string key)
            => AddProtectedStringAttribute(el, attributeName, value, key);

        public static string ReadEncryptedString(XElement el, string attributeName, string key)
            => DecryptXAttributeValue(el, attributeName, key);

        public static string GetXAttributeLongSaltValue(XElement el, string attributeName, string salt)
            => DecryptXAttributeValue(el, attributeName, salt);

        public static string GetEncryptedValue(XElement el, string attributeName, string key)
            => GetProtectedXAttributeValue(el, attributeName, key);

        public static void SetEncryptedValue(XElement el, string attributeName, string value, string key)
            => AddProtectedStringAttribute(el, attributeName, value, key);

        /// <summary>
        /// Written even when empty (as an empty attribute).
        /// </summary>
        public static void AddEncryptedStringAttribute(XElement el, string attributeName, string value, string key)
            => el.Add(new XAttribute(attributeName, string.IsNullOrEmpty(value) ? string.Empty : Protect(value, key)));

        public static string GetXAttributeSaltValue(XElement el, string attributeName, string salt)
            => DecryptXAttributeValue(el, attributeName, salt);

        public static void AddStringAttributeSaltIfNotEmpty(XElement el, string attributeName, string value, string salt)
            => EncryptXAttributeIfNotEmpty(el, attributeName, value, salt);

        public static void AddLongStringAttributeSaltIfNotEmpty(XElement el, string attributeName, string value, string salt)
            => EncryptXAttributeIfNotEmpty(el, attributeName, value, salt);

        /// <summary>
        /// The attribute's own name is the key. With encode, the text is name-encoded before it is
        /// encrypted (and decoded after), as AddStringAttribute does for plain text.
        /// </summary>
        public static string GetXAttributeEncryptedStringValue(XElement el, string attributeName, bool encode)
        {
            var value = DecryptXAttributeValue(el, attributeName, attributeName);
            return encode ? XmlConvert.DecodeName(value) : value;
        }

        public static void AddStringEncryptedAttribute(XElement el, string attributeName, string value, bool encode)
            => EncryptXAttributeIfNotEmpty(el, attributeName, encode && !string.IsNullOrEmpty(value) ? XmlConvert.EncodeName(value) : value, attributeName);

        /// <summary>
        /// A secret kept as the text of a child element, under the element's name as key; a missing
        /// element gives defaultValue.
        /// </summary>
        public static string GetDecryptedString(XElement el, string elementName, string defaultValue)
        {
            var child = el.Element(elementName);
            return child == null ? defaultValue : Unprotect(child.Value, elementName);
        }

        /// <summary>
        /// Like GetDecryptedString, but a value saved before it was encrypted is returned as it stands.
        /// </summary>
        public static string GetDecryptedOrLegacyString(XElement el, string elementName, string defaultValue)
        {
            var child = el.Element(elementName);
            if (child == null) return defaultValue;
            try
            {
                return Unprotect(child.Value, elementName);
            }
            catch (Exception ex) when (ex is CryptographicException || ex is FormatException)
            {
                return child.Value;
            }
        }

        /// <summary>
        /// Written only when the value differs from defaultValue, so reading it back gives the same value.
        /// </summary>
        public static void AddEncryptedStringElement(XElement el, string elementName, string value, string defaultValue)
        {
            if (value == null || value == defaultValue) return;
            el.Add(new XElement(elementName, Protect(value, elementName)));
        }

        public static void AddEncryptedOrLegacyStringElement(XElement el, string elementName, string value, string defaultValue)
            => AddEncryptedStringElement(el, elementName, value, defaultValue);
    }

    public static class XmlSecretExtensions
    {
        public static string GetXmlTextSecurely(this XElement el, string attributeName, string key)
            => XmlUtil.DecryptXAttributeValue(el, attributeName, key);

        public static void AddXmlTextSecurely(this XElement el, string attributeName, string value, string key)
            => XmlUtil.EncryptXAttributeIfNotEmpty(el, attributeName, value, key);

        /// <summary>
        /// Binary content (a key file) kept as the encrypted Base64 text of the attribute; missing gives null.
        /// </summary>
        public static byte[] GetXmlBinaryContentSecurely(this XElement el, string attributeName, string key)
        {
            var text = XmlUtil.DecryptXAttributeValue(el, attributeName, key);
            return string.IsNullOrEmpty(text) ? null : Convert.FromBase64String(text);
        }

        public static void AddXmlContentSecurely(this XElement el, string attributeName, byte[] content, string key)
        {
            if (content == null || content.Length == 0) return;
            XmlUtil.EncryptXAttributeIfNotEmpty(el, attributeName, Convert.ToBase64String(content), key);
        }

        /// <summary>
        /// A secret attribute kept under its own name as key.
        /// </summary>
        public static string XReadStringAttr(this XElement el, string attributeName)
            => XmlUtil.DecryptXAttributeValue(el, attributeName, attributeName);

        public static void XWriteStringAttr(this XElement el, string attributeName, string value)
            => XmlUtil.EncryptXAttributeIfNotEmpty(el, attributeName, value, attributeName);

        /// <summary>
        /// A secret kept as the encrypted text of a child element; a missing element gives "".
        /// </summary>
        public static string GetEncryptedXElementValue(this XElement el, string elementName, string key)
        {
            var child = el.Element(elementName);
            return child == null || string.IsNullOrEmpty(child.Value) ? string.Empty : StringProtector.Decrypt(child.Value, key);
        }

        public static void AddEncryptedXElementValue(this XElement el, string elementName, string value, string key)
        {
            if (string.IsNullOrEmpty(value)) return;
            el.Add(new XElement(elementName, StringProtector.Encrypt(value, key)));
        }

        /// <summary>
        /// A secret attribute kept under its own name as key (the SharePoint connector's client secret and MSAL
        /// text); a missing attribute gives defaultValue.
        /// </summary>
        public static string GetXAttributeCryptedStringValue(this XElement el, string attributeName, string defaultValue)
            => el.Attribute(attributeName) == null ? defaultValue : XmlUtil.DecryptXAttributeValue(el, attributeName, attributeName);

        public static void AddCryptedStringAttributeIfNotEmpty(this XElement el, string attributeName, string value)
            => XmlUtil.EncryptXAttributeIfNotEmpty(el, attributeName, value, attributeName);

        /// <summary>
        /// A text attribute written name-encoded (XmlConvert.EncodeName, as AddStringAttribute with encode) and
        /// read back decoded; a missing attribute gives defaultValue.
        /// </summary>
        public static string GetXAttributeEncodedStringValue(this XElement el, string attributeName, string defaultValue)
            => el.Attribute(attributeName) == null ? defaultValue : XmlConvert.DecodeName(el.Attribute(attributeName).Value);

        public static void AddEncodedStringAttributeIfNotEmpty(this XElement el, string attributeName, string value)
            => XmlUtil.AddStringAttributeIfNotEmpty(el, attributeName, value, encode: true);

        public static string ObscuredAttribute(this XElement el, string attributeName, string key)
            => XmlUtil.DecryptXAttributeValue(el, attributeName, key);

        public static void ObscuredAttribute(this XElement el, string attributeName, string value, string key)
            => XmlUtil.EncryptXAttributeIfNotEmpty(el, attributeName, value, key);

        public static string EncodedElementValue(this XElement el, string elementName, string key)
            => el.GetEncryptedXElementValue(elementName, key);

        public static void AddEncodedElement(this XElement el, string elementName, string value, string key)
            => el.AddEncryptedXElementValue(elementName, value, key);

        /// <summary>
        /// Binary content (a key file) kept as the encrypted Base64 text of the attribute; missing gives null.
        /// </summary>
        public static void SecureAttribute(this XElement el, string attributeName, byte[] content, string key)
            => el.AddXmlContentSecurely(attributeName, content, key);

        public static byte[] SecureBytesAttribute(this XElement el, string attributeName, string key)
            => el.GetXmlBinaryContentSecurely(attributeName, key);

        public static string SecureXAttribute(this XElement el, string attributeName, string key)
            => XmlUtil.DecryptXAttributeValue(el, attributeName, key);

        public static void SecureXAttribute(this XElement el, string attributeName, string value, string key)
            => XmlUtil.EncryptXAttributeIfNotEmpty(el, attributeName, value, key);

        /// <summary>
        /// The Jira and Dataverse connectors name the key first and the attribute last
        /// (data.ProtectedValue("APIKey", ConstantsXml.JiraApiKeyAtt)).
        /// </summary>
        public static string ProtectedValue(this XElement el, string key, string attributeName)
            => XmlUtil.DecryptXAttributeValue(el, attributeName, key);

        public static void ProtectedValue(this XElement el, string key, string value, string attributeName)
            => XmlUtil.EncryptXAttributeIfNotEmpty(el, attributeName, value, key);

        public static string ProtectedLongValue(this XElement el, string key, string attributeName)
            => XmlUtil.DecryptXAttributeValue(el, attributeName, key);

        public static void ProtectedLongValue(this XElement el, string key, string value, string attributeName)
            => XmlUtil.EncryptXAttributeIfNotEmpty(el, attributeName, value, key);

        public static string SecureAttribute(this XElement el, string attributeName, string key)
            => XmlUtil.DecryptXAttributeValue(el, attributeName, key);

        public static void SecureAttribute(this XElement el, string attributeName, string value, string key)
            => XmlUtil.EncryptXAttributeIfNotEmpty(el, attributeName, value, key);
    }
}
