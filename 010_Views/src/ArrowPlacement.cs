/// <summary>
/// Where the action flyout's arrow points: to the left or right of the element it is shown for, or at the
/// side bar (the placements the flyout's callers pass).
/// </summary>
internal enum ArrowPlacement
{
    Left,
    Right,
    SideBar
}
