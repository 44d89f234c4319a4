/*
 * Window hosting a report designer that refreshes when loaded and can export a module's report to
 * a single PDF file. ExportPdfAsync first works out the target path, then for each page flagged
 * for inclusion loads it into the designer, refreshes it and, if it has data, renders it onto a
 * new PDF page sized from the report's page setup and oriented from the page's own setup. The one
 * designer is reused for every page, so pages are handled one at a time in report order.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using PdfSharp.Pdf;

namespace Views
{
    /// <summary>
    /// Interaction logic for ReportDesignerWindow.xaml
    /// </summary>
    internal sealed partial class ReportDesignerWindow : Window
    {
        public ReportDesignerWindow()
        {
            this.InitializeComponent();
            this.Icon = Global.Icon;
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            await this.ReportDesigner.Refresh();
        }

        public async Task ExportPdfAsync(Project project, Module selectedModule)
        {
            DispatcherUtils.DoEvents();

            string path = string.Empty;
            // A custom name is either an expression evaluated against the project or a path
            // resolved against the project file; in both cases .pdf is appended when the name does
            // not already end with it.
            var pdfExportFileName = selectedModule.Report.UseCustomFileNameForPdfExport ? selectedModule.Report.PdfExportFileName : string.Empty;
            if (selectedModule.Report.UseCustomFileNameForPdfExport)
            {
                if (selectedModule.Report.UseExpressionForPdfExportFileName)
                {
                    path = WindowHelper.EvaluateFormula(pdfExportFileName, project, out bool hasError);
                    if (hasError)
                        throw new Exception("Cannot get PDF file name");
                }
                else
                {
                    path = ContractsUtil.GetFullPath(pdfExportFileName, project.FilePath);
                }

                path = StringUtil.AppendIfNotEndsWith(path, ".pdf", true);
            }
            else
            {
                // Default target sits next to the project file with the same base name, e.g. a
                // project at Work\Sales.proj exports to Work\Sales.pdf.
                var dir = Path.GetDirectoryName(project.FilePath);
                var name = Path.GetFileNameWithoutExtension(project.FilePath);
                path = Path.Combine(dir, $"{name}.pdf");
            }

            // Pages are matched by name, so an unflagged page sharing a name with a flagged one is
            // exported as well.
            var pagesMap =
                selectedModule.Report.Pages.Where(b => b.IncludeInReport).Select(p => p.Name)
                    .ToList();

            var document = new PdfDocument();

            foreach (var page in selectedModule.Report.Pages)
            {
                if (!pagesMap.Contains(page.Name))
                    continue;

                this.ReportDesigner.Initialize(page);

                await this.ReportDesigner.Refresh();
                DispatcherUtils.DoEvents();

                // Pages without data add no PDF page; if no page has data the export fails below
                // rather than writing an empty file.
                if (this.ReportDesigner.HasData())
                {
                    var pdfPage = document.AddPage();
                    pdfPage.Size = PageLayoutHelper.GetPdfPageSize(selectedModule.Report.PageSetup);
                    pdfPage.Orientation = PageLayoutHelper.GetPdfOrientation(page.ActualPageSetup);
                    this.ReportDesigner.ExportToPdf(pdfPage, false);
                }
            }

            if (document.PageCount == 0)
            {
                throw new InvalidOperationException("The report has no pages to export.");
            }

            // Windows can have issues keeping the file open for a few millis after CLOSE. Give it a few goes
            // rather than blocking the thread for a long time
            for (var i = 1; i <= 10; i++)
            {
                // Up to ten attempts are made, 250 ms apart, and the IOException from the tenth is
                // rethrown; the existing file is deleted first so Save always writes a new one.
                try
                {
                    // it seems that overwriting the document throws an error..
                    // so we'll do a death and resurrection..BOOYA!
                    if (File.Exists(path)) File.Delete(path);
                    document.Save(path);
                    break;
                }
                catch (IOException)
                {
                    if (i == 10) throw;
                    // Blocks the calling thread, for at most about 2.25 seconds over the nine
                    // waits.
                    Thread.Sleep(250);
                }
            }
        }
    }
}
