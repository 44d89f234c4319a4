/// <summary>
/// Provides data for a filter and sort change on a control.
/// </summary>
public sealed class SortChangedEventArgs : System.EventArgs
{
    /// <summary>
    /// Starts empty so FilterText is never null unless a caller passes null.
    /// </summary>
    string filterText = string.Empty;
    public string FilterText
    {
        get { return this.filterText; }
        private set { this.filterText = value; }
    }

    System.ComponentModel.ListSortDirection direction;
    public System.ComponentModel.ListSortDirection Direction
    {
        get => this.direction;
        private set => this.direction = value;
    }

    /// <summary>
    /// Both values are fixed at construction; the private setters keep handlers from changing them.
    /// </summary>
    public SortChangedEventArgs(string filterText, System.ComponentModel.ListSortDirection direction)
    {
        this.FilterText = filterText;
        this.Direction = direction;
    }
}
