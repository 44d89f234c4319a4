/// <summary>
/// Raises PropertyChanged through the handler field the event accessors keep.
/// </summary>
internal sealed partial class ActivatableItem
{
    /// <summary>
    /// The tag: the text the tag lists select and compare by (MultiSelectListBox.GetSelectedValues).
    /// </summary>
    public override string ToString() => this.Tag;

    private void OnPropertyChanged(string propertyName)
    {
        this.PropertyChangedEventHandler?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
    }
}
