/*
 * Splits a list of path-like strings into the children of one base name, then sorts them into two
 * groups by the first segment of each child's path relative to that base. Everything is computed
 * once in the constructor and held in lists set privately, and the getters return those lists
 * themselves. Items whose root segment equals one looked-up string become special items and also
 * give rise to a suffixed name. All other items become plain items, and their distinct root
 * segments are collected as unique names.
 */
using System.Collections.Generic;
using System.Linq;

internal sealed class FileGroup
{
    private string baseName;
    private bool flagged;
    private List<string> allItems;
    private List<string> uniqueNames;
    private List<string> plainItems;
    private string suffixedName;
    private List<string> specialItems;

    public FileGroup(string baseName, bool flagged, List<string> items)
    {
        SetBaseName(baseName);
        SetFlagged(flagged);
        // Copying first keeps the caller's list untouched by the Remove below, and Remove drops
        // only the first occurrence of the base name itself.
        items = new List<string>(items);
        items.Remove(baseName);
        SetAllItems(JsonPathHelper.FilterChildren(baseName, items));
        SetSpecialItems(new List<string>());
        var roots = new HashSet<string>();
        SetPlainItems(new List<string>());
        for (int i = 0; i < GetAllItems().Count; i++)
        {
            string item = GetAllItems()[i];
            string root = JsonPathHelper.GetRootSegment(JsonPathHelper.RelativeTo(baseName, item));
            if (root == StringResolver.Lookup(-1523434308))
            {
                GetSpecialItems().Add(item);
            }
            else
            {
                // The HashSet removes duplicate roots, so two plain items under the same root add
                // one unique name. The resulting list follows the set's enumeration order, not the
                // input order.
                roots.Add(root);
                GetPlainItems().Add(item);
            }
        }
        SetUniqueNames(roots.ToList());
        // Without special items the suffixed name stays null.
        if (GetSpecialItems().Count > 0)
        {
            SetSuffixedName(baseName + StringResolver.Lookup(-1523434308));
        }
    }

    public string GetBaseName()
    {
        return baseName;
    }

    private void SetBaseName(string value)
    {
        baseName = value;
    }

    public bool IsFlagged()
    {
        return flagged;
    }

    private void SetFlagged(bool value)
    {
        flagged = value;
    }

    public List<string> GetAllItems()
    {
        return allItems;
    }

    private void SetAllItems(List<string> value)
    {
        allItems = value;
    }

    public bool HasItems()
    {
        return GetAllItems().Count > 0;
    }

    public List<string> GetUniqueNames()
    {
        return uniqueNames;
    }

    private void SetUniqueNames(List<string> value)
    {
        uniqueNames = value;
    }

    public List<string> GetPlainItems()
    {
        return plainItems;
    }

    private void SetPlainItems(List<string> value)
    {
        plainItems = value;
    }

    public bool HasPlainItems()
    {
        return GetPlainItems().Count > 0;
    }

    public string GetSuffixedName()
    {
        return suffixedName;
    }

    private void SetSuffixedName(string value)
    {
        suffixedName = value;
    }

    public List<string> GetSpecialItems()
    {
        return specialItems;
    }

    private void SetSpecialItems(List<string> value)
    {
        specialItems = value;
    }

    public bool HasSpecialItems()
    {
        return GetSpecialItems().Count > 0;
    }

    public bool CheckFlagged()
    {
        return IsFlagged();
    }

    /// <summary>
    /// Gives the same answer as HasItems.
    /// </summary>
    public bool HasAnyItems()
    {
        return GetAllItems().Count > 0;
    }

    public override string ToString()
    {
        return StringResolver.Lookup(-1523435883) + GetBaseName();
    }
}
