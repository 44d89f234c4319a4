using System;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace Morph.CSContracts.Util
{
    /// <summary>
    /// Secrets kept in an attribute protected with the Windows data protection API (DPAPI, bound to the current
    /// user), or, where DPAPI does not exist (Linux, macOS), in a plain attribute of the other name.
    /// </summary>
    public static partial class XmlUtil
    {
        /// <summary>
        /// Writes the value protected into dpapiAttributeName on Windows, else as it is into attributeName.
        /// </summary>
        public static void AddStringOrDpapiAttribute(XElement el, string attributeName, string value, string dpapiAttributeName)
        {
            if (value == null)
            {
                return;
            }

            if (OperatingSystem.IsWindows())
            {
                byte[] protectedBytes = ProtectedData.Protect(Encoding.UTF8.GetBytes(value), null, DataProtectionScope.CurrentUser);
                el.Add(new XAttribute(dpapiAttributeName, Convert.ToBase64String(protectedBytes)));
            }
            else
            {
                el.Add(new XAttribute(attributeName, value));
            }
        }

        /// <summary>
        /// The value of the protected attribute when there is one and it can be read here (on Windows, by the user
        /// who wrote it), else the value of the plain attribute; null when neither holds a value.
        /// </summary>
        public static string GetStringOrDpapiValue(XElement el, string attributeName, string dpapiAttributeName)
        {
            string protectedValue = el.Attribute(dpapiAttributeName)?.Value;
            if (!string.IsNullOrEmpty(protectedValue) && OperatingSystem.IsWindows())
            {
                try
                {
                    byte[] plain = ProtectedData.Unprotect(Convert.FromBase64String(protectedValue), null, DataProtectionScope.CurrentUser);
                    return Encoding.UTF8.GetString(plain);
                }
                catch (CryptographicException)
                {
                    // Written by another user or on another machine: the secret has to be entered again.
                }
                catch (FormatException)
                {
                }
            }

            string value = el.Attribute(attributeName)?.Value;
            return string.IsNullOrEmpty(value) ? null : value;
        }
    }
}
