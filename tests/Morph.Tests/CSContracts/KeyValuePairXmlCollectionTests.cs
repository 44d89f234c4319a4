extern alias launcher;

using Xunit;
using KeyValuePairXmlCollection = launcher::KeyValuePairXmlCollection;

namespace Morph.Tests.CSContracts;

// The launcher's name/display pairs (013 KeyValuePairXmlCollection) are saved as Property elements with name and display
// attributes, so that its Read takes back the pairs it was given.
public sealed class KeyValuePairXmlCollectionTests
{
    [Fact]
    public void Pairs_given_to_the_collection_are_saved_under_name_and_display_and_read_back()
    {
        var saved = new KeyValuePairXmlCollection(new[] { new Morph.CSContracts.KeyValuePair("server.local", "AB:CD") }).Save("Properties");
        var read = new KeyValuePairXmlCollection();
        read.Read(saved);

        Assert.Equal("server.local", (string)saved.Element("Property")!.Attribute("name")!);
        Assert.Equal("AB:CD", Assert.Single(read).Value);
    }
}
