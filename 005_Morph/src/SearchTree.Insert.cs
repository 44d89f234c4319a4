internal partial class SearchTree<TKey, TNode>
{
    /// <summary>
    /// Links the node in as a leaf at the place FindNode would look for its key (smaller keys go to
    /// FirstChild, others to LastChild) and counts it.
    /// </summary>
    public virtual void InsertNode(TNode node)
    {
        TNode parent = GetSentinel();
        TNode current = Root;
        while (current != GetSentinel())
        {
            parent = current;
            current = node.Payload.CompareTo(current.Payload) < 0 ? current.FirstChild : current.LastChild;
        }
        node.Parent = parent;
        node.FirstChild = GetSentinel();
        node.LastChild = GetSentinel();
        if (parent == GetSentinel())
        {
            Root = node;
        }
        else if (node.Payload.CompareTo(parent.Payload) < 0)
        {
            parent.FirstChild = node;
        }
        else
        {
            parent.LastChild = node;
        }
        count++;
    }
}
