/*
 * Exports a work area's report to PDF. Dialog choices are first saved onto the report and its page
 * tabs. Then the path is resolved, each included page with data is drawn into a PdfSharp document,
 * and the file is saved with retries and opened by the shell. Failures after the dialog are logged
 * and shown, not thrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.PdfReporting;
using Morph.CSContracts.Util;
using Morph.Licensing;
using Morph.Wpf.Common.Utils;
using Morph.Workflow.WorkArea;
using PdfSharp.Pdf;
using Morph.PdfReporting;
using System.Windows;
using System.IO;
using Morph.CSContracts.Logging;

internal static class ReportPdfExporter
{
    public static void ExportReportToPdf(WorkAreaControl workArea)
    {
        var report = workArea.Module.Report;
        
        var project = workArea.Project;
        // When custom naming is off, the dialog starts with an empty name instead of the stored
        // one.
        var fileName = report.UseCustomFileNameForPdfExport ? report.PdfExportFileName : string.Empty;
        var useExpressionForFileName = report.UseExpressionForPdfExportFileName;
        var useCustomFileName = report.UseCustomFileNameForPdfExport;

        var pages = report.Pages.Names.ToList();
        var includedPages = report.Pages.Where(p => p.IncludeInReport == true).Select(p => p.Name).ToList();

        if (!GeneratePdfDialog.ShowGeneratePdfDialog(
                ref fileName,
                ref useExpressionForFileName,
                ref useCustomFileName,
                pages,
                ref includedPages,
                out var openFile,
                Window.GetWindow(workArea)))
        {
            return;
        }
        
        // The project is flagged as changed only when the page selection, the file name or either
        // naming flag differs from what the report held.
        if (!includedPages.SequenceEqual(report.Pages.Where(x => x.IncludeInReport).Select(a => a.Name)) || report.PdfExportFileName != fileName ||
            report.UseCustomFileNameForPdfExport != useCustomFileName || report.UseExpressionForPdfExportFileName != useExpressionForFileName)
        {
            project.IsChanged = true;
        }

        report.UseCustomFileNameForPdfExport = useCustomFileName;
        report.UseExpressionForPdfExportFileName = useExpressionForFileName;
        report.PdfExportFileName = fileName;
        
        // Inclusion is set through the page tabs, so pages without a tab keep their previous flag.
        foreach (var page in workArea.ReportTabControl.GetPageTabs())
        {
            page.GetPage().IncludeInReport = includedPages.Contains(page.GetPage().Name);
        }

        // When openFile comes back true, only the settings are saved and no PDF is generated.
        if (openFile)
        {
            return;
        }
        
        DispatcherUtils.DoEvents();

        try
        {
            string? path;
            // A custom name is either evaluated as a formula or used literally, then resolved
            // against the project's file path and given the PDF extension if missing. Otherwise
            // the project's own folder and file name are used, with the PDF extension in place of
            // the original one.
            if (report.UseCustomFileNameForPdfExport)
            {
                if (report.UseExpressionForPdfExportFileName)
                {
                    path = ContractsUtil.GetFullPath(WindowHelper.EvaluateFormula(fileName, project, out var _), project.FilePath);
                }
                else
                {
                    path = ContractsUtil.GetFullPath(fileName, project.FilePath);
                }

                path = StringUtil.AppendIfNotEndsWith(path, Const.OData.PdfDotExt, true);
            }
            else
            {
                var directory = Path.GetDirectoryName(project.FilePath);
                var name = Path.GetFileNameWithoutExtension(project.FilePath);
                path = Path.Combine(directory, name + Const.OData.PdfDotExt);
            }
            
            // Ask for overwriting existing file.
            if (File.Exists(path) && !MessageDialogs.ConfirmYesNo(Res.Build("QuestionOverwritePdf", path), workArea))
            {
                return;
            }

            // Store selected pages.
            var selectedPages = new List<ReportTab>();

            // Only pages marked for the report whose designer has data are exported; an empty
            // result shows a warning and stops before the wait cursor is set.
            foreach (var page in workArea.ReportTabControl.GetPageTabs())
            {
                if (page.GetPage().IncludeInReport && page.GetDesigner().HasData())
                {
                    selectedPages.Add(page);
                }
            }

            if (selectedPages.IsListNullOrEmpty())
            {
                MessageDialogs.ShowError(Res.Get("WarningNoPagesInReport"), workArea);
                return;
            }

            // Set cursor
            Mouse.OverrideCursor = Cursors.Wait;

            // Each selected tab is shown and refreshed in turn before export, then the user's
            // original tab is reselected.
            var selectedPage = workArea.ReportTabControl.GetSelectedPageTab();

            foreach (var page in selectedPages)
            {
                workArea.ReportTabControl.SelectPageTab(page);
                WpfUtil.Refresh(page);
            }

            workArea.ReportTabControl.SelectPageTab(selectedPage);

            var document = new PdfDocument();
            
            foreach (var page in selectedPages)
            {
                // Page size comes from the report-wide setup, while orientation follows each
                // page's own actual setup.
                var dataPage = document.AddPage();
                dataPage.Size = PageLayoutHelper.GetPdfPageSize(report.PageSetup);
                dataPage.Orientation = PageLayoutHelper.GetPdfOrientation(page.GetPage().ActualPageSetup);

                page.GetDesigner().ExportToPdf(dataPage, LicenseManager.LicenseInfo.IsFreeVersion());
            }

            // Saving is tried up to 10 times, 250 ms apart, deleting any existing file first. An
            // IOException on the last try is rethrown to the outer handler.
            const int maxRetries = 10;
            for (var i = 1; i <= maxRetries; i++)
            {
                try
                {
                    if (File.Exists(path))
                    {
                        File.Delete(path);
                    }

                    document.Save(path);
                    break;
                }
                catch (IOException)
                {
                    if (i == maxRetries)
                    {
                        throw;
                    }

                    Thread.Sleep(250);
                }
            }

            Mouse.OverrideCursor = null;

            var info = new ProcessStartInfo
            {
                FileName = path ?? throw new InvalidOperationException(),
                UseShellExecute = true,
                Verb = "open"
            };
                        
            Process.Start(info);
        }
        catch (Exception exception)
        {
            // The cursor is reset here too, since an exception can occur after it was set to wait.
            Mouse.OverrideCursor = null;
            Loggers.Ui.Error(exception, "Generating PDF");
            MessageDialogs.ShowError(Res.Build("ErrorGeneratingPdf", exception.Message), workArea);
        }
    }
}
