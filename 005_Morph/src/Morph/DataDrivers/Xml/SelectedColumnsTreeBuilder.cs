/*
 * Builds a SelectedColumnsTree from the column paths found in a document, using either all of them
 * or a caller's list checked against them. The row-level path, the one key ending in a slash,
 * becomes the root. MakeTreeNode then splits the remaining paths by their first segment. Groups
 * under the attribute token become attribute nodes, and other groups become child nodes built
 * recursively with that segment stripped. Each node's type comes from the found-columns registry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts.Util;

namespace Morph.DataDrivers.Xml
{
    public class SelectedColumnsTreeBuilder
    {
        private XmlDocument _document;
        private ColumnPathsRegistry _foundColumns;

        public SelectedColumnsTreeBuilder(XmlDocument document, ColumnPathsRegistry foundColumns)
        {
            _document = document;
            _foundColumns = foundColumns;
        }

        public SelectedColumnsTree Build(bool loadAllColumns, List<string> selectedColumns)
        {
            if (!loadAllColumns)
                ValidateSpecifiedColumns(selectedColumns);

            // With loadAllColumns the registry's own dictionary is passed on; MakeTreeRootNode
            // copies it before re-keying, so the registry stays unchanged.
            var columns = loadAllColumns ? _foundColumns.GetPathsDictionary() : selectedColumns.ToDictionary(c => c, ResolveAndCheckPathType);

            return new SelectedColumnsTree(MakeTreeRootNode(columns));
        }

        private void ValidateSpecifiedColumns(List<string> paths)
        {
            // Except also drops repeated paths, so each missing path is reported once.
            var notFoundColumns = paths.Except(_foundColumns.Keys);

            if (notFoundColumns.Any())
            {
                var wrongPaths = String.Join(", ", notFoundColumns.Select(StringUtil.InDoubleQuotes));

                if (notFoundColumns.Count() == 1)
                    throw new Exception($"Column with path {wrongPaths} not found in document");
                else
                    throw new Exception($"Columns with paths {wrongPaths} not found in document");
            }
        }

        private SelectedColumnsTreeNode MakeTreeRootNode(Dictionary<string, PathType> columns)
        {
            // Single requires exactly one key ending in a slash; none or several throw
            // InvalidOperationException.
            var definedRowLevelPath = _foundColumns.Keys.Single(k => k.EndsWith("/"));
            // Every slash is removed, so "row/" gives the root name "row".
            var rowLevelPath = definedRowLevelPath.Replace("/", "");

            // For top level path exception in path criteria, it's path is equal to ""
            if (columns.ContainsKey(definedRowLevelPath))
            {
                columns = new Dictionary<string, PathType>(columns);
                // Re-keying the row-level entry to "" lets MakeTreeNode find it in the "" group
                // and mark the root as imported.
                columns.Add(String.Empty, columns[definedRowLevelPath]);
                columns.Remove(definedRowLevelPath);
            }

            // Technically top level node name is '' - empty string
            return MakeTreeNode(rowLevelPath, null, columns);
        }

        private SelectedColumnsTreeNode MakeTreeNode(string name, string parentPath, Dictionary<string, PathType> columns)
        {
            var currentPath = XmlUtils.GetElementPath(name, parentPath);
            var myChildPath = XmlUtils.GetElementPathForChildren(name, parentPath);

            // Groups by first segment: "item/name" falls under "item", while the key "" falls
            // under "", meaning this node itself is selected.
            var groups = columns.ToLookup(p => p.Key.Split('/')[0]);

            var currentNode = new SelectedColumnsTreeNode()
            {
                Name = name,
                XName = _document.GetElementXName(name),
                Path = currentPath,
                Type = _foundColumns[currentPath],
                IsRowLevel = parentPath == null,
                Import = groups.Contains(""),
                Attributes = new Dictionary<string, SelectedColumnsTreeNode>(),
                Children = new Dictionary<string, SelectedColumnsTreeNode>()
            };

            // Attributes
            if (groups.Contains(XmlTreeRegistry.PathHelper.GetAttributePathToken()))
            {
                // Attribute entries are keyed by their last segment, so two attributes with the
                // same last segment make ToDictionary throw.
                currentNode.Attributes = groups[XmlTreeRegistry.PathHelper.GetAttributePathToken()].ToDictionary(p => p.Key.Split('/').Last(), a => MakeTreeAttributeNode(a.Key.Split('/').Last(), myChildPath));
            }
			
            foreach (var child in groups.Where(g => g.Key != XmlTreeRegistry.PathHelper.GetAttributePathToken() && g.Key != "" && g.Key != XmlTreeRegistry.PathHelper.GetTextPathToken()))
            {
                var pathOffset = child.Key.Length + 1; // name of node + 1 for slash
                // Each key in a child group must be longer than the group name, or Substring
                // throws. For example, "item/name" becomes "name" and "item/" becomes "", which
                // marks the child as imported.
                var newNodeColumns = child.ToDictionary(p => p.Key.Substring(pathOffset), p => p.Value);

                var childNode = MakeTreeNode(child.Key, myChildPath, newNodeColumns);
                currentNode.Children.Add(child.Key, childNode);
            }

            return currentNode;
        }

        private SelectedColumnsTreeNode MakeTreeAttributeNode(string name, string parentPath)
        {
            var currentPath = XmlUtils.GetAttributePath(name, parentPath);

            return new SelectedColumnsTreeNode()
            {
                Name = name,
                XName = _document.GetAttributeXName(name),
                Path = currentPath,
                Type = PathType.Attribute,
                Import = true,
                IsRowLevel = false,
                Attributes = new Dictionary<string, SelectedColumnsTreeNode>(),
                Children = new Dictionary<string, SelectedColumnsTreeNode>()
            };
        }

        /// <summary>
        /// Build calls this only after validation, so the lookup finds every key.
        /// </summary>
        private PathType ResolveAndCheckPathType(string path)
        {
            return _foundColumns[path];
        }
    }
}
