/*
 * Renders a module's report pages into a PDF with PdfSharp and saves the file next to the project
 * or at a custom path. ExportReport first picks the target path. It then loads each page marked
 * for inclusion into the hosted ReportDesigner, refreshes it and pumps pending UI work. Only pages
 * for which the designer reports data get a PDF page. An empty result throws, and saving is
 * retried on IOException.
 */
#nullable disable
namespace App.Dialogs
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Windows;
  using System.IO;
  using System.Threading;
  using Morph;
  using Morph.CSContracts;
  using Morph.CSContracts.Util;
  using Morph.CSContracts.PdfReporting;

  /// <summary>
  /// Interaction logic for ReportDesigner.xaml
  /// </summary>
  internal sealed partial class ReportDesignerWindow : Window
  {
    // ***************************************************************
    // Constructor(s)
    // ***************************************************************

    public ReportDesignerWindow()
    {
      InitializeComponent();
      this.Icon = Global.Icon;
    }

    // ***************************************************************
    // Private method region
    // ***************************************************************

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      ReportDesigner.Refresh();
    }

    public void ExportReport(Project project, Module module)
    {
      // Pumps pending UI work before the designer is reused for export.
      WpfUtil.DoEvents();

      string reportPath = String.Empty;

      if (module.Report.UseCustomFileNameForPdfExport)
      {
        string pdfExportFileName = module.Report.UseCustomFileNameForPdfExport ? module.Report.PdfExportFileName : String.Empty;

        if (module.Report.UseCustomFileNameForPdfExport)
        {
          if (module.Report.UseExpressionForPdfExportFileName)
          {
            bool hasError;
            // The custom name is evaluated as an expression against the project, and any
            // evaluation error aborts the export.
            reportPath = pdfExportFileName.EvaluateExpressionsString(project, out hasError);
            if (hasError)
            {
              throw new Exception("Have error evaluating report pdf export filename expression.");
            }
          }
          else
          {
            // A plain custom name is resolved against the project file path.
            reportPath = pdfExportFileName.GetFullPath(project.FilePath);
          }
          reportPath = reportPath.AppendIfNotEndsWith(BuiltinTaskKeys.ReportFileExtension, true);
        }
      }
      else
      {
        // Default path: a project file "folder/demo.ext" gives "folder/demo" plus
        // ReportFileExtension.
        string projectFolderPath = Path.GetDirectoryName(project.FilePath);
        string projectFileNameStub = Path.GetFileNameWithoutExtension(project.FilePath);
        reportPath = Path.Combine(projectFolderPath, projectFileNameStub + BuiltinTaskKeys.ReportFileExtension);
      }

      // Pages are matched by name, so any page that shares a name with an included page is
      // exported as well.
      List<string> includedPageNames = module.Report.Pages.Where(x => x.IncludeInReport).Select(x => x.Name).ToList();

      PdfSharp.Pdf.PdfDocument reportDocument = new PdfSharp.Pdf.PdfDocument();

      foreach (ReportPage page in module.Report.Pages)
      {
        if (includedPageNames.Contains(page.Name))
        {
          ReportDesigner.Initialize(page);
          ReportDesigner.Refresh();
          // Lets the designer finish rendering the newly loaded page before HasData and
          // ExportToPdf read it.
          WpfUtil.DoEvents();

          if (ReportDesigner.HasData())
          {
            PdfSharp.Pdf.PdfPage pdfPage = reportDocument.AddPage();
            // Page size comes from the report-wide page setup, while orientation comes from each
            // page's own setup.
            pdfPage.Size = module.Report.PageSetup.ToPageSize();
            pdfPage.Orientation = page.ActualPageSetup.ToPdfPageOrientation();

            ReportDesigner.ExportToPdf(pdfPage, false);
          }
        }
      }

      if (reportDocument.PageCount == 0)
      {
        throw new InvalidOperationException("The report has no pages to export.");
      }

      const int maxAttempts = 10;
      // Up to 10 attempts with 250 ms between them, roughly 2.25 s of waiting in total; the tenth
      // IOException is rethrown, and the first successful save breaks out of the loop.
      for (int i = 1; i <= maxAttempts; i++)
      {
        try
        {
          if (File.Exists(reportPath))
          {
            File.Delete(reportPath);
          }

          reportDocument.Save(reportPath);
        }
        catch (IOException)
        {
          if (i == maxAttempts)
            throw;
          Thread.Sleep(250);
          continue;
        }

        break;
      }
    }
  }
}
