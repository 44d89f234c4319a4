/*
 * A red-black tree node that starts black, with parent and both children set to the static Nil
 * sentinel shared by every node of that TKey.
 */
#pragma warning disable CS0162, CS0219, CS0414, CS1998
internal sealed class RedBlackNode<TKey> : LinkedNode<TKey, RedBlackNode<TKey>>
{
    public RedBlackNode()
    {
        Parent = RedBlackNode<TKey>.Nil;
        FirstChild = RedBlackNode<TKey>.Nil;
        LastChild = RedBlackNode<TKey>.Nil;
        color = NodeColor.Black;
    }
    public NodeColor color;
    public static readonly RedBlackNode<TKey> Nil = new RedBlackNode<TKey>();
}
