/*
 * Holds a condition tree whose root is either a single token or a group of items. Read and Save
 * store the root under a Token or Group element. Navigation helpers rely on each item's
 * ParentGroup link and its position in the parent's Items list. Validation, parameter collection
 * and documentation pass straight to the root, which recurses into groups. CloneExcept deep-clones
 * the tree, finds the copy of a token by its CloneId, and removes it, collapsing any group left
 * with a single child.
 */
using System.Text;
using System.Xml.Linq;

using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

//ConditionTree handles hierarchy

namespace Morph.CSContracts.Conditions;

public class ConditionTree
{
    private ConditionTreeItem rootItem;

    public ConditionTree()
    {
    }

    public ConditionTreeItem Root
    {
        get { return this.rootItem; }
        set { this.rootItem = value; }
    }

    /// <summary>
    /// Builds a tree whose root is a lone token with no parent group.
    /// </summary>
    public static ConditionTree CreateWithSingleCondition(ConditionColumn conditionColumn, ConditionBase conditionToken)
    {
        var res = new ConditionTree();
        res.Root = new ConditionToken(conditionColumn, conditionToken);
        return res;
    }

    public ConditionToken RootToken => this.Root as ConditionToken;

    public ConditionGroup RootGroup => this.Root as ConditionGroup;

    public bool HasGroups => this.Root is ConditionGroup;

    #region Read, Save

    public void Read(XElement data)
    {
        // A Token element wins if both are present; with neither, Root is left unchanged.
        if (data.Element("Token") != null)
        {
            this.Root = new ConditionToken();
            this.Root.Read(data.Element("Token")!);
            return;
        }

        if (data.Element("Group") != null)
        {
            this.Root = new ConditionGroup();
            this.Root.Read(data.Element("Group")!);
        }
    }

    /// <summary>
    /// A null root yields an empty element.
    /// </summary>
    public XElement Save(string name)
    {
        var res = new XElement(name);
        if (this.Root is ConditionToken)
            res.Add(this.Root.Save("Token"));
        else if (this.Root is ConditionGroup)
            res.Add(this.Root.Save("Group"));

        return res;
    }

    #endregion Read, Save

    public bool IsChildOf(ConditionTreeItem itemChild, ConditionGroup groupParent)
    {
        if (itemChild == null || groupParent == null)
            return false;

        // Walks the whole ancestor chain, so this is true for any enclosing group, not only the
        // direct parent; the item itself is never compared.
        var parent = itemChild.ParentGroup;
        //go recursively from itemChild up to root and see if we encounter groupParent
        while (parent != null)
        {
            if (groupParent == parent)
                return true;
            parent = parent.ParentGroup;
        }

        return false;
    }

    /// <summary>
    /// Returns null for items with no parent group and for the first item of a group.
    /// </summary>
    public ConditionTreeItem? GetPreviousTo(ConditionTreeItem item)
    {
        if (item.ParentGroup == null)
            return null;

        //no item is previous if item is first
        if (item == item.ParentGroup.Items.First())
            return null;

        var index = item.ParentGroup.Items.IndexOf(item);
        return item.ParentGroup.Items[index - 1];
    }

    public bool IsPreviousTo(ConditionTreeItem item, ConditionTreeItem previousItem)
    {
        if (item == null || previousItem == null)
            return false;

        if (item.ParentGroup == null || previousItem.ParentGroup == null)
            return false;

        if (item.ParentGroup != previousItem.ParentGroup)
            return false;

        // Both items must share the same direct parent.
        var indexItem = item.ParentGroup.Items.IndexOf(item);
        var indexPreviousItem = item.ParentGroup.Items.IndexOf(previousItem);

        // True when item sits immediately before previousItem, e.g. item at index 2 and
        // previousItem at index 3.
        return indexItem == indexPreviousItem - 1;
    }

    public bool IsNextTo(ConditionTreeItem item, ConditionTreeItem nextItem)
    {
        if (item == null || nextItem == null)
            return false;

        if (item.ParentGroup == null || nextItem.ParentGroup == null)
            return false;

        if (item.ParentGroup != nextItem.ParentGroup)
            return false;

        var indexItem = item.ParentGroup.Items.IndexOf(item);
        var indexNextItem = item.ParentGroup.Items.IndexOf(nextItem);

        // True when nextItem sits immediately before item, e.g. item at index 3 and nextItem at
        // index 2.
        return indexItem == indexNextItem + 1;
    }

