/*
 * Undoes and redoes a change to a report's extension tabs by bringing up the report's module in
 * extensions mode and applying one of two stored page orders.
 */
using Morph.CSContracts.PdfReporting;
using System.Collections.Generic;

internal sealed class ReportModuleExtensionsCommand : WorkAreaAction
{
    private readonly Report report;

    private readonly List<string> extensionsOnRemove;

    private readonly List<string> extensionsOnRestore;

    public ReportModuleExtensionsCommand(Report report, List<string> extensionsOnRemove, List<string> extensionsOnRestore)
    {
        this.report = report;
        this.extensionsOnRemove = extensionsOnRemove;
        this.extensionsOnRestore = extensionsOnRestore;
    }

    public override void Undo()
    {
        // Both Undo and Restore select the report's module and switch to extensions mode before
        // reordering the work area's report tabs with their stored list.
        GetModuleBar().SelectModule(report.Module);
        GetAppControl().SwitchToExtensionsMode();
        GetWorkArea().ReportTabControl.ReorderPages(extensionsOnRemove);
    }

    public override void Restore()
    {
        GetModuleBar().SelectModule(report.Module);
        GetAppControl().SwitchToExtensionsMode();
        GetWorkArea().ReportTabControl.ReorderPages(extensionsOnRestore);
    }

    /// <summary>
    /// Joins a resource prefix with the module's display name.
    /// </summary>
    public override string Description => ResourceStrings.ResolveString(548434308) + report.Module.DisplayName;
}
