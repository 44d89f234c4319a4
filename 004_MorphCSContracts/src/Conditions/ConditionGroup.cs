/*
 * A node in a condition tree that joins its child tokens and nested groups with one group type.
 * Each add and insert method sets the child's ParentGroup to this group, and both Remove overloads
 * clear it. Read rebuilds the children recursively from an "items" element using the "group" and
 * "token" names that Save writes. Validation, parameter collection and documentation each visit
 * the children in list order. The Type setter caches the enum description, which DisplayName and
 * GenerateDocumentation use as the joining word.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Xml.Linq;

using Morph.CSContracts.Errors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Conditions;

public class ConditionGroup 
    : ConditionTreeItem 
{
    #region Constructors

    public ConditionGroup()
    { }

    public ConditionGroup(ConditionGroupType type)
        : this()
    {
        Type = type;
    }

    #endregion
    #region Fields and properties

    /// <summary>
    /// Children that need their parent link must be added through the Add/Insert methods below,
    /// which set ParentGroup before adding.
    /// </summary>
    private List<ConditionTreeItem> items = new List<ConditionTreeItem>();
    public List<ConditionTreeItem> Items => items;
    private void SetItems(List<ConditionTreeItem> value)
    {
        this.items = value;
    }

    public void AddToken(ConditionColumn column)
    {
        AddToken(new ConditionToken(column));
    }

    public void InsertToken(int index, ConditionColumn column)
    {
        this.InsertItem(index, new ConditionToken(column));
    }

    public void AddToken(ConditionToken token)
    {
        token.ParentGroup = this;
        Items.Add(token);
    }

    public void InsertItem(int index, ConditionTreeItem item)
    {
        item.ParentGroup = this;
        Items.Insert(index, item);
    }

    /// <summary>
    /// Moves the index forward after each insert so the items keep their enumeration order;
    /// inserting [a, b] at 2 puts a at 2 and b at 3.
    /// </summary>
    public void InsertItems(int index, IEnumerable<ConditionTreeItem> items)
    {
        foreach (ConditionTreeItem item in items)
        {
            this.InsertItem(index, item);
            index++;
        }
    }

    public void AddGroup(ConditionGroup group)
    {
        group.ParentGroup = this;
        Items.Add(group);
    }

    public void AddItem(ConditionTreeItem item)
    {
        item.ParentGroup = this;
        Items.Add(item);
    }

    public void AddItems(IEnumerable<ConditionTreeItem> items)
    {
        foreach (ConditionTreeItem item in items)
        {
            AddItem(item);
        }
    }

    public void Remove(ConditionTreeItem item)
    {
        Items.Remove(item);
        // The parent link is cleared whether or not the item was found in this group.
        item.ParentGroup = null;
    }

    public void Remove(IEnumerable<ConditionTreeItem> items)
    {
        foreach (ConditionTreeItem item in items)
        {
            Items.Remove(item);
            item.ParentGroup = null;
        }
    }

    /// <summary>
    /// Removes the item and then reinserts it, so newIndex counts positions after the removal:
    /// moving a to 2 in [a, b, c, d] gives [b, c, a, d].
    /// </summary>
    public void Move(ConditionTreeItem item, int newIndex)
    {
        Items.Remove(item);
        Items.Insert(newIndex, item);
    }

    public override void Read(XElement data)
    {
        // Clears existing children first, so reading into a reused group replaces them instead of
        // appending.
        Items.Clear();

        base.Read(data);

        // A missing type attribute falls back to And; assigning through the property also
        // refreshes the cached description.
        Type = XmlUtil.GetXAttributeEnumValue<ConditionGroupType>(data, "type", ConditionGroupType.And);

        // Child elements named anything other than group or token are skipped.
        foreach (XElement element in data.Element("items")!.Elements())
        {
            if (element.Name == "group")
            {
                ConditionGroup group = new ConditionGroup();
                group.Read(element);
                AddItem(group);
            }
            else if (element.Name == "token")
            {
                // The token gets this group in its constructor, and AddItem then also sets its
                // ParentGroup.
                ConditionToken token = new ConditionToken(this);
                token.Read(element);
                AddItem(token);
            }
        }
    }

    public override XElement Save(string name)
    {
        XElement element = base.Save(name);

        element.Add(XmlUtil.CreateAttribute("type", Type));

        XElement items = new XElement("items");

        // Only tokens and groups are written, under the element names that Read dispatches on.
        foreach (ConditionTreeItem item in Items)
        {
            if (item is ConditionToken)
            {
                items.Add(item.Save("token"));
            }
            else if (item is ConditionGroup)
            {
                items.Add(item.Save("group"));
            }
        }

        element.Add(items);

        return element;
    }

    public override void CollectParameterNames(List<string> names)
    {
        foreach (var item in Items)
        {
            item.CollectParameterNames(names);
        }
    }

    public override void Validate(ErrorCollection res, ParameterCollection parameters, MetaDataset metaDataset)
    {
        foreach (var item in Items)
        {
            item.Validate(res, parameters, metaDataset);
        }
    }

    public override void ValidateCompatibility(ErrorCollection res)
    {
        foreach (var item in Items)
        {
            item.ValidateCompatibility(res);
        }
    }

    /// <summary>
    /// Summarises the type and the children. Tokens A and B plus three groups give "Group of
    /// &lt;type&gt; (A, B, 3 groups)". Four tokens and no groups give "(A, B, " followed by the
    /// quantity text for the 2 other columns and ")".
    /// </summary>
    public override string DisplayName
    {
        get
        {
            string text = "Group of " + typeString;

            if (!CollectionUtil.IsListNullOrEmpty(Items))
            {
                text += " (";
                List<ConditionToken> tokens = Items.OfType<ConditionToken>().ToList();
                List<ConditionGroup> groups = Items.OfType<ConditionGroup>().ToList();
                // With no tokens, only the group count is shown.
                if (tokens.Count == 0)
                    text += $"{groups.Count} groups)";
                else if (groups.Count == 0)
                {
                    if (tokens.Count == 1)
                        text += tokens[0].ColumnDisplayName;
                    else if (tokens.Count == 2)
                        text += tokens[0].ColumnDisplayName + ", " + tokens[1].ColumnDisplayName;
                    else
                        text += $"{tokens[0].ColumnDisplayName}, {tokens[1].ColumnDisplayName}, "
                            + $"{ContractsUtil.QuantityString(tokens.Count - 2, "other column")}";
                    text += ")";
                }
                else if (tokens.Count == 1)
                    text += $"{tokens[0].ColumnDisplayName}, {groups.Count} groups)";
                else if (tokens.Count == 2)
                    text += $"{tokens[0].ColumnDisplayName}, {tokens[1].ColumnDisplayName}, {groups.Count} groups)";
                else
                    text += $"{tokens.Count} columns, {groups.Count} groups)";
            }

            return text;
        }
    }

    private string typeString = string.Empty;

    /// <summary>
    /// The field type is assigned only here, which keeps typeString in step with it. A group built
    /// with the parameterless constructor has an empty typeString until Type is set.
    /// </summary>
    public ConditionGroupType Type
    {
        get => type;
        set
        {
            type = value;
            this.typeString = EnumUtil.GetEnumDescription(type);
        }
    }

    private ConditionGroupType type;

    /// <summary>
    /// Makes a deep copy: each child is cloned and added through AddItem, so each copied child has
    /// the new group as its parent.
    /// </summary>
    public override ConditionTreeItem Clone()
    {
        ConditionGroup clone = new ConditionGroup
        {
            IsNegated = IsNegated,
            Note = Note,
            Type = this.Type
        };

        foreach (ConditionTreeItem item in Items)
        {
            clone.AddItem(item.Clone());
        }

        return clone;
    }

    /// <summary>
    /// Checks base equality, then the group type, then the children pairwise in order with
    /// ConditionTreeItemComparer; the same children in a different order do not match.
    /// </summary>
    public override bool Equals(ConditionTreeItem? other)
    {
        if (!base.Equals(other))
            return false;

        if (!(other is ConditionGroup))
            return false;

        ConditionGroup o = (ConditionGroup)other;

        if (Type != o.Type)
            return false;

        var c = new ConditionTreeItemComparer();
        if (!this.Items.SequenceEqual(o.Items, c))
            return false;

        return true;
    }

    /// <summary>
    /// A negated nested group of tokens X and Y renders as NOT (X &lt;type&gt; Y). The root group
    /// has no parent and gets no parentheses.
    /// </summary>
    public override void GenerateDocumentation(StringBuilder sb)
    {
        if (IsNegated)
            sb.Append("NOT ");

        if (this.ParentGroup != null) 
            sb.Append('(');

        for (int i = 0; i <= Items.Count - 1; i++)
        {
            Items[i].GenerateDocumentation(sb);
            if (i < Items.Count - 1)
                sb.Append($" " + typeString + " ");
        }
        if (this.ParentGroup != null) 
            sb.Append(')');
    }
    #endregion
}