    /// <summary>
    /// Returns if item is first in the given group.
    /// </summary>
    public bool IsFirst(ConditionTreeItem item, ConditionGroup group)
    {
	    if (item == null || group == null)
		    return false;

	    if (item.ParentGroup != group)
		    return false;

	    // Both checks require group to be the item's direct parent.
	    return group.Items.IndexOf(item) == 0;
    }

    /// <summary>
    /// Returns if item is last in the given group.
    /// </summary>
    public bool IsLast(ConditionTreeItem item, ConditionGroup group)
    {
	    if (item == null || group == null)
		    return false;

	    if (item.ParentGroup != group)
		    return false;

	    return group.Items.IndexOf(item) == group.Items.Count - 1;
    }

    /// <summary>
    /// Tokens come out depth-first in Items order; a token root gives a one-element list, a null
    /// root an empty one.
    /// </summary>
    public List<ConditionToken> GetAllTokens()
    {
	    var res = new List<ConditionToken>();
	    if (Root != null)
		    Populate(this.Root, res);

		return res;
    }

    private void Populate(ConditionTreeItem conditionTreeItem, List<ConditionToken> res)
    {
	    if (conditionTreeItem is ConditionToken)
	    {
		    res.Add((ConditionToken)conditionTreeItem);
		    return;
	    }

	    if (conditionTreeItem is ConditionGroup)
	    {
		    var group = (ConditionGroup)conditionTreeItem;
		    foreach (var item in group.Items)
		    {
			    if (item is ConditionToken)
				    res.Add((ConditionToken)item);
			    else
				    Populate(item, res);
		    }
	    }
    }

    /// <summary>
    /// The root group comes first, then nested groups in pre-order; a token or null root gives an
    /// empty list.
    /// </summary>
    public List<ConditionGroup> GetAllGroups()
    {
	    var res = new List<ConditionGroup>();
	    if (this.RootGroup != null)
	    {
		    res.Add(this.RootGroup);
		    Populate(this.RootGroup, res);
	    }

	    return res;
    }

    private void Populate(ConditionGroup conditionGroup, List<ConditionGroup> res)
    {
	    foreach (var group in conditionGroup.Items.OfType<ConditionGroup>())
	    {
		    res.Add(group);
		    Populate(group, res);
	    }
    }

    #region Validation and parameter collection

    public void Validate(ErrorCollection res, ParameterCollection parameters, MetaDataset metaDataset)
	{
		if (this.Root != null)
		    this.Root.Validate(res, parameters, metaDataset);
	}

    /// <summary>
    /// Validates condition tokens
    /// </summary>
    public void ValidateCompatibility(ErrorCollection res)
	{
		if (Root != null)
			this.Root.ValidateCompatibility(res);
	}

	public void CollectParameterNames(List<string> names)
	{
		if (Root != null)
			this.Root.CollectParameterNames(names);
	}

	#endregion

	#region Equality

	public bool Equals(ConditionTree other)
	{
		// Two empty trees are equal; an empty tree never equals a non-empty one.
		if (this.Root == null && other.Root == null)
			return true;

        return this.Root != null && this.Root.Equals(other.Root);
    }

    #endregion Equality

    #region Searching

	/// <summary>
	/// Search is pre-order and stops at the first selected item; a group is found before any of its
	/// children.
	/// </summary>
	public ConditionTreeItem FindSelectedItem()
	{
		if (this.Root == null)
			return null;
		// An unselected token root has no RootGroup, so FindChildSelectedItem returns null.
		if (this.Root is ConditionToken && this.Root.IsSelected)
			return this.Root;
		return FindChildSelectedItem(RootGroup);
	}

	private ConditionTreeItem FindChildSelectedItem(ConditionGroup rootGroup)
	{
		if (rootGroup == null)
			return null;
		if (rootGroup.IsSelected)
			return rootGroup;

		foreach (var child in rootGroup.Items)
		{
			if (child.IsSelected)
				return child;

			if (child is ConditionGroup)
			{
				var found = FindChildSelectedItem((ConditionGroup)child);
				if (found != null)
					return found;
			}
		}

		return null;
	}

    #endregion

    #region Custom

    public void RenameExpression(string oldName, string newName)
    {
	    if (Root == null)
		    return;

	    RenameExpressionInternal(oldName, newName, Root);
    }

