namespace Views
{
    /// <summary>
    /// The base of the report overview panels of the sidebar (ReportOverviewControl, ReportPageOverviewControl): the
    /// sidebar hosts them as its current WorkAreaPanelBase, and they override only its members (Refresh,
    /// HasLineAtBottom, AllowSelectionChange, Apply, Revert, SetInitialFocus).
    /// </summary>
    internal abstract class NotesAndHelpAreaControl : WorkAreaPanelBase
    {
    }
}
