/*
 * Adds red-black balancing on top of SearchTree. It supplies Nil as the sentinel, lets the base
 * class insert or unlink a node, and then recolors and rotates to restore the red-black rules.
 * InsertNode colors the new node red and runs InsertFixup; DeleteNode runs DeleteFixup only when
 * the node it unlinked was black. Both fixups use the base RotateLeft and RotateRight, which can
 * replace Root.
 */
#pragma warning disable CS0162, CS0219, CS0414, CS1998
internal sealed class RedBlackTree<TKey> : SearchTree<TKey, RedBlackNode<TKey>> where TKey : System.IComparable<TKey>
{
    public RedBlackTree()
    {
    }
    /// <summary>
    /// Loops while node and its parent are both red. The two branches mirror each other, depending
    /// on which side of the grandparent the parent hangs. A red parent is never the root, so the
    /// grandparent is a real node.
    /// </summary>
    private void InsertFixup(RedBlackNode<TKey> node)
    {
        while (node.Parent.color == NodeColor.Red)
        {
            if (node.Parent.IsFirstChild())
            {
                RedBlackNode<TKey> uncle = node.Parent.Parent.LastChild;
                // With a red uncle, recoloring moves black down from the grandparent without
                // rotating, and the check repeats two levels up.
                if (uncle.color == NodeColor.Red)
                {
                    uncle.color = NodeColor.Black;
                    node.Parent.color = NodeColor.Black;
                    node.Parent.Parent.color = NodeColor.Red;
                    node = node.Parent.Parent;
                }
                else
                {
                    // An inner-side node is first rotated to the outer side. The single rotation
                    // at the grandparent then makes the parent black, which ends the loop.
                    if (node.IsLastChild())
                    {
                        node = node.Parent;
                        RotateLeft(node);
                    }
                    node.Parent.color = NodeColor.Black;
                    node.Parent.Parent.color = NodeColor.Red;
                    RotateRight(node.Parent.Parent);
                }
            }
            else
            {
                RedBlackNode<TKey> uncle = node.Parent.Parent.FirstChild;
                if (uncle.color == NodeColor.Red)
                {
                    uncle.color = NodeColor.Black;
                    node.Parent.color = NodeColor.Black;
                    node.Parent.Parent.color = NodeColor.Red;
                    node = node.Parent.Parent;
                }
                else
                {
                    if (node.IsFirstChild())
                    {
                        node = node.Parent;
                        RotateRight(node);
                    }
                    node.Parent.color = NodeColor.Black;
                    node.Parent.Parent.color = NodeColor.Red;
                    RotateLeft(node.Parent.Parent);
                }
            }
        }
        // Recoloring can leave the root red. Blackening it keeps the root rule and changes no
        // path's black count relative to the others.
        Root.color = NodeColor.Black;
        return;
    }
    /// <summary>
    /// node carries one extra black. If the sibling is red, a rotation at the parent turns it
    /// black. If the sibling has two black children, it turns red and the extra black moves up to
    /// the parent. Otherwise one or two rotations settle it, and node is set to Root to leave the
    /// loop.
    /// </summary>
    private void DeleteFixup(RedBlackNode<TKey> node)
    {
        while (node != Root && node.color == NodeColor.Black)
        {
            if (node.IsFirstChild())
            {
                RedBlackNode<TKey> sibling = node.Parent.LastChild;
                if (sibling.color == NodeColor.Red)
                {
                    sibling.color = NodeColor.Black;
                    node.Parent.color = NodeColor.Red;
                    RotateLeft(node.Parent);
                    sibling = node.Parent.LastChild;
                }
                if (sibling.FirstChild.color == NodeColor.Black && sibling.LastChild.color == NodeColor.Black)
                {
                    sibling.color = NodeColor.Red;
                    node = node.Parent;
                }
                else
                {
                    // When only the sibling's near child is red, rotating the sibling first puts a
                    // red child on its far side, which is the case the final rotation expects.
                    if (sibling.LastChild.color == NodeColor.Black)
                    {
                        sibling.FirstChild.color = NodeColor.Black;
                        sibling.color = NodeColor.Red;
                        RotateRight(sibling);
                        sibling = node.Parent.LastChild;
                    }
                    sibling.color = node.Parent.color;
                    node.Parent.color = NodeColor.Black;
                    sibling.LastChild.color = NodeColor.Black;
                    RotateLeft(node.Parent);
                    node = Root;
                }
            }
            else
            {
                RedBlackNode<TKey> sibling = node.Parent.FirstChild;
                if (sibling.color == NodeColor.Red)
                {
                    sibling.color = NodeColor.Black;
                    node.Parent.color = NodeColor.Red;
                    RotateRight(node.Parent);
                    sibling = node.Parent.FirstChild;
                }
                if (sibling.FirstChild.color == NodeColor.Black && sibling.LastChild.color == NodeColor.Black)
                {
                    sibling.color = NodeColor.Red;
                    node = node.Parent;
                }
                else
                {
                    if (sibling.FirstChild.color == NodeColor.Black)
                    {
                        sibling.LastChild.color = NodeColor.Black;
                        sibling.color = NodeColor.Red;
                        RotateLeft(sibling);
                        sibling = node.Parent.FirstChild;
                    }
                    sibling.color = node.Parent.color;
                    node.Parent.color = NodeColor.Black;
                    sibling.FirstChild.color = NodeColor.Black;
                    RotateRight(node.Parent);
                    node = Root;
                }
            }
        }
        // Absorbs the extra black when the loop stops at a red node or at the root.
        node.color = NodeColor.Black;
        return;
    }
    [System.Runtime.CompilerServices.SpecialName]
    public override RedBlackNode<TKey> GetSentinel()
    {
        return RedBlackNode<TKey>.Nil;
    }
    public override void InsertNode(RedBlackNode<TKey> node)
    {
        base.InsertNode(node);
        node.color = NodeColor.Red;
        InsertFixup(node);
        return;
    }
    /// <summary>
    /// The base method returns the node it actually unlinked, which may be the successor of the
    /// argument. The fixup starts from a child of that node's old parent, or from Root when it had
    /// no parent.
    /// </summary>
    public override RedBlackNode<TKey> DeleteNode(RedBlackNode<TKey> node)
    {
        RedBlackNode<TKey> result = base.DeleteNode(node);
        RedBlackNode<TKey> fixupNode = Root;
        RedBlackNode<TKey> parent = result.Parent;
        if (parent != GetSentinel())
        {
            fixupNode = result.IsFirstChild() ? parent.FirstChild : parent.LastChild;
        }
        // Removing a red node leaves every black count unchanged, so only a black removal needs
        // rebalancing.
        if (result.color == NodeColor.Black)
        {
            DeleteFixup(fixupNode);
        }
        return result;
    }
}
