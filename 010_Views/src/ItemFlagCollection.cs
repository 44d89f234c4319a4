/*
 * Keeps per-name display modes (normal, favorite or hidden) as a keyed collection of named styles.
 * The set methods switch an existing entry's mode or add a new entry, while the clear methods only
 * reset the mode to normal and leave the entry in place. The whole collection reads from and
 * writes to XML under a list element and item elements whose names can be changed.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;

internal sealed class ItemFlagCollection : KeyedCollection<string, NamedStyle>
{
    private string nodeName = "Properties";
    private string PropertyXmlName = "Property";

    public ItemFlagCollection()
        : base()
    {
    }

    public string GetListElementName()
    {
        return this.nodeName;
    }

    public void SetListElementName(string b)
    {
        this.nodeName = b;
    }

    public string GetItemElementName()
    {
        return this.PropertyXmlName;
    }

    public void SetItemElementName(string b)
    {
        this.PropertyXmlName = b;
    }

    /// <summary>
    /// Entries are keyed by Name; adding a second entry with the same name throws, as
    /// KeyedCollection does.
    /// </summary>
    protected override string? GetKeyForItem(NamedStyle b)
    {
        return b.Name;
    }

    /// <summary>
    /// Unknown names return null instead of throwing from the indexer.
    /// </summary>
    public NamedStyle? FindItem(string b)
    {
        if (base.Contains(b))
        {
            return this[b];
        }

        return null;
    }

    /// <summary>
    /// A name with no entry counts as neither favorite nor hidden.
    /// </summary>
    public bool IsFavorite(string b)
    {
        var d = this.FindItem(b);
        return d != null && d.GetItemMode() == CategoryInfo.Favorite;
    }

    public bool IsHidden(string b)
    {
        var d = this.FindItem(b);
        return d != null && d.GetItemMode() == CategoryInfo.Hidden;
    }

    /// <summary>
    /// An entry holds one mode, so marking a hidden entry as favorite makes it no longer hidden.
    /// </summary>
    public void SetFavorite(string b)
    {
        var d = this.FindItem(b);
        if (d != null)
        {
            d.SetItemMode(CategoryInfo.Favorite);
            return;
        }

        this.Add(new NamedStyle(b, CategoryInfo.Favorite));
    }

    /// <summary>
    /// A name with no entry is ignored, and an existing entry stays in the collection as normal.
    /// </summary>
    public void ClearFavorite(string b)
    {
        var d = this.FindItem(b);
        d?.SetItemMode(CategoryInfo.Normal);
    }

    public void SetHidden(string b)
    {
        var d = this.FindItem(b);
        if (d != null)
        {
            d.SetItemMode(CategoryInfo.Hidden);
            return;
        }

        this.Add(new NamedStyle(b, CategoryInfo.Hidden));
    }

    public void ClearHidden(string b)
    {
        var d = this.FindItem(b);
        d?.SetItemMode(CategoryInfo.Normal);
    }

    public List<NamedStyle> GetFavorites()
    {
        return this.Where(b => b.GetItemMode() == CategoryInfo.Favorite).ToList();
    }

    public List<NamedStyle> GetHiddenItems()
    {
        return this.Where(b => b.GetItemMode() == CategoryInfo.Hidden).ToList();
    }

    /// <summary>
    /// GetFavorites copies the matches into a list first, so removing them does not change the
    /// collection while it is enumerated. A hidden entry whose name matches an action's type name
    /// becomes a favorite, and repeated type names reuse the entry rather than adding a duplicate.
    /// </summary>
    public void ReplaceFavorites(List<ActionInfo> b)
    {
        foreach (var d in this.GetFavorites())
        {
            _ = this.Remove(d);
        }

        foreach (var s in b)
        {
            this.SetFavorite(s.GetTypeName());
        }
    }

    /// <summary>
    /// Clears first, so a missing list element leaves the collection empty. Items are matched at
    /// any depth, and a repeated name in the XML throws on Add.
    /// </summary>
    public void LoadFromXml(XElement b)
    {
        this.Clear();
        var d = b.Element(this.GetListElementName());
        if (d != null)
        {
            foreach (var r in d.Descendants(this.GetItemElementName()))
            {
                var s = new NamedStyle();
                s.ReadFromXml(r);
                this.Add(s);
            }
        }
    }

    public void SaveToXml(XElement b)
    {
        // Nothing is written when every entry is normal; otherwise all entries are written, normal
        // ones included. For example {A: Favorite, B: Normal} writes both, while {B: Normal}
        // writes no list element.
        if (this.Any(a => a.GetItemMode() != CategoryInfo.Normal))
        {
            var d = new XElement(this.GetListElementName());
            b.Add(d);
            foreach (var v in this)
            {
                var r = new XElement(this.GetItemElementName());
                v.WriteToXml(r);
                d.Add(r);
            }
        }
    }
}
