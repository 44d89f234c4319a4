using Morph.CSContracts;
using Morph.CSContracts.PdfReporting;
using Xunit;

namespace Morph.Tests.CSContracts;

// A report page is laid out with the report's page setup unless it sets its own (ReportPage.ActualPageSetup, which
// the PDF export and the designer read); both setups are kept in the module's report as saved and read back.
public class ReportPageSetupTests
{
    [Fact]
    public void A_page_takes_the_report_setup_unless_it_sets_its_own_and_both_read_back()
    {
        var module = new Module("Main");
        module.Report.PageSetup = new ReportPageSetup { Size = PageSize.A4, Orientation = PageOrientation.Landscape };
        module.Report.Pages.Add(new ReportPage("Page 1"));
        module.Report.Pages.Add(new ReportPage("Page 2") { PageSetup = new PageSetup { UseReportPageSetup = false, Margin = PageMarin.WIDE } });

        var read = new Report(new Module("Main"));
        read.Read(module.Report.Save("Report"));

        Assert.Equal(PageSize.A4, read.PageSetup.Size);
        Assert.Same(read.PageSetup, read.Pages["Page 1"].ActualPageSetup);
        var own = read.Pages["Page 2"].ActualPageSetup;
        Assert.Equal((PageOrientation.Portrait, PageMarin.WIDE), (own.Orientation, own.Margin));
    }
}
