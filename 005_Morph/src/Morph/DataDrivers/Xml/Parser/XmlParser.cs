/*
 * Turns XML elements into rows of proto columns by walking them alongside a schema tree. The
 * public ParseElements hands each element to the recursive private ParseElements. That method
 * copies the values inherited from ancestors and adds the element's own text and attributes
 * through ParseElementContent. It then emits rows into the shared ProtoColumnsRegister when child
 * values are gathered, when an absent array is reported, or when a skip node has content of its
 * own. When AddErrorForMissingNodes is set, absent nodes are stored as null values, which the
 * register records as "Missing XML element" errors. The cancellation token is checked per element
 * and per schema node visited, so a cancelled parse ends with OperationCanceledException.
 */
using Morph.DataServices.Aux.Containers;
using Morph.DataDrivers.Common.ProtoDataset;
using Morph.CSContracts.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using Morph.FSContracts;
using System.Xml;
using System.Xml.Linq;
using System.Threading;

namespace Morph.DataDrivers.Xml.Parser
{
    /// <summary>
    /// An value parser
    /// </summary>
    public class XmlParser
    {
        private readonly SchemaNode _root;
        private readonly ProtoColumnsRegister _register;
        private readonly XmlParserOptions _parserOptions;
        private readonly CancellationToken _cancellationToken;


        internal XmlParser(SchemaNode root, SchemaMap values, string path, XmlParserOptions parserOptions, CancellationToken cancellationToken)
        {
            if (root == null) throw new ArgumentNullException(nameof(root));
            if (values == null) throw new ArgumentNullException(nameof(values));
            if (path == null) throw new ArgumentNullException(nameof(path));
            _root = root;
            // Column names come from the schema map's namespaced keys. The register also keeps the
            // row count that ParseElements uses to measure its own output.
            _register = new ProtoColumnsRegister(values.GetNamespacedKeys(), path, parserOptions);
            _parserOptions = parserOptions;
            _cancellationToken = cancellationToken;
        }



        /// <summary>
        /// Parses a collection of XML nodes
        /// Returns a count of lines added
        /// </summary>
        /// <param name="elements">Element to parse</param>
        /// <exception cref="Exception">On any error</exception>
        public int ParseElements(IEnumerable<XElement> elements)
        {
            if (elements == null) throw new ArgumentNullException(nameof(elements));
            // The count is taken before parsing so the result covers only this call's rows, since
            // the register accumulates across calls: 5 rows before and 8 after returns 3.
            var rc = _register.RowsCount;
            ParseElements(elements, _root, new Dictionary<string, string>());
            return _register.RowsCount - rc;
        }

        /// <summary>
        /// Returns true when this element set or any descendant added at least one row. A parent
        /// uses this to avoid adding a second row for a skip node.
        /// </summary>
        private bool ParseElements(IEnumerable<XElement> elements, SchemaNode elementTreeNode, Dictionary<string, string> values)
        {
            var anyAdded = false;
            foreach (var element in elements)
            {
                _cancellationToken.ThrowIfCancellationRequested();
                // A fresh copy per element keeps one sibling's values out of the next, while still
                // passing ancestor values down into every row built beneath it.
                var innerValues = new Dictionary<string, string>(values);
                var hasContent = ParseElementContent(innerValues, element, elementTreeNode);
                var isAdded = false;
                var gatheredChildValues = GatherChildValues(element, elementTreeNode);
                // A row is added as soon as any single child value, attribute or null marker is
                // gathered. The same innerValues are then handed to the child recursion, so
                // ancestor values repeat in each nested row.
                if (gatheredChildValues.Count > 0)
                {
                    _register.AddRow(innerValues, gatheredChildValues);
                    isAdded = true;
                }
                // Parse children
                if (elementTreeNode.GetElements().Count > 0)
                {
                    foreach (var childElementTreeNodeKv in elementTreeNode.GetElements())
                    {
                        var childElementTreeNode = childElementTreeNodeKv.Value;
                        var subelements = element.Elements(childElementTreeNode.GetXmlName());
                        if (subelements.Any())
                        {
                            if (ParseElements(subelements, childElementTreeNode, innerValues)) isAdded = true;
                        } else if (_parserOptions.AddErrorForMissingNodes && childElementTreeNode.GetKind() == NodeKind.ElementArray)
                        {
                            // An array node with no matching subelements: with error reporting on,
                            // every value in its subtree is set to null. The row then carries
                            // missing-element errors instead of being dropped.
                            var gatheredGrandChildValues = GatherChildValues(childElementTreeNode);
                            if (gatheredGrandChildValues.Count > 0)
                            {
                                _register.AddRow(innerValues, gatheredGrandChildValues);
                                isAdded = true;
                            }
                        }
                    }
                }

                // A skip node emits its own row only when nothing below produced one and it held a
                // fixed value or attribute, so those values are not lost.
                if (elementTreeNode.ShouldSkip() && !isAdded && hasContent)
                {
                    _register.AddRow(innerValues);
                    isAdded = true;
                }
                if (isAdded) anyAdded = true;
            }
            return anyAdded;
        }

