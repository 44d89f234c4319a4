using Morph.CSContracts.PdfReporting;

/// <summary>
/// Undoable rename of a report page (ReportPagesView pushes it with the old and new name); both directions
/// switch to the page's module and extensions mode before giving the page the matching name.
/// </summary>
internal sealed class ReportPageRenameAction : WorkAreaAction
{
    private readonly ReportPage _reportPage;
    private readonly string _oldName = string.Empty;
    private readonly string _newName = string.Empty;

    public ReportPageRenameAction(ReportPage page, string oldName, string newName)
    {
        _reportPage = page;
        _oldName = oldName;
        _newName = newName;
    }

    public override void Undo()
    {
        WorkAreaAction.GetModuleBar().SelectModule(_reportPage.Module);
        WorkAreaAction.GetAppControl().SwitchToExtensionsMode();
        WorkAreaAction.GetWorkArea().ReportTabControl.RenamePage(
            _reportPage,
            _oldName);
    }

    public override void Restore()
    {
        WorkAreaAction.GetModuleBar().SelectModule(_reportPage.Module);
        WorkAreaAction.GetAppControl().SwitchToExtensionsMode();
        WorkAreaAction.GetWorkArea().ReportTabControl.RenamePage(
            _reportPage,
            _newName);
    }

    public override string Description
    {
        get
        {
            return
                ResourceStrings.ResolveString(548434449) + _oldName
                + ResourceStrings.ResolveString(548434501) + _newName;
        }
    }
}
