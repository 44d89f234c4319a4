using System.Collections.ObjectModel;

/// <summary>
/// The lines of a paragraph: keeps each line's owner in step with membership, set on insert, cleared on removal
/// (as ParagraphTokenCollection does for the paragraph's tokens).
/// </summary>
internal sealed class OwnedItemCollection : Collection<TextSegmentList>
{
    private Paragraph _owner;

    public OwnedItemCollection(Paragraph owner)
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

    protected override void InsertItem(int index, TextSegmentList item)
    {
        item.SetOwner(GetOwner());
        base.InsertItem(index, item);
    }

    protected override void RemoveItem(int index)
    {
        this[index].SetOwner(null);
        base.RemoveItem(index);
    }
}
