using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using Morph.CSContracts.Util;
using Morph.CSContracts.Exceptions;

namespace Morph.DataDrivers.Xml
{
    /// <summary>
    /// A representation of an XML Document.
    /// It can build and maintain a tree of subelements.
    /// </summary>
    public class XmlDocument
    {
        private XDocument doc;
        private XmlDocumentNamespaces namespaces;

        public XmlDocument(XDocument document, XmlNameTable nameTable = null)
        {
            // Readers pass their own name table, so the namespace manager shares the atomized
            // names that the document was loaded with.
            if (nameTable == null)
                nameTable = new NameTable();
            this.Document = document;
            this.Namespaces = new XmlDocumentNamespaces(this.Document, nameTable);
        }

        /// <summary>
        /// An underlying XML document object
        /// </summary>
        public XDocument Document
        {
            get { return doc; }
            private set { doc = value; }
        }

        /// <summary>
        /// Document root namespaces
        /// </summary>
        public XmlDocumentNamespaces Namespaces
        {
            get { return namespaces; }
            private set { namespaces = value; }
        }

        /// <summary>
        /// Create XmlReaderSettings object with specific internal DTD parsing settings
        /// </summary>
        /// <returns></returns>
        private static XmlReaderSettings GetSettings(DtdProcessing v)
        {
            var settings = new XmlReaderSettings
            {
                DtdProcessing = v,
                IgnoreWhitespace = true
            };
            // With DTD parsing on, only the well-known DTDs that are preloaded in memory can be
            // resolved. Any other external DTD cannot be loaded, because nothing fetches it.
            if (v == DtdProcessing.Parse)
                settings.XmlResolver = new System.Xml.Resolvers.XmlPreloadedResolver(
                    System.Xml.Resolvers.XmlKnownDtds.All);
            return settings;
        }

        /// <summary>
        /// Create an XML document from file
        /// </summary>
        /// <param name="fileName">An XML file name</param>
        /// <param name="dtdProcessing">DTD processing mode</param>
        public static XmlDocument ReadFile(string fileName, DtdProcessing dtdProcessing)
        {
            FileSystemUtil.CheckFile(fileName, true);
            using (var s = FileSystemUtil.OpenFileForImport(fileName))
            {
                using (var xr = XmlReader.Create(s, GetSettings(dtdProcessing)))
                {
                    return new XmlDocument(XDocument.Load(xr), xr.NameTable);
                }
            }
        }

        /// <summary>
        /// Create an XML document from text
        /// </summary>
        /// <param name="text">XML text</param>
        /// <param name="dtdProcessing">DTD processing mode</param>
        public static XmlDocument ReadText(string text, DtdProcessing dtdProcessing)
        {
            if (text == null) throw new ArgumentNullException(nameof(text));
            using (System.IO.TextReader txtReader = new System.IO.StringReader(text))
            {
                using (var xr = XmlReader.Create(txtReader, GetSettings(dtdProcessing)))
                {
                    return new XmlDocument(XDocument.Load(xr), xr.NameTable);
                }
            }
        }

        /// <summary>
        /// Parse an XML document from text
        /// </summary>
        /// <param name="xml"></param>
        public static XmlDocument Parse(string xml)
        {
            // This overload uses a fresh name table and default XDocument parsing, so it ignores
            // the DTD and whitespace settings of ReadFile and ReadText.
            return new XmlDocument(XDocument.Parse(xml));
        }

        /// <summary>
        /// Returns a list of element paths
        /// Array paths are returned with an index like /Products/Product[2]
        /// </summary>
        public List<string> GetPaths()
        {
            var paths = new Dictionary<string, int>();
            // The root is always listed, with a count of 1. Root is null on a document without a
            // root element.
            paths.Add(XmlUtils.GetElementNameWithPrefix(Document.Root), 1);
            RecursivelyProcessElements(Document.Root, paths);
            return paths.Keys.ToList();
        }

