/*
 * Wraps the root node of a selected-columns tree, rejecting a null root, and answers whether
 * anything at all was selected.
 */
using System;
using System.Linq;

namespace Morph.DataDrivers.Xml
{
    public class SelectedColumnsTree
    {
        private SelectedColumnsTreeNode _root;

        public SelectedColumnsTree(SelectedColumnsTreeNode root)
        {
            if(root == null)
                throw new ArgumentNullException(nameof(root));

            SetRoot(root);
        }

        public SelectedColumnsTreeNode Root
        {
            get { return _root; }
        }

        private void SetRoot(SelectedColumnsTreeNode value)
        {
            _root = value;
        }

        /// <summary>
        /// Empty means the root has no child elements and no attributes, and is not itself
        /// imported.
        /// </summary>
        public bool IsEmpty()
        {
            return !Root.Children.Any() && !Root.Attributes.Any() && !Root.Import;
        }

        public string PrintTree()
        {
            return Root.PrintTree();
        }
    }
}
