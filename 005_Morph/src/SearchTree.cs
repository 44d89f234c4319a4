/*
 * A generic binary search tree keyed by node Payload, in which the node from GetSentinel marks
 * every missing child and parent. The base class uses null as the sentinel; subclasses can return
 * a shared node instead. Lookups walk down from Root by comparing keys, and NodesFrom yields nodes
 * in order. The rotations relink nodes and keep Root current. DeleteNode detaches a node that has
 * at most one child, copying the successor's key when needed, and returns the node it actually
 * detached.
 */
#pragma warning disable CS0162, CS0219, CS0414, CS1998
internal partial class SearchTree<TKey, TNode> where TKey : System.IComparable<TKey> where TNode : LinkedNode<TKey, TNode>, new()
{
    public SearchTree()
    {
        // An empty tree is one whose Root equals the sentinel; the checks throughout rely on this.
        Root = GetSentinel();
    }
    public int GetCount()
    {
        return count;
    }
    /// <summary>
    /// Yields payloads in ascending key order, through the in-order walk of NodesFrom.
    /// </summary>
    public System.Collections.Generic.IEnumerable<TKey> Keys()
    {
        foreach (TNode node in NodesFrom(Root))
        {
            yield return node.Payload;
        }
    }
    public bool Contains(TKey key)
    {
        return !(FindNode(Root, key) == GetSentinel());
    }
    public TNode Find(TKey key)
    {
        return FindNode(Root, key);
    }
    /// <summary>
    /// Creates one new node per call; placing and balancing it is left to InsertNode.
    /// </summary>
    public void Add(TKey key)
    {
        TNode node = new TNode();
        node.Payload = key;
        InsertNode(node);
        return;
    }
    /// <summary>
    /// Removing a key that is not present does nothing.
    /// </summary>
    public void Remove(TKey key)
    {
        TNode node = FindNode(Root, key);
        if (node != GetSentinel())
        {
            DeleteNode(node);
        }
        return;
    }
    /// <summary>
    /// Only Root and count are reset; the old nodes are dropped without being unlinked one by one.
    /// </summary>
    public void Clear()
    {
        Root = GetSentinel();
        count = 0;
        return;
    }
    /// <summary>
    /// Recursive in-order walk: left subtree, then node, then right subtree. Each level nests
    /// another iterator, so the cost per item grows with tree height.
    /// </summary>
    public System.Collections.Generic.IEnumerable<TNode> NodesFrom(TNode node)
    {
        if (node == GetSentinel())
        {
            yield break;
        }
        foreach (TNode child in NodesFrom(node.FirstChild))
        {
            yield return child;
        }
        yield return node;
        foreach (TNode child in NodesFrom(node.LastChild))
        {
            yield return child;
        }
    }
    /// <summary>
    /// Returns the node with an equal key, or the sentinel once the search steps into a missing
    /// child. Smaller keys go to FirstChild and larger keys to LastChild.
    /// </summary>
    public TNode FindNode(TNode node, TKey key)
    {
        if (node == GetSentinel())
        {
            return node;
        }
        else if (node.Payload.CompareTo(key) == 0)
        {
            return node;
        }
        else
        {
            TNode found;
            if (key.CompareTo(node.Payload) < 0)
            {
                found = FindNode(node.FirstChild, key);
            }
            else
            {
                found = FindNode(node.LastChild, key);
            }
            return found;
        }
    }
    /// <summary>
    /// Follows FirstChild links to the leftmost node. An empty subtree returns the sentinel
    /// unchanged.
    /// </summary>
    public TNode Minimum(TNode node)
    {
        if (node == GetSentinel())
        {
            return node;
        }
        TNode current = node;
        for (; current.FirstChild != GetSentinel(); current = current.FirstChild)
        {
        }
        return current;
    }
    public TNode Maximum(TNode node)
    {
        if (node == GetSentinel())
        {
            return node;
        }
        TNode current = node;
        for (; current.LastChild != GetSentinel(); current = current.LastChild)
        {
        }
        return current;
    }
    /// <summary>
    /// With a right subtree, the next key is that subtree's minimum. Otherwise it climbs until it
    /// arrives from a left child, and that parent is the successor; if node was the maximum, the
    /// result is the sentinel.
    /// </summary>
    protected TNode Successor(TNode node)
    {
        if (node.LastChild != GetSentinel())
        {
            return Minimum(node.LastChild);
        }
        TNode parent = node.Parent;
        for (; parent != GetSentinel() && node == parent.LastChild; node = parent, parent = parent.Parent)
        {
        }
        return parent;
    }
    protected TNode Predecessor(TNode node)
    {
        if (node.FirstChild != GetSentinel())
        {
            return Maximum(node.FirstChild);
        }
        TNode parent = node.Parent;
        for (; parent != GetSentinel() && node == parent.FirstChild; node = parent, parent = parent.Parent)
        {
        }
        return parent;
    }
    /// <summary>
    /// Lifts the right child into node's place, either under node's parent or as Root. The pivot's
    /// left subtree becomes node's right subtree, and node becomes the pivot's left child, so
    /// in-order key order is kept. The sentinel checks skip writing Parent links on the sentinel.
    /// </summary>
    protected void RotateLeft(TNode node)
    {
        TNode pivot = node.LastChild;
        node.LastChild = pivot.FirstChild;
        if (pivot.FirstChild != GetSentinel())
        {
            pivot.FirstChild.Parent = node;
        }
        if (pivot != GetSentinel())
        {
            pivot.Parent = node.Parent;
        }
        if (node.Parent != GetSentinel())
        {
            if (node.IsFirstChild())
            {
                node.Parent.FirstChild = pivot;
            }
            else
            {
                node.Parent.LastChild = pivot;
            }
        }
        else
        {
            Root = pivot;
        }
        pivot.FirstChild = node;
        if (node != GetSentinel())
        {
            node.Parent = pivot;
        }
        return;
    }
    /// <summary>
    /// Mirror of RotateLeft: the left child is lifted, and its right subtree moves under node.
    /// </summary>
    protected void RotateRight(TNode node)
    {
        TNode pivot = node.FirstChild;
        node.FirstChild = pivot.LastChild;
        if (pivot.LastChild != GetSentinel())
        {
            pivot.LastChild.Parent = node;
        }
        if (pivot != GetSentinel())
        {
            pivot.Parent = node.Parent;
        }
        if (node.Parent != GetSentinel())
        {
            if (node.IsLastChild())
            {
                node.Parent.LastChild = pivot;
            }
            else
            {
                node.Parent.FirstChild = pivot;
            }
        }
        else
        {
            Root = pivot;
        }
        pivot.LastChild = node;
        if (node != GetSentinel())
        {
            node.Parent = pivot;
        }
        return;
    }
    /// <summary>
    /// A node with two children is not detached itself. Its successor, which has no left child, is
    /// detached instead and its payload copied in. For example, deleting 5 with children 3 and 8,
    /// where 8 has no left child, detaches 8 and stores 8 in the node that held 5.
    /// </summary>
    public virtual TNode DeleteNode(TNode node)
    {
        TNode removed;
        if (node.FirstChild == GetSentinel() || node.LastChild == GetSentinel())
        {
            removed = node;
        }
        else
        {
            removed = Successor(node);
        }
        TNode child;
        if (removed.FirstChild != GetSentinel())
        {
            child = removed.FirstChild;
        }
        else
        {
            child = removed.LastChild;
        }
        // The child's Parent link is written only for a real node, never for the sentinel.
        if (child != GetSentinel())
        {
            child.Parent = removed.Parent;
        }
        TNode parent = removed.Parent;
        if (parent == GetSentinel())
        {
            Root = child;
        }
        else if (removed.IsFirstChild())
        {
            parent.FirstChild = child;
        }
        else
        {
            parent.LastChild = child;
        }
        if (removed != node)
        {
            node.Payload = removed.Payload;
        }
        count--;
        return removed;
    }
    /// <summary>
    /// Overridable so that a subclass can use a shared sentinel object in place of null.
    /// </summary>
    public virtual TNode GetSentinel()
    {
        return null;
    }
    public TNode Root;
    private int count;
}
