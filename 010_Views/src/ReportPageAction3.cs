using Morph.CSContracts.PdfReporting;

/// <summary>
/// Undoable rename of a report page (ReportPagesView pushes it with the old and new name); both directions
/// switch to the page's module and extensions mode before giving the page the matching name.
/// </summary>
internal sealed class ReportPageAction3 : WorkAreaAction
{
    private readonly ReportPage _reportPage;
    private readonly string _originalReportHistory = string.Empty;
    private readonly string _revisedReportHistory = string.Empty;

    public ReportPageAction3(ReportPage page, string originalReportHistory, string revisedReportHistory)
    {
        _reportPage = page;
        _originalReportHistory = originalReportHistory;
        _revisedReportHistory = revisedReportHistory;
    }

    public override void Remove2()
    {
        WorkAreaAction.GetModuleBar().SelectModule(_reportPage.Module);
        WorkAreaAction.GetAppControl().SwitchToExtensionsMode();
        WorkAreaAction.GetWorkArea().ReportTabControl.RenamePage(
            _reportPage,
            _originalReportHistory);
    }

    public override void Restore()
    {
        WorkAreaAction.GetModuleBar().SelectModule(_reportPage.Module);
        WorkAreaAction.GetAppControl().SwitchToExtensionsMode();
        WorkAreaAction.GetWorkArea().ReportTabControl.RenamePage(
            _reportPage,
            _revisedReportHistory);
    }

    public override string Description
    {
        get
        {
            return
                ResourceStrings.ResolveString(548434449) + _originalReportHistory
                + ResourceStrings.ResolveString(548434501) + _revisedReportHistory;
        }
    }
}
