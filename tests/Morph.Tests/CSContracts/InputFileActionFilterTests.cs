using Morph.CSContracts.Actions;
using Xunit;

namespace Morph.Tests.CSContracts;

// The desktop hands an input-file action's Filter to the file dialog (OpenFileDialog.Filter), which takes
// "label|pattern" pairs, as the other input-file actions give theirs ("JSON Files (*.json)|*.json").
public sealed class InputFileActionFilterTests
{
    [Fact]
    public void Parquet_import_filter_is_a_label_and_pattern_pair()
    {
        var parts = new ImportApacheParquetAction().Filter.Split('|');

        Assert.Equal(2, parts.Length);
        Assert.Equal("*.parquet", parts[1]);
    }
}
