/// <summary>
/// Recursively lays each directory entry's children out as a red-black tree. Each child stores its
/// node color, the indexes of its left and right tree neighbors (-1 for Nil), and the index of its
/// own subtree root. A child that has children of its own gets object type 1; a child without
/// children gets type 2 and child -1.
/// </summary>
sealed class NodeNumberingAssigner
{
	public static void AssignNumbers(CompoundFileDirectoryEntry entry)
	{
		// An entry with no children keeps whatever child link it already had.
		if (entry.Children().Count > 0)
			entry.SetChild(AssignSubtree(entry));
	}

	private static int AssignSubtree(CompoundFileDirectoryEntry entry)
	{
		var tree = new RedBlackTree<CompoundFileDirectoryEntry>();
		foreach (CompoundFileDirectoryEntry child in entry.Children().Values)
			tree.Add(child);

		foreach (RedBlackNode<CompoundFileDirectoryEntry> node in tree.NodesFrom(tree.Root))
		{
			var current = node.Payload;
			current.SetColorFlag((byte)node.color);
			current.SetLeftSibling(GetIndex(node.FirstChild));
			current.SetRightSibling(GetIndex(node.LastChild));
			if (current.Children().Count > 0)
			{
				current.SetObjectType(1);
				current.SetChild(AssignSubtree(current));
			}
			else
			{
				current.SetObjectType(2);
				current.SetChild(-1);
			}
		}

		return tree.Root.Payload.Index();
	}

	private static int GetIndex(RedBlackNode<CompoundFileDirectoryEntry> node)
	{
		if (ReferenceEquals(node, RedBlackNode<CompoundFileDirectoryEntry>.Nil))
			return -1;
		return node.Payload.Index();
	}
}
