using System;
using System.Collections.Generic;

/// <summary>
/// An ordered node structure whose nodes can be walked in key order.
/// </summary>
internal partial class NestedSequence<TKey, TNode>
    where TKey : IComparable<TKey>
    where TNode : SequenceNode<TKey, TNode>, new()
{
    /// <summary>
    /// Walks the subtree below the given node in order: left branch, the node itself, right branch.
    /// </summary>
    private IEnumerable<TNode> Walk(TNode node)
    {
        // Nil() is the shared empty node, so it is compared by reference. An empty subtree yields
        // nothing.
        if (ReferenceEquals(node, Nil()))
        {
            yield break;
        }

        // Recursion depth equals the tree height, with one nested iterator per level.
        foreach (var child in Walk(node.Left))
        {
            yield return child;
        }

        yield return node;

        foreach (var child in Walk(node.Right))
        {
            yield return child;
        }
    }

    /// <summary>
    /// Gets the keys of all nodes in order.
    /// </summary>
    public IEnumerable<TKey> GetKeys()
    {
        // An empty tree yields no keys.
        foreach (var node in Walk(Root))
        {
            yield return node.Key;
        }
    }
}
