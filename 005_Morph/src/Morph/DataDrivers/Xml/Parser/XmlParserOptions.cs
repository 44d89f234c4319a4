/*
 * A mutable struct of XML parser settings; default(XmlParserOptions) leaves CultureInfo null,
 * DecimalSeparator '\0' and both flags false.
 */
using System.Globalization;

namespace Morph.DataDrivers.Xml.Parser
{
    public struct XmlParserOptions
    {
        public bool AddErrorForMissingNodes;

        public CultureInfo CultureInfo;

        public char DecimalSeparator;

        public bool ParseAllAsText;
    }
}
