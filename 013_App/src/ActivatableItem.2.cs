/// <summary>
/// Raises PropertyChanged through the handler field the event accessors keep.
/// </summary>
internal sealed partial class ActivatableItem
{
    private void OnPropertyChanged(string propertyName)
    {
        this.PropertyChangedEventHandler?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
    }
}
