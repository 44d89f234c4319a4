using Morph.CSContracts.PdfReporting;
using Xunit;
using ReportImage = Morph.CSContracts.Reporting.ReportImage;

namespace Morph.Tests.CSContracts;

// The report designer places images on report pages, and the page copy and paste (ReportPagesView) saves a page
// and reads it back, looking for its ReportImage elements to restore their bytes: an image must read back.
public class ReportPageImageTests
{
    [Fact]
    public void An_image_on_a_page_reads_back()
    {
        var page = new ReportPage("Page 1");
        page.ReportObjects.Add(new ReportImage("logo.png") { SerializedImage = "AQID" });

        var read = new ReportPage();
        read.Read(page.Save("Page"));

        var image = Assert.IsType<ReportImage>(Assert.Single(read.ReportObjects));
        Assert.Equal(("logo.png", "AQID"), (image.FileName, image.SerializedImage));
    }
}
