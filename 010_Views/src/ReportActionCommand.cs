using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Localization;
using Morph.CSContracts.PdfReporting;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using System.Windows;
using System.Windows.Controls;

/// <summary>
/// The undo entry of a report object placed on a page: it selects its module, switches to extensions
/// mode, opens its page and takes the object off it (undo) or puts it back, selected (redo).
/// </summary>
internal class ReportActionCommand : WorkAreaAction
{
    protected ReportObject reportObject;

    protected ReportPage reportPage;

    public ReportActionCommand(ReportObject obj, ReportPage page) : base()
    {
        reportObject = obj;
        reportPage = page;
    }

    public override void Undo()
    {
        // The steps run in this order: the module and mode are set before the page is looked up in
        // ReportTabControl.
        WorkAreaAction.GetModuleBar().SelectModule(reportObject.Module);
        WorkAreaAction.GetAppControl().SwitchToExtensionsMode();
        WorkAreaAction.GetWorkArea().ReportTabControl.SelectPage(reportPage);
        WorkAreaAction.GetWorkArea().ReportTabControl.RemoveObjectFromPage(reportObject, reportPage);
    }

    public override void Restore()
    {
        WorkAreaAction.GetModuleBar().SelectModule(reportObject.Module);
        WorkAreaAction.GetAppControl().SwitchToExtensionsMode();
        WorkAreaAction.GetWorkArea().ReportTabControl.SelectPage(reportPage);
        // Redo puts the object back on the page and selects it; undo (Undo) takes it off again.
        WorkAreaAction.GetWorkArea().ReportTabControl.AddObjectToPage(reportObject, reportPage, true);
    }

    public override string Description
    {
        // The text is built by concatenation from the object name, the page name and the page
        // module's display name. A null reportPage.Module throws here.
        get { return Resources.prop_Report + " '" + reportObject.DisplayName + "'" + Localizer.St_01884 + "'" + reportPage.Name + "'" + Localizer.St_01910 + reportPage.Module.DisplayName; }
    }
}
