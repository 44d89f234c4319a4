using System;

/// <summary>
/// The ordinal of an entry (ItemSelectorPanel.GetItemIndexes): its tag read as a number, as the selector of the full
/// list reads the tags of its checked items (NameSelector.SelectedOrdinals); an entry without a tag is 0.
/// </summary>
sealed partial class NamedEntry
{
    public int Index => Convert.ToInt32(this.tag);
}
