/*
 * An ordered list of PropertyBinding entries that also carries a source object, a tag and a
 * boolean flag. The three-argument AddItem uses the source as the first constructor argument of
 * each new binding, so the source should be set through a constructor or SetSource before that
 * call. The four-argument overload takes that object directly instead.
 */
using System.Linq;

public sealed class NamedItemCollection : System.Collections.ObjectModel.Collection<PropertyBinding>
{
    private object item;            
    private object tag;
    private bool hasBlock;
    
    #region Constructors

    public NamedItemCollection()
    {
    }

    /// <summary>
    /// Starts with one binding and leaves the source null.
    /// </summary>
    public NamedItemCollection(PropertyBinding item) 
    {
        Add(item);
    }

    public NamedItemCollection(object item)
    {
        SetSource(item);
    }
    
    public NamedItemCollection(object item, object tag)
    {
        SetSource(item);
        Tag = tag;
    }
    #endregion

    #region Properties

    public object GetSource()
    {
        return item;
    }

    public void SetSource(object item)
    {
        this.item = item;
    }

    public object Tag
    {
        get => tag;
        set => tag = value;
    }

    public bool GetFlag()
    {
        return hasBlock;
    }

    public void SetFlag(bool hasBlock)
    {
        this.hasBlock = hasBlock;
    }
    #endregion

    #region Methods

    public void AddItem(string itemTitle, object itemSource, object itemTag)
    {
        Add(new PropertyBinding(GetSource(), itemTitle, itemSource, itemTag));
    }

    public void AddItem(object item, string itemTitle, object itemSource, object itemTag)
    {
        Add(new PropertyBinding(item, itemTitle, itemSource, itemTag));
    }

    public bool HasItems()
    {
        return this.Any();
    }

    public System.Collections.Generic.IEnumerable<string> SelectNames()
    {
        // The projection is lazy, so it reflects any changes made to the collection before it is
        // enumerated.
        return this.Select((item) => item.GetPropertyName());
    }
    #endregion
}
