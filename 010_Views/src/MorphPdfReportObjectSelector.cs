using Views;

/// <summary>
/// The base of the report toolbox of the sidebar (ReportToolbox): the sidebar hosts it as its current
/// WorkAreaPanelBase, and it overrides and calls only members of that panel base (Refresh, SetInitialFocus,
/// GetReportTabs, GetSideBar).
/// </summary>
internal abstract class MorphPdfReportObjectSelector : WorkAreaPanelBase
{
}