	/// <summary>
	/// Renames the column of each token whose expression column carries oldName; the return ends
	/// only that token's call, so sibling branches are still visited.
	/// </summary>
	public void RenameExpressionInternal(string oldName, string newName, ConditionTreeItem item)
	{
		if (item is ConditionToken)
		{
			var token = (ConditionToken)item;

			if (token.Column != null && token.Column.IsExpression && token.Column.Name == oldName)
			{
				//Only one custom token should be present in tree
				token.Column.Name = newName;
				return;
			}
		}
		else if (item is ConditionGroup)
		{
			var group = (ConditionGroup)item;

			foreach (var child in group.Items)
			{
				RenameExpressionInternal(oldName, newName, child);
			}
		}
	}

    #endregion

    #region Other

    /// <summary>
    /// Generate human readable text of what this condition tree will filter.
    /// </summary>
    public string GenerateDocumentation()
    {
        // Returns an empty string when there is no root.
        var sb = new StringBuilder();

        if (this.Root != null)
            this.Root.GenerateDocumentation(sb);
        return sb.ToString();
    }

    /// <summary>
    /// Deep copy that keeps every token's CloneId, which CloneExcept depends on.
    /// </summary>
    public ConditionTree Clone()
    {
	    var clone = new ConditionTree();
	    if (Root != null)
		    clone.Root = this.Root.Clone();
		return clone;
    }

    /// <summary>
    /// Clones self and removes clone of originalToken
    /// </summary>
    public ConditionTree CloneExcept(ConditionToken originalToken)
    {
	    // The search runs on the clone, so the original tree is never changed; if no token
	    // matches, the plain clone is returned.
	    var clone = Clone();
	    var clonedToken = clone.GetTokenByCloneId(clone.Root, originalToken.CloneId);

		if (clonedToken != null)
			clone.RemoveToken(clonedToken);

		return clone;
	}

    /// <summary>
    /// Removes a token and if parent group then has only one child left, replaces parent with child
    /// </summary>
    private void RemoveToken(ConditionToken conditionToken)
	{
		if (conditionToken == null)
			return;

		// Removing the only token empties the tree.
		if (Root == conditionToken) // if token is root, set root to null
		{
			Root = null;
			return;
		}

	    // Groups left with zero or several items are kept as they are; only a single survivor is
	    // promoted.
	    if (conditionToken.ParentGroup == RootGroup)
	    {
		    RootGroup.Remove(conditionToken);
		    if (RootGroup.Items.Count == 1)
		    {
				//Promote last child to root

			    var onlyChild = RootGroup.Items[0];
				// Folds the group's negation into the promoted child, e.g. NOT(A AND B) minus B
				// becomes NOT A; this must run before ParentGroup is cleared.
				if (onlyChild.ParentGroup.IsNegated)
					onlyChild.IsNegated = !onlyChild.IsNegated; //invert the child if parent is negated

			    onlyChild.ParentGroup = null;
			    Root = onlyChild;
			}
	    }
	    else
	    {
		    // The parent group is taken before removal so it can be replaced in its own parent
		    // afterwards.
		    var parentGroup = conditionToken.ParentGroup;
		    parentGroup.Remove(conditionToken);
		    if (parentGroup.Items.Count == 1)
		    {
				//Promote last child to parent's level

			    var newParent = parentGroup.ParentGroup;
			    var onlyChild = parentGroup.Items[0];
			    if (parentGroup.IsNegated)
				    onlyChild.IsNegated = !onlyChild.IsNegated; //invert the child if parent is negated
			    // Inserting at the group's old index keeps the promoted child in the same position
			    // among its new siblings.
			    var index = newParent.Items.IndexOf(parentGroup);
			    newParent.Remove(parentGroup);
			    newParent.InsertItem(index, onlyChild);
		    }
	    }
    }

    /// <summary>
    /// Finds token with cloneId equal to tokenCloneId in self including recursive search through groups.
    /// Differs from FindSelectedItem in that it doesn't also search for groups
    /// </summary>
    private ConditionToken? GetTokenByCloneId(ConditionTreeItem item, Guid tokenCloneId)
    {
	    // Pre-order search that returns the first token with a matching CloneId and ignores groups
	    // as matches.
	    if (item == null)
		    return null;
	    if (item is ConditionToken)
	    {
		    var token = (ConditionToken)item;
		    if (token.CloneId == tokenCloneId)
			    return token;
		    return null;
	    }

	    if (item is ConditionGroup group)
		    foreach (var child in group.Items)
		    {
			    var found = GetTokenByCloneId(child, tokenCloneId);
			    if (found != null)
				    return found;
		    }

	    return null;
    }

    #endregion Other
}
