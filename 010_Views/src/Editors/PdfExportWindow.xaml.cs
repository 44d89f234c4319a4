using Morph.CSContracts;
using Morph.CSContracts.Util;
using PdfSharp.Pdf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;

namespace Editors {
    // Helper window to create PDF of module.
    internal sealed partial class PdfExportWindow : Window {
        public PdfExportWindow() {
            this.InitializeComponent();
            this.Icon = AppContext.GetAppIcon();
        }

        private void OnLoaded(object e, RoutedEventArgs s) {
            Preview.UpdatePageLayout();
        }

        /// <summary>
        /// Creates a PDF for each Group in the Module. For each Group, this function renders
        /// the group onto a new page in the PDF document.
        /// </summary>
        public void ExportPdf(Project project, Module module) {
            // Let the GUI update so that the page is size to content first.
            WpfUtil.DoEvents();

            // Compute filename.
            string fullPathName = string.Empty;
            // Only this value feeds the custom-name branch below; when the custom name is off it
            // stays empty and goes unused.
            string UseCustomFileNameForPdfExport = project.UseCustomFileNameForPdfExport ? project.PdfExportFileName : string.Empty;

            if (project.UseCustomFileNameForPdfExport) {
                // Make path absolute if relative.
                if (project.UseExpressionForPdfExportFileName) {
                    bool tempError;
                    // The resolved expression result is used as the path as it stands, with no
                    // GetFullPath step, so a relative result stays relative.
                    fullPathName = CollectionEvents.ResolveText(UseCustomFileNameForPdfExport, project, out tempError);

                    if (tempError) {
                        throw new Exception("Error evaluating expression for the PDF Export File Name. Please check the expression and try again.");
                    }
                } else {
                    fullPathName = ContractsUtil.GetFullPath(UseCustomFileNameForPdfExport, project.FilePath);
                }

                // Make sure file ends in .pdf
                fullPathName = StringUtil.AppendIfNotEndsWith(fullPathName, Constants.PdfFileExtension, true);
            } else {
                // The default name is the project file's name with its extension swapped, written
                // next to it; for example "C:\work\sales.proj" gives "C:\work\sales.pdf".
                string directoryName = Path.GetDirectoryName(project.FilePath);
                string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(project.FilePath);
                fullPathName = Path.Combine(directoryName, fileNameWithoutExtension + Constants.PdfFileExtension);
            }

            // Groups are matched by name, so a group whose name duplicates an included group's
            // name is rendered too.
            List<string> includedGroups = module.Groups.Where(x => x.IncludeInReport).Select(x => x.Name).ToList();

            // Create the PDF
            PdfDocument pdfDoc = new PdfDocument();
            // Pages follow the order of module.Groups, and a group whose preview has no elements
            // adds no page, so the PDF can end up with no pages; then no file is written.
            foreach (Group group in module.Groups) {
                if (includedGroups.Contains(group.Name)) {
                    // Show the Page from groupNumber
                    this.Preview.SetGroup(group);
                    // Refresh runs after SetGroup and before RebuildElements, so the elements are
                    // built from refreshed group data.
                    GroupReporter.Refresh(group);
                    this.Preview.RebuildElements();

                    // Do layout
                    this.Preview.UpdatePageLayout();

                    // Let the GUI update so that the page is sized to content properly.
                    WpfUtil.DoEvents();

                    // Add the Page to the PDF document
                    if (this.Preview.HasElements()) {
                        PdfPage page = pdfDoc.AddPage();
                        // Size and orientation are set before rendering so the render draws onto
                        // the final page dimensions.
                        page.Size = PageSetupMapper.GetPageSize(project.PageSetup);
                        page.Orientation = PageSetupMapper.GetPageOrientation(project.PageSetup);
                        Preview.RenderToPdf(page, false);
                    }
                }
            }

            if (pdfDoc.PageCount == 0) {
                return;
            }

            // retry in 250 ms intervals. will try to save PDF every 250ms for 2.5 seconds.
            const int maxRetries = 10;
            // Ten attempts with 250 ms waits between them give nine sleeps, about 2.25 seconds,
            // before the last IOException is rethrown.
            for (int attemptNum = 1; attemptNum <= maxRetries; attemptNum++) {
                try {
                    if (File.Exists(fullPathName)) {
                        // The existing file is removed first, so a file locked by a viewer fails
                        // here with an IOException and takes the retry path.
                        File.Delete(fullPathName);
                    }

                    pdfDoc.Save(fullPathName);
                    break;
                } catch (IOException ex) {
                    // if cant save, wait and try again...
                    if (attemptNum == maxRetries) {
                        throw ex;
                    } else {
                        Thread.Sleep(250);
                        continue;
                    }
                }
            }

        }
    }
}
