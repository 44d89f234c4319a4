/*
 * Undoable record of a report page placed at a given tab position.
 */
using Morph.CSContracts.PdfReporting;

internal class ReportPageAction : WorkAreaAction
{
    protected ReportPage Page;
    protected int Index;

    public ReportPageAction(ReportPage page, int index)
    {
        Page = page;
        Index = index;
    }

    /// <summary>
    /// Undo and Restore both first select the page's module and switch to extensions mode, so the
    /// report tabs being changed are the ones on screen. Undo removes the page; Restore reinserts
    /// it at Index and selects it.
    /// </summary>
    public override void Undo()
    {
        GetModuleBar().SelectModule(Page.Module);
        GetAppControl().SwitchToExtensionsMode();
        GetWorkArea().ReportTabControl.RemovePage(Page);
    }

    public override void Restore()
    {
        GetModuleBar().SelectModule(Page.Module);
        GetAppControl().SwitchToExtensionsMode();
        GetWorkArea().ReportTabControl.InsertPage(Page, Index);
        GetWorkArea().ReportTabControl.SelectPage(Page);
    }

    public override string Description
    {
        get
        {
            return "Report page " + Page.Name + " in " + Page.Report.Module.Name;
        }
    }
}
