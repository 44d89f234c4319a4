using Morph.DataDrivers.Xml;
using Xunit;

namespace Morph.Tests.Drivers;

public class ColumnPathsRegistryTests
{
    [Fact]
    public void Removing_the_descendants_of_a_path_keeps_a_sibling_whose_name_starts_with_it()
    {
        var registry = new ColumnPathsRegistry();
        registry.MarkPathAsSingle("item");
        registry.MarkPathAsAttribute("item/@id");
        registry.MarkPathAsSingle("item/name");
        registry.MarkPathAsRepeating("items");
        registry.MarkPathAsSingle("items/count");

        registry.RemoveDescendantPaths("item");

        Assert.Equal(new[] { "items", "items/count" }, registry.GetPathsList().OrderBy(p => p));
    }
}
