namespace Morph.Controls
{
    /// <summary>
    /// Which items the name and cell selectors list: all of them, the selected ones, the ones not selected,
    /// or the missing ones (the four view commands of the selectors).
    /// </summary>
    internal enum CellViewMode
    {
        All,
        Selected,
        NotSelected,
        Missing
    }
}
