using Morph.CSContracts.Util;

/// <summary>
/// Node that knows its parent and its first and last children
/// </summary>
internal class LinkedNode<TPayload, TNode>
    where TNode : LinkedNode<TPayload, TNode> {

    ///<summary>Value stored in the node</summary>
    public TPayload Payload;

    ///<summary>Parent node</summary>
    public TNode Parent;

    ///<summary>First child node</summary>
    public TNode FirstChild;

    ///<summary>Last child node</summary>
    public TNode LastChild;

    /// <summary>
    /// Performs initialization
    /// </summary>
    public LinkedNode() {
    }

    /// <summary>
    /// Checks whether this node is the first child of its parent
    /// </summary>
    public bool IsFirstChild() {
        // Parent must be set; on a root node this throws NullReferenceException. The comparison is
        // by reference.
        return this == Parent.FirstChild;
    }

    /// <summary>
    /// Checks whether this node is the last child of its parent
    /// </summary>
    public bool IsLastChild() {
        // Same non-null Parent precondition as IsFirstChild.
        return this == Parent.LastChild;
    }
}
