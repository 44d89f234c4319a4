/// <summary>
/// How the virtual grid (VirtualGrid2, through GridHost.SetSortOrder) selects its rows: one item, several items, a
/// whole row, or the item under the mouse (HoverSelect, which the grid's mouse handlers test).
/// </summary>
internal enum ListSelectionMode
{
    Single,
    Extended,
    Row,
    HoverSelect
}
