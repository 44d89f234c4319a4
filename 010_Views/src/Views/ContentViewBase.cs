namespace Views
{
    /// <summary>
    /// A content view of the work area's side bar (the add action panel): a side bar panel whose initial focus and
    /// disposal the view overrides.
    /// </summary>
    internal abstract class ContentViewBase : WorkAreaPanelBase
    {
    }
}