        private void RecursivelyProcessElements(XElement element, Dictionary<string, int> paths)
        {
            string currentPath;
            // Only the first child of each name is checked at a level, so the same XPath count is
            // not repeated for every sibling. Recursion still visits every child.
            var addedNames = new HashSet<string>();
            foreach (var childElement in element.Elements())
            {
                var childElementName = XmlUtils.GetElementNameWithPrefix(childElement);
                if (!addedNames.Contains(childElementName))
                {
                    addedNames.Add(childElementName);
                    currentPath = XmlUtils.GetPathToElement(childElement);
                    int cnt;
                    string formattedPath = this.ProcessXPath(currentPath);
                    if (!paths.ContainsKey(currentPath))
                    {
                        cnt = Document.XPathSelectElements(formattedPath, this.Namespaces.Manager).Count();
                        // Only paths that match more than one element are listed, because only
                        // those can act as rows. For example, a path with three Product elements
                        // is listed with a count of 3, and a path with a single match is left out.
                        if (cnt > 1) paths.Add(currentPath, cnt);
                    }
                }
                RecursivelyProcessElements(childElement, paths);
            }
        }

        /// <summary>
        /// Gets the columns available in the rows at a path
        /// </summary>
        /// <returns>
        /// A list of column names
        /// </returns>
        public List<string> GetColumnsListForPath(string path)
        {
            var rows = GetRowsForPath(path);
            return XmlSchemaBuilder.Build(rows, true, new string[0]).GetKeys();
        }

        /// <summary>
        /// Gets rows for a specific path
        /// </summary>
        public List<XElement> GetRowsForPath(string path)
        {
            // A null, empty or "/" path means the root element is the only row.
            if (String.IsNullOrEmpty(path) || path.Trim() == "/")
            {
                return new List<XElement>() { this.Document.Root };
            }
            else
            {
                string xpath = ProcessXPath(path);
                // XPathEvaluate returns a node set as an enumerable. A scalar result, or any node
                // that is not an element, such as an attribute or text, is rejected as an invalid
                // XPath.
                if (this.Document.XPathEvaluate(xpath, this.Namespaces.Manager) is IEnumerable<object> xo)
                    return xo.Select(a => a is XElement ? (XElement)a : throw new Exception(XmlUtils.INVALID_XPATH_EXCEPTION)).ToList();
                else
                    throw new Exception(XmlUtils.INVALID_XPATH_EXCEPTION);
            }
        }

        /// <summary>
        /// Process xpath to replace element names without prefixes with artifical predixes
        /// </summary>
        /// <param name="xpath">xpath to process</param>
        /// <returns>xpath with element names replaced by artificial prefixes</returns>
        public string ProcessXPath(string xpath)
        {
            return Namespaces.AddArtificialPrefixToXPath(xpath);
        }

        /// <summary>
        /// Get XName for element (prefix:element) with namespace defined. Recognizes artifical prefixes
        /// </summary>
        /// <param name="elementName">Element name to convert</param>
        /// <returns>XName for current document</returns>
        public XName GetElementXName(string elementName)
        {
            var elementNameParts = elementName.Split(':');
            // A name without a prefix takes the default root namespace when the root has one. A
            // name with more than one colon keeps only its first part.
            var prefix = elementNameParts.Length == 2 ? elementNameParts[0] : String.Empty;
            var elementShortName = elementNameParts.Length == 2 ? elementNameParts[1] : elementNameParts[0];
            var ns = String.Empty;
            if (prefix == String.Empty)
            {
                if (this.Namespaces.HasDefaultRootNamespace)
                    ns = this.Namespaces.DefaultRootNamespace;
            }
            else
            {
                ns = this.Namespaces.Manager.LookupNamespace(prefix);
            }
            return XName.Get(elementShortName, ns);
        }

        /// <summary>
        /// Get XName for attribute (@attribute, attribute, prefix:attribute) with namespace defined. Recognizes artifical prefixes
        /// </summary>
        /// <param name="attributeName">Attribute name to convert</param>
        /// <returns>XName for current document</returns>
        public XName GetAttributeXName(string attributeName)
        {
            if (attributeName.StartsWith(XmlUtils.ATTR_PREFIX)) attributeName = attributeName.Substring(1);
            var attributeNameParts = attributeName.Split(':');
            var prefix = attributeNameParts.Length == 2 ? attributeNameParts[0] : String.Empty;
            var attributeShortName = attributeNameParts.Length == 2 ? attributeNameParts[1] : attributeNameParts[0];
            // An attribute without a prefix is looked up with an empty prefix rather than taking
            // the default namespace, because in XML unprefixed attributes are not in the default
            // namespace.
            var ns = this.Namespaces.Manager.LookupNamespace(prefix);
            return XName.Get(attributeShortName, ns);
        }
    }
}
