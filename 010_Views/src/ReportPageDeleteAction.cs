using System.ComponentModel;

using Morph.CSContracts.Localization;
using Morph.CSContracts.PdfReporting;

using MorphModule = Morph.CSContracts.Module;

/// <summary>
/// Action that selects a report page of a module.
/// </summary>
internal sealed class ReportPageDeleteAction : WorkAreaAction
{
    private readonly ReportPage _reportPage;

    private readonly int _nodeIndex;        

    /// <summary>
    /// Initializes a new instance of the ReportPageDeleteAction class.
    /// </summary>
    /// <param name="reportPage">The report.</param>
    /// <param name="nodeIndex">Index of the node.</param>
    public ReportPageDeleteAction(ReportPage reportPage, int nodeIndex)
    {                  
        this._reportPage = reportPage;
        this._nodeIndex = nodeIndex;            
    }

    public override void Undo()
    {
        // The mode switch and the module selection come first, so the report tab control shows
        // that module's pages before a page is selected.
        WorkAreaAction.GetAppControl().SwitchToExtensionsMode();
        WorkAreaAction.GetModuleBar().SelectModule(this._reportPage.Module);
        // Removal selects by the stored node index and then refreshes the page (its designer).
        WorkAreaAction.GetWorkArea().ReportTabControl.SelectReportAtNodeIndex(this._reportPage, this._nodeIndex);                       
        WorkAreaAction.GetWorkArea().ReportTabControl.FindDesigner(this._reportPage)?.Refresh();
    }

    public override void Restore()
    {
        WorkAreaAction.GetAppControl().SwitchToExtensionsMode();
        WorkAreaAction.GetModuleBar().SelectModule(this._reportPage.Module);
        // Restoring selects by the report page itself, with no node index and no refresh.
        WorkAreaAction.GetWorkArea().ReportTabControl.SelectPage(this._reportPage);
    }

    /// <summary>
    /// Gets the description.
    /// </summary>
    /// <value>
    /// The description.
    /// </value>
    public override string Description
    {
        get
        {
            // The description reads the module from the page's Report, while the actions above use
            // the page's own Module.
            return Localizer.Localize(StringsTwoQuadrants.REPORT_LABEL) + ": " + this._reportPage.Name + ", " + Localizer.Localize(StringsTwoQuadrants.MODULE_ERROR) + ": " + this._reportPage.Report.Module.Name;
        }
    }
}
