using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Localization;
using Morph.CSContracts.PdfReporting;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using System.Windows;
using System.Windows.Controls;

/// <summary>
/// A work-area action that brings a report object back into view: it selects its module, switches
/// to extensions mode, opens its page and activates the object.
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

    public override void Remove2()
    {
        // The steps run in this order: the module and mode are set before the page is looked up in
        // ReportTabControl.
        WorkAreaAction.GetModuleBar().SelectModule(reportObject.Module);
        WorkAreaAction.GetAppControl().SwitchToExtensionsMode();
        WorkAreaAction.GetWorkArea().ReportTabControl.SelectPage(reportPage);
        WorkAreaAction.GetWorkArea().ReportTabControl.SetActiveObject(reportObject, reportPage);
    }

    public override void Restore()
    {
        WorkAreaAction.GetModuleBar().SelectModule(reportObject.Module);
        WorkAreaAction.GetAppControl().SwitchToExtensionsMode();
        WorkAreaAction.GetWorkArea().ReportTabControl.SelectPage(reportPage);
        // This differs from Remove2 only in the extra true argument passed to SetActiveObject.
        WorkAreaAction.GetWorkArea().ReportTabControl.SetActiveObject(reportObject, reportPage, true);
    }

    public override string Description
    {
        // The text is built by concatenation from the object name, the page name and the page
        // module's display name. A null reportPage.Module throws here.
        get { return Resources.prop_Report + " '" + reportObject.DisplayName + "'" + Localizer.St_01884 + "'" + reportPage.Name + "'" + Localizer.St_01910 + reportPage.Module.DisplayName; }
    }
}
