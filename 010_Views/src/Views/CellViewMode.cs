namespace Views
{
    /// <summary>
    /// Which items the name and cell selectors list: all of them, the selected ones, the ones not selected,
    /// or the missing ones (the four view commands of the selectors). In the namespace Views, which the selectors and
    /// the selection list all import.
    /// </summary>
    internal enum CellViewMode
    {
        All,
        Selected,
        NotSelected,
        Missing,
        // The selection list names the not-selected view Unselected.
        Unselected = NotSelected
    }
}
