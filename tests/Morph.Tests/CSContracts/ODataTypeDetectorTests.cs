using System.Threading;
using Morph.CSContracts;
using Morph.DataServices;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.CSContracts;

// The type the web console's OData endpoint editor proposes for a column (autodetect), from the column's values.
public class ODataTypeDetectorTests
{
    [Fact]
    public void Numbers_with_decimals_beyond_the_date_range_are_published_as_decimals()
    {
        var field = new Field("amount", Compression.compressCells(CancellationToken.None, new[] { Cell.NewNumber(10000000.5m), Cell.NewNumber(20000000m) }));

        var (_, _, type) = ODataTypeDetector.DetectBasicExportType(field);

        Assert.Equal(ODataExportType.Decimal, type);
    }
}
