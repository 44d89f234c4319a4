using System.Globalization;
using Morph.CSContracts;
using Xunit;

namespace Morph.Tests.CSContracts;

// The thresholds of a facet (DecimalCollection) are saved as value elements in XML's invariant form ("1.5"), so a
// machine whose culture writes a decimal comma must read back the values that were saved.
public sealed class DecimalCollectionTests
{
    [Fact]
    public void Thresholds_saved_and_read_in_a_german_culture_come_back_as_saved()
    {
        var saved = CultureInfo.CurrentCulture;
        try
        {
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            var read = new DecimalCollection();
            read.Read(new DecimalCollection(new[] { 1.5m, 20m }).Save("Thresholds"));
            Assert.Equal(new[] { 1.5m, 20m }, read);
        }
        finally { CultureInfo.CurrentCulture = saved; }
    }
}
