/*
 * Keeps each TextBuffer's owner in step with its place in the paragraph's list. Inserting sets the
 * owner to the paragraph, removing or clearing sets it to null, and replacing releases the old
 * item before owning the new one.
 */
using System.Collections.ObjectModel;

internal sealed class ParagraphTokenCollection : Collection<TextBuffer>
{
    private Paragraph _owner;

    public ParagraphTokenCollection(Paragraph owner)
    {
        SetOwner(owner);
    }

    public Paragraph GetOwner()
    {
        return _owner;
    }

    private void SetOwner(Paragraph owner)
    {
        _owner = owner;
    }

    protected override void InsertItem(int index, TextBuffer item)
    {
        item.SetOwner(GetOwner());
        base.InsertItem(index, item);
    }

    protected override void RemoveItem(int index)
    {
        this[index].SetOwner(null);
        base.RemoveItem(index);
    }

    /// <summary>
    /// Releasing before owning means that setting the same item at its own index leaves it owned.
    /// </summary>
    protected override void SetItem(int index, TextBuffer item)
    {
        this[index].SetOwner(null);
        item.SetOwner(GetOwner());
        base.SetItem(index, item);
    }

    protected override void ClearItems()
    {
        // Owners are cleared while the items can still be enumerated, before base.ClearItems
        // empties the list.
        foreach (TextBuffer item in this)
        {
            item.SetOwner(null);
        }
        base.ClearItems();
    }
}