        /// <summary>
        /// A leaf element's text is its full Value. For mixed content, only direct text and CDATA
        /// nodes count, so text inside child elements is excluded.
        /// </summary>
        private string GetTrimmedValue(XElement element)
        {
            if (!element.HasElements)
            {
                if (_parserOptions.ParseAllAsText)
                    return element.Value;
                else
                    return element.Value.Trim();
            }
            // Get all text and CDATA parts, whitespace-only ones are dropped
            var nodes = element.Nodes().Where(a => a.NodeType == XmlNodeType.Text || a.NodeType == XmlNodeType.CDATA);
            string value;
            // For example, <a> x <b/>y</a> yields the parts " x " and "y". These are joined to "
            // xy" and trimmed to "xy" unless ParseAllAsText is set.
            if (nodes.All(a => String.IsNullOrWhiteSpace(a.ToString())))
                value = String.Empty;
            else
                value = String.Join(String.Empty, nodes.Select(e => e.ToString()).Where(a => !String.IsNullOrWhiteSpace(a)));
            if (!_parserOptions.ParseAllAsText)
                value = value.Trim();
            // Mixed-content values are trimmed only when values are parsed rather than kept as
            // text, as with leaf elements and attributes.
            return value;
        }

        /// <summary>
        /// Writes the node's fixed value and attributes into values under their aliases and returns
        /// whether any entry was written. Dictionary.Add throws if an alias is already present, so
        /// aliases must differ from those inherited from ancestors.
        /// </summary>
        private bool ParseElementContent(Dictionary<string, string> values, XElement element, SchemaNode elementTreeNode)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var hasContent = false;
            if (elementTreeNode.GetIsFixed())
            {
                values.Add(elementTreeNode.GetAlias(), GetTrimmedValue(element));
                hasContent = true;
            }
            if (elementTreeNode.GetAttributes().Count > 0)
            {
                 string value;
                XAttribute attribute;
                foreach (var attributeElement in elementTreeNode.GetAttributes())
                {
                    attribute = element.Attribute(attributeElement.Value.GetXmlName());
                    if (attribute != null)
                    {
                        value = attribute.Value;
                        if (!_parserOptions.ParseAllAsText)
                            value = value.Trim();
                        values.Add(attributeElement.Value.GetAlias(), value);
                        hasContent = true;
                    }
                    else if (_parserOptions.AddErrorForMissingNodes)
                    {
                        // A null value marks a missing attribute; ProtoColumnsRegister.AddRow
                        // records it as an error rather than an empty cell.
                        values.Add(attributeElement.Value.GetAlias(), null);
                        hasContent = true;
                    }
                }
            }
            return hasContent;
        }

        private Dictionary<string, string> GatherChildValues(XElement parentElement, SchemaNode parentNode)
        {
            SchemaNode elementTreeNode;
            Dictionary<string, string> gatheredValues = new Dictionary<string, string>();
            if (parentNode.GetElements().Count > 0)
            {
                XElement element;
                foreach (var childNodeKv in parentNode.GetElements())
                {
                    elementTreeNode = childNodeKv.Value;
                    // Only single-occurrence children are gathered into the parent's row, and only
                    // their fixed value and attributes. Array children become rows of their own
                    // through the recursion in ParseElements.
                    if (elementTreeNode.GetKind() == NodeKind.ElementSingle)
                    {
                        element = parentElement.Element(elementTreeNode.GetXmlName());
                        if (element != null)
                            ParseElementContent(gatheredValues, element, elementTreeNode);
                        else if (_parserOptions.AddErrorForMissingNodes)
                            RecursivelyAssignNullForNestedElements(gatheredValues, elementTreeNode);
                    }
                }
            }
            return gatheredValues;
        }

        /// <summary>
        /// This overload takes no element and is used when an array node has no XML at all. It
        /// produces null for every column in that node's subtree.
        /// </summary>
        private Dictionary<string, string> GatherChildValues(SchemaNode parentNode)
        {
            Dictionary<string, string> gatheredValues = new Dictionary<string, string>();
            RecursivelyAssignNullForNestedElements(gatheredValues, parentNode);
            return gatheredValues;
        }

        /// <summary>
        /// Walks the schema subtree depth-first and returns true if any alias was set. Attributes
        /// use the indexer, so a repeated attribute alias overwrites the entry, whereas a repeated
        /// fixed alias makes Add throw.
        /// </summary>
        private bool RecursivelyAssignNullForNestedElements(Dictionary<string, string> values, SchemaNode elementTreeNode)
        {
            _cancellationToken.ThrowIfCancellationRequested();
            var hasContent = false;
            if (elementTreeNode.GetIsFixed())
            {
                values.Add(elementTreeNode.GetAlias(), null);
                hasContent = true;
            }

            if (elementTreeNode.GetAttributes().Count > 0)
            {
                foreach (var attributeElement in elementTreeNode.GetAttributes())
                {
                    values[attributeElement.Value.GetAlias()] = null;
                    hasContent = true;
                }
            }

            if (elementTreeNode.GetElements().Count > 0)
            {
                foreach (var childElementTreeNode in elementTreeNode.GetElements())
                {
                    if (RecursivelyAssignNullForNestedElements(values, childElementTreeNode.Value))
                        hasContent = true;
                }
            }
            return hasContent;
        }

        /// <summary>
        /// Gets a collection of proto columns with parsed values
        /// </summary>
        public ProtoColumn[] GetProtoColumns()
        {
            // Call after ParseElements; the columns hold every row added by all calls on this
            // parser.
            return _register.GetProtoColumns();
        }
    }
}
