using System.Xml.Linq;

namespace Morph.CSContracts.Util
{
    public static partial class XmlUtil
    {
        /// <summary>
        /// The protected attribute pair (GetProtectedXAttributeValue and AddProtectedStringAttribute) under the
        /// names the dataset import action calls: read (element, attribute, key) and write (element, attribute,
        /// value, key).
        /// </summary>
        public static string GetXAttributeStringSafeValue(XElement el, string attributeName, string key)
            => GetProtectedXAttributeValue(el, attributeName, key);

        public static void SetXAttributeStringSafeValue(XElement el, string attributeName, string value, string key)
            => AddProtectedStringAttribute(el, attributeName, value, key);
    }
}
