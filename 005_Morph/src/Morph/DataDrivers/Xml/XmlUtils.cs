using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Linq;

namespace Morph.DataDrivers.Xml
{
    /// <summary>
    /// Re-usable XML instruments.
    /// </summary>
    public static partial class XmlUtils
    {
        /// <summary>
        /// Takes XML element name and returns it with prefix if it's specified.
        /// Prefix is specified if namespace required.
        /// If there's no namespace or if prefix is not required the element name returned unchanged.
        /// </summary>
        /// <param name="element">Element, which name to take.</param>
        /// <returns></returns>
        public static String GetElementNameWithPrefix(XElement element)
        {
            var name = element.Name.LocalName;
            // The prefix comes from namespace declarations in scope on the element. An element in
            // a default namespace, or with no namespace, has no prefix and keeps its bare local
            // name.
            var prefix = element.GetPrefixOfNamespace(element.Name.Namespace);
            if (!string.IsNullOrEmpty(prefix))
                name = $"{prefix}:{name}";

            return name;
        }
        
        /// <summary>
        /// Takes XML attribute name and returns it with prefix if it's specified.
        /// Prefix is specified if namespace required.
        /// If there's no namespace or if prefix is not required the element name returned unchanged.
        /// </summary>
        /// <param name="attribute"></param>
        /// <returns></returns>
        public static String GetAttributeNameWithPrefix(XAttribute attribute)
        {
            var name = attribute.Name.LocalName;
            // The prefix is looked up on the owning element, because an attribute carries no
            // declarations of its own.
            var prefix = attribute.Parent.GetPrefixOfNamespace(attribute.Name.Namespace);
            if (!string.IsNullOrEmpty(prefix))
                name = $"{prefix}:{name}";

            return name;
        }

        /// <summary>
        /// Builds path using XML element name and parent path.
        /// Path is required only for columns and children rows generation, but not for whole XML root.
        /// For XML root (parentPath == null) the path is equal to element name.
        /// </summary>
        /// <param name="element">Current element, which path required.</param>
        /// <param name="parentPath">Parent element path.</param>
        /// <returns></returns>
        public static string GetElementPath(XElement element, string parentPath)
        {
            return GetElementPath(GetElementNameWithPrefix(element), parentPath);
        }

        /// <summary>
        /// Builds path using XML element name and parent path.
        /// Path is required only for columns and children rows generation, but not for whole XML root.
        /// For XML root (parentPath == null) the path is equal to element name.
        /// </summary>
        /// <param name="elementName">Current element name, which path required.</param>
        /// <param name="parentPath">Parent element path.</param>
        /// <returns></returns>
        public static string GetElementPath(string elementName, string parentPath)
        {
            // Null parentPath marks the root, which gets a leading slash: "root" becomes "/root".
            if (parentPath == null)
                return "/" + elementName;

            // Empty parentPath marks a direct child of the root, whose path is just its name:
            // "item" stays "item". Deeper levels join with a slash: "item" under "list" becomes
            // "list/item".
            if (parentPath == string.Empty)
                return elementName;

            return parentPath + "/" + elementName;
        }

        /// <summary>
        /// If parentPath is null then the element is a root.
        /// If parentPath is empty then it's the case of direct child of root - path to direct child should be element name.
        /// </summary>
        /// <param name="elementName">Current element name, which path for children is required.</param>
        /// <param name="parentPath">Parent element path.</param>
        /// <returns></returns>
        public static string GetElementPathForChildren(string elementName, string parentPath)
        {
            // Unlike GetElementPath, the root hands its children an empty parent path rather than
            // "/root". That empty value is what makes their paths start without the root name.
            if (parentPath == null)
                return string.Empty;

            if (parentPath == string.Empty)
                return elementName;

            return parentPath + "/" + elementName;
        }

        /// <summary>
        /// Builds path using XML attribute name and parent path.
        /// </summary>
        /// <param name="attribute">Current attribute, which path required.</param>
        /// <param name="parentPath">Parent element path.</param>
        /// <returns></returns>
        public static string GetAttributePath(XAttribute attribute, string parentPath)
        {
            return GetAttributePath(GetAttributeNameWithPrefix(attribute), parentPath);
        }

        /// <summary>
        /// Builds path using XML attribute name and parent path.
        /// Usable for columns creation.
        /// </summary>
        /// <param name="attributeName">Attribute name.</param>
        /// <param name="parentPath">Path to parent element</param>
        /// <returns></returns>
        public static string GetAttributePath(string attributeName, string parentPath)
        {
            // The "@" is added only when it is missing, so "id" and "@id" both give "@id".
            if (!attributeName.StartsWith("@"))
                attributeName = "@" + attributeName;

            // A parent path that starts with "/" is the root's own path, and an empty one is the
            // children's base. In both cases the attribute path is the bare "@name". Otherwise
            // "list" and "id" give "list/@id".
            if (parentPath.StartsWith("/") || parentPath == string.Empty)
                return attributeName;

            return parentPath + "/" + attributeName;
        }

        /// <summary>
        /// Builds path to given XML element.
        /// </summary>
        /// <param name="element">XML element to build path for.</param>
        /// <returns>Path to element.</returns>
        public static string GetPathToElement(XElement element)
        {
            // This walks up through every parent to the document root, with no leading slash. For
            // example, c inside b inside a gives "a/b/c".
            var name = GetElementNameWithPrefix(element);
            if (element.Parent == null)
                return name;

            return GetPathToElement(element.Parent) + "/" + name;
        }

        /// <summary>
        /// Builds an indented text overview of a schema node, its attributes and its child elements.
        /// </summary>
        /// <param name="node">Schema node to describe.</param>
        /// <param name="level">Nesting level used for indentation.</param>
        /// <returns>Indented text of the node and its descendants.</returns>
        internal static string BuildTreeText(SchemaNode node, int level)
        {
            // Each level indents by four spaces, so level 2 gives eight.
            var indent = new string(' ', level * 4);
            var childLevel = level + 1;
            var builder = new StringBuilder();
            builder.Append(indent);
            builder.AppendLine(node.GetName());
            foreach (var attributeName in node.GetAttributes().Keys)
            {
                builder.Append(indent);
                // Attribute lines use the node's own indent plus this looked-up text, which keeps
                // them apart from child element lines.
                builder.Append(StringResolver.Lookup(-1523497102));
                builder.AppendLine(attributeName);
            }

            foreach (KeyValuePair<string, SchemaNode> child in node.GetElements())
            {
                // The child's text already starts with its own deeper indent, and the parent's
                // indent is added only before that first line.
                builder.Append(indent);
                builder.Append(BuildTreeText(child.Value, childLevel));
            }

            return builder.ToString();
        }
    }
}
