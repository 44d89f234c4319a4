/*
 * Builds a PDF with one page per project tab flagged for PDF export, draws each tab's grid through
 * the window's export panel, and saves the document to a path taken from the project settings.
 * ExportTabsToPdf does the whole job in order: it resolves the path, adds and renders the pages,
 * then saves with retries.
 */
namespace Editors
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using Morph.CSContracts;
    using Morph.CSContracts.Util;
    using PdfSharp.Pdf;

    /// <summary>Exports project tabs to a pdf file.</summary>
    internal sealed partial class PdfExportWindow : Window
    {
        /// <summary>Initializes a new instance of the <see cref="PdfExportWindow"/> class.</summary>
        public PdfExportWindow()
        {
            this.InitializeComponent();
            this.Icon = AppActions.GetMainIcon();
        }

        private void ExportPdfForm_Loaded(object sender, RoutedEventArgs e)
        {
            this.ExportPanel.RefreshGrid();
        }

        /// <summary>Exports the tabs of a project to a PDF file.</summary>
        /// <param name="project">The project.</param>
        public void ExportTabsToPdf(Project project)
        {
            string filePath = string.Empty;

            // set PDF output file
            string fileName = project.UseCustomFileNameForPdfExport ? project.PdfExportFileName : string.Empty;

            // A custom name is either evaluated as an expression or resolved against the project's
            // file path. In both cases .pdf is then appended unless the name already ends with it,
            // so a custom name of report ends up as a path ending in report.pdf.
            if (project.UseCustomFileNameForPdfExport)
            {
                if (project.UseExpressionForPdfExportFileName)
                {
                    bool hasErrors;
                    filePath = ConversionHelper.GetExpressionResult(fileName, project, out hasErrors);

                    if (hasErrors)
                    {
                        throw new Exception("The file could not be exported as a pdf because there was an error in the expression designed to determine the filename.");
                    }
                }
                else
                {
                    filePath = ContractsUtil.GetFullPath(fileName, project.FilePath);
                }

                filePath = StringUtil.AppendIfNotEndsWith(filePath, ".pdf", true);
            }
            else
            {
                // Without a custom name, the PDF sits beside the project file with the same base
                // name. For example, folder\sales.morph gives folder\sales.pdf.
                string folder = Path.GetDirectoryName(project.FilePath);
                string projectName = Path.GetFileNameWithoutExtension(project.FilePath);
                filePath = Path.Combine(folder, projectName + ".pdf");
            }

            // determine the tabs to export
            List<string> tabsToExport = project.Tabs.Where(t => t.ExportToPdf).Select(t => t.Name).ToList();

            // create output document
            var outputDocument = new PdfDocument();

            // Pages follow the order of project.Tabs. Membership is tested by name, so any tab
            // that shares a name with a flagged tab is exported as well.
            foreach (Tab tab in project.Tabs)
            {
                if (!tabsToExport.Contains(tab.Name))
                {
                    continue;
                }

                // add a page
                PdfPage page = outputDocument.AddPage();
                page.Size = ImageLookup.GetPdfPageSize(project.PageSetup);
                page.Orientation = ImageLookup.GetPdfOrientation(project.PageSetup);

                // create grid
                this.ExportPanel.CreateGrid(tab);
                this.ExportPanel.ArrangeGrid();
                this.ExportPanel.RefreshGrid();

                // DoEvents runs between building the grid and drawing it, so pending dispatcher
                // work on the panel is handled before RenderGrid.
                WpfUtil.DoEvents();

                // render grid
                this.ExportPanel.RenderGrid(page, false);
            }

            // When no tab is flagged, one blank page with the project's page size and orientation
            // is added, so a file is still written.
            if (outputDocument.PageCount == 0)
            {
                PdfPage emptyPage = outputDocument.AddPage();
                emptyPage.Size = ImageLookup.GetPdfPageSize(project.PageSetup);
                emptyPage.Orientation = ImageLookup.GetPdfOrientation(project.PageSetup);
            }

            // save file
            const int MaxAttempts = 10;
            // Each attempt deletes any existing file and then saves. Only IOException is retried,
            // after a 250 ms pause, so ten failures wait about 2.25 s in all before the tenth
            // exception is thrown. Any other exception ends the export at once.
            for (int i = 1; i <= MaxAttempts; i++)
            {
                try
                {
                    if (File.Exists(filePath))
                    {
                        File.Delete(filePath);
                    }

                    outputDocument.Save(filePath);
                    break;
                }
                catch (IOException ioex)
                {
                    if (i == MaxAttempts)
                    {
                        throw ioex;
                    }

                    System.Threading.Thread.Sleep(250);
                }
            }
        }
    }
}
