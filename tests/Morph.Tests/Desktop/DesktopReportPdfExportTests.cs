using System.IO;
using System.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.PdfReporting;
using Morph.CSContracts.Util;
using Morph.Engine;
using Morph.Engine.Expressions;
using Xunit;

namespace Morph.Tests.Desktop;

// The desktop's PDF export command (010 ReportPdfExporter.ExportReportToPdf): the dialog's page choice and file name
// settings are written back onto the module's report (IncludeInReport, UseCustomFileNameForPdfExport,
// UseExpressionForPdfExportFileName, PdfExportFileName) and saved with the project; the file is named by the
// expression evaluated over the selected module (WindowHelper.EvaluateFormula: Formula.EvaluateGlobalFormulaNoWarnings;
// the module bar evaluates the module's parameters when it selects the module), made full beside the project file
// (ContractsUtil.GetFullPath) and given the .pdf extension.
public class DesktopReportPdfExportTests
{
    [Fact]
    public void The_export_settings_read_back_and_the_expression_names_the_file_beside_the_project()
    {
        var project = new Project();
        Module module = project.StartModule;
        module.Parameters.Add(new TextParameter("Region", "North"));
        module.Report.Pages.Add(new ReportPage("Page 1"));
        module.Report.Pages.Add(new ReportPage("Page 2") { IncludeInReport = false });
        module.Report.UseCustomFileNameForPdfExport = true;
        module.Report.UseExpressionForPdfExportFileName = true;
        module.Report.PdfExportFileName = "\"sales_\" & {Region}";
        string folder = Directory.CreateTempSubdirectory("morph-desktop-pdf").FullName;
        string path = Path.Combine(folder, "sales" + Project.STR_FileExtension);
        try
        {
            project.SaveFile(path);
            var read = new Project();
            read.ReadFile(path);

            Parameters.EvaluateInModule(read.SelectedModule);
            Report report = read.SelectedModule.Report;
            Assert.Equal(new[] { "Page 1" }, report.Pages.Where(p => p.IncludeInReport).Select(p => p.Name));
            Assert.True(report.UseCustomFileNameForPdfExport && report.UseExpressionForPdfExportFileName);
            string name = Formula.EvaluateGlobalFormulaNoWarnings(report.PdfExportFileName, new Model(read.SelectedModule)).Content;
            string file = StringUtil.AppendIfNotEndsWith(ContractsUtil.GetFullPath(name, read.FilePath), ".pdf", true);
            Assert.Equal(Path.Combine(folder, "sales_North.pdf"), file);
        }
        finally
        {
            Directory.Delete(folder, true);
        }
    }
}
