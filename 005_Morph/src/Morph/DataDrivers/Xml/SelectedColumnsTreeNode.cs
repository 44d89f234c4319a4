/*
 * One node of the selected-columns tree, for an element or an attribute. It holds the name, XName,
 * path and path type, whether the node is imported and whether it is the row-level root, plus
 * child and attribute nodes keyed by name. PrintTree renders the subtree as indented text.
 */
using System.Collections.Generic;
using System.Text;
using System.Xml.Linq;

namespace Morph.DataDrivers.Xml
{
    public class SelectedColumnsTreeNode
    {
        private string _name;
        private XName _xname;
        private string _path;
        private PathType _type;
        private bool _import;
        private bool _isRowLevel;
        private Dictionary<string, SelectedColumnsTreeNode> _attributes;
        private Dictionary<string, SelectedColumnsTreeNode> _children;

        /// <summary>
        /// Attributes and Children stay null until set; PrintTree enumerates both, so they must be
        /// assigned first.
        /// </summary>
        public SelectedColumnsTreeNode()
        { }

        public string Name
        {
            get { return _name; } set { _name = value; }
        }

        public XName XName
        {
            get { return _xname; } set { _xname = value; }
        }

        public string Path
        {
            get { return _path; } set { _path = value; }
        }

        public PathType Type
        {
            get { return _type; } set { _type = value; }
        }

        public bool Import
        {
            get { return _import; } set { _import = value;}
        }

        public bool IsRowLevel
        {
            get { return _isRowLevel; } set { _isRowLevel = value; }
        }

        public Dictionary<string, SelectedColumnsTreeNode> Attributes
        {
            get { return _attributes; } set { _attributes = value; }
        }

        public Dictionary<string, SelectedColumnsTreeNode> Children
        {
            get { return _children; } set { _children = value; }
        }

        /// <summary>
        /// True for repeating nodes anywhere, but for single nodes only at row level.
        /// </summary>
        public bool IsRepeatingOrSingleAtRowLevel()
        {
            return Type == PathType.Repeating || (Type == PathType.Single && IsRowLevel);
        }

        /// <summary>
        /// Indentation is the level times four spaces, and the parent also prefixes its own indent
        /// to a child's first line. A level-1 child starts with 4 spaces, and its level-2 child
        /// with 4 + 8 = 12. Attribute lines add "  ." after the node's indent.
        /// </summary>
        public string PrintTree(int level = 0)
        {
            string separator = new string(' ', level * 4);
            int nextLevel = level + 1;
            var sb = new StringBuilder();

            sb.Append(separator);
            sb.AppendLine(Name);

            foreach (var childName in this.Attributes.Keys)
            {
                sb.Append(separator);
                sb.Append("  ."); // Indent
                sb.AppendLine(childName);
            }

            foreach (var child in this.Children)
            {
                sb.Append(separator);
                sb.Append(child.Value.PrintTree(nextLevel));
            }

            return sb.ToString();
        }
    }
}
