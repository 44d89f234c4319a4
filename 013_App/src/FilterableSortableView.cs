/// <summary>
/// A filter combo box that allows filtering and sorting.
/// </summary>
internal sealed class FilterableSortableView : App.Controls.FilterComboBox
{
    public FilterableSortableView()
    {
        // Both filtering and sorting are turned on by the constructor.
        AllowFilter = true;
        AllowSort = true;
    }
}
