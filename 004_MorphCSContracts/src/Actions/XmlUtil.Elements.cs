using System.Xml.Linq;

namespace Morph.CSContracts.Util
{
    public static partial class XmlUtil
    {
        /// <summary>
        /// The first child element of that name, or null when there is none.
        /// </summary>
        public static XElement GetXElement(XElement el, string elementName)
        {
            return el.Element(elementName);
        }
    }
}
