using System.Linq;
using Morph.CSContracts.Actions;
using Morph.DataDrivers.Common.Mapping;
using Xunit;

namespace Morph.Tests.Drivers;

// The Airtable export passes its column mappings as (dataset column, Airtable field) pairs (Name1, Name2), with the key
// column paired to "_Id"; the row mapper asks the mapping which field a dataset column is sent as.
public sealed class OutputColumnMappingTests
{
    [Fact]
    public void A_dataset_column_is_sent_as_the_field_it_is_paired_with()
    {
        var pairs = new NamePairCollection();
        pairs.AddOrReplace("Name", "Full name");
        pairs.AddOrReplace("Key", "_Id");

        var overriding = OutputColumnMapping.Override(pairs.Select(p => (p.Name1, p.Name2)));
        var explicitOnly = OutputColumnMapping.Explicit(pairs.Select(p => (p.Name1, p.Name2)));

        Assert.Equal("_Id", overriding.GetResultingColumnName("Key"));
        Assert.Equal("Full name", overriding.GetResultingColumnName("Name"));
        Assert.Equal("Other", overriding.GetResultingColumnName("Other"));
        Assert.Equal("_Id", explicitOnly.GetResultingColumnName("Key"));
        Assert.Null(explicitOnly.GetResultingColumnName("Other"));
    }
}
