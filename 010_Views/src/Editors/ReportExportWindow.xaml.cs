/*
 * Renders the report pages marked for inclusion into one PDF and writes it to disk. ExportPdf
 * first works out the target path. It then loads each included page into the window's page control
 * UiPageToExport, lays it out and draws it onto a new PDF page. The same control is reused for
 * every page, so pages are rendered one after another. Pages without elements are skipped, no file
 * is written when no page was added, and the save is retried on I/O errors.
 */
using System;
using System.Linq;
using System.Windows;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using PdfSharp.Pdf;

namespace Editors
{
    internal sealed partial class ReportExportWindow : Window
    {
        public ReportExportWindow()
        {
            InitializeComponent();
            this.Icon = AppIcons.GetApplicationIcon();
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            UiPageToExport.ApplyPageLayout();
        }
        public void ExportPdf(Project sel_Project, Module ReportModule)
        {
            WpfUtil.DoEvents();
            string p_ReportSavePath = String.Empty;
            //save the file in the same folder as the diagram unless a custom report path is specified.
            var ReportFileName = ReportModule.Report.UseCustomFileNameForPdfExport ? ReportModule.Report.PdfExportFileName : String.Empty;

            // Generate the report save path.
            if (ReportModule.Report.UseCustomFileNameForPdfExport == true)
            {
                bool ContainsRCD;
                // With an expression, the file name is evaluated against the project; if the
                // evaluation reports ContainsRCD, the export throws instead of writing a file.
                if (ReportModule.Report.UseExpressionForPdfExportFileName)
                {
                    p_ReportSavePath = ColumnValues.EvaluateString(ReportFileName, sel_Project, out ContainsRCD);
                    if (ContainsRCD)
                    {
                        throw new Exception(Strings.LogMessage_NoRuntimeOutputHasBeenProvidedYet);
                    }
                }
                else
                {
                    // A plain custom name is turned into a full path using the project file's
                    // path.
                    p_ReportSavePath = ContractsUtil.GetFullPath(ReportFileName, sel_Project.FilePath);
                }
                // Adds the .pdf extension unless the path already ends with it, so "Summary"
                // becomes "Summary.pdf".
                p_ReportSavePath = StringUtil.AppendIfNotEndsWith(p_ReportSavePath, ".pdf", true);
            }
            else
            {
                // Default case: a project file "Plant.prj" gives "Plant.pdf" in the same folder.
                var DirName = System.IO.Path.GetDirectoryName(sel_Project.FilePath);

                var PrjName = System.IO.Path.GetFileNameWithoutExtension(sel_Project.FilePath);
                p_ReportSavePath = System.IO.Path.Combine(DirName, PrjName + ".pdf");
            }
            // Inclusion is matched by page name, so a page that shares its name with an included
            // page is exported too.
            var SelectedPageNames = ReportModule.Report.Pages.Where(e => e.IncludeInReport).Select(e => e.Name).ToList();
            var ReportDocument = new PdfDocument();
            foreach (var PageToExport in ReportModule.Report.Pages)
            {
                if (SelectedPageNames.Contains(PageToExport.Name))
                {
                    UiPageToExport.LoadPage(PageToExport);
                    UiPageToExport.ApplyPageLayout();
                    WpfUtil.DoEvents();

                    if (UiPageToExport.HasElements())
                    {
                        PdfPage PageToAdd = ReportDocument.AddPage();
                        // Paper size comes from the report-wide page setup, while orientation
                        // comes from each page's own setup, so pages can differ in orientation but
                        // not in size.
                        PageToAdd.Size = PageSizing.GetPdfSharpPageSize(ReportModule.Report.PageSetup);
                        PageToAdd.Orientation = PageSizing.GetPdfSharpPageOrientation(PageToExport.ActualPageSetup);

                        UiPageToExport.DrawToPdfPage(PageToAdd, false);
                    }
                }
            }
            // Nothing was rendered, so no file is written and any existing PDF at the path is left
            // in place.
            if (ReportDocument.PageCount == 0)
            {
                return;
            }
            {
                // Makes up to ten save attempts and deletes an existing file first. After each
                // IOException it waits 250 ms before retrying, about 2.25 s in total, and the
                // tenth failure is rethrown. Other exception types are not caught and end the
                // export at once.
                for (int i = 1; i <= 10; i++)
                {
                    try
                    {
                        if (System.IO.File.Exists(p_ReportSavePath))
                        {
                            System.IO.File.Delete(p_ReportSavePath);
                        }
                        ReportDocument.Save(p_ReportSavePath);

                        // Dont retry
                        break;
                    }
                    catch(System.IO.IOException Ex)
                    {
                        if (i == 10)
                        {
                            throw Ex;
                        }
                        System.Threading.Thread.Sleep(250);
                    }
                }
            }
        }
    }
}
