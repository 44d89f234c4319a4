namespace Morph.DataDrivers.Xml
{
    public static partial class XmlUtils
    {
        /// <summary>
        /// The mark that starts an attribute name in a path ("@id"), as GetAttributePath writes it.
        /// </summary>
        public const string ATTR_PREFIX = "@";

        /// <summary>
        /// Stands between an element's path and the name of one of its attributes in a schema key.
        /// </summary>
        public const string valuesNameSpaceDelimiter = ATTR_PREFIX;

        /// <summary>
        /// The message of the error thrown when a row path does not select elements.
        /// </summary>
        public const string INVALID_XPATH_EXCEPTION = "The path is not a valid XPath to elements";
    }
}
