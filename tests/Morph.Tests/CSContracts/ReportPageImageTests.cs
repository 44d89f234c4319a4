using System.IO;
using Morph.CSContracts;
using Morph.CSContracts.PdfReporting;
using Xunit;
using ReportImage = Morph.CSContracts.Reporting.ReportImage;

namespace Morph.Tests.CSContracts;

// The report designer places images on report pages, and the page copy and paste (ReportPagesView) saves a page
// and reads it back, looking for its ReportImage elements to restore their bytes: an image must read back.
public class ReportPageImageTests
{
    // An image the designer places on a page (its bytes, ImageData, which the page draws into the PDF) is saved with
    // the project and is there again when the project is read back.
    [Fact]
    public void An_image_placed_on_a_page_reads_back_with_the_project()
    {
        var project = new Project();
        var page = new ReportPage("Page 1");
        project.StartModule.Report.Pages.Add(page);
        page.ReportObjects.Add(new ReportImage("logo.png") { ImageData = new byte[] { 1, 2, 3 } });
        string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + Project.STR_FileExtension);
        try
        {
            project.SaveFile(path);
            var read = new Project();
            read.ReadFile(path);

            var image = Assert.IsType<ReportImage>(Assert.Single(read.StartModule.Report.Pages["Page 1"].ReportObjects));
            Assert.Equal(new byte[] { 1, 2, 3 }, image.ImageData);
        }
        finally
        {
            File.Delete(path);
        }
    }
}
