using System;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Morph.CSContracts.ActionSearch;
using Morph.CSContracts.FileOrigins;
using Xunit;

namespace Morph.Tests.Contracts;

// The origin a project records of its server copy (FileOrigin), and the action search's query
// expansion as the capability search uses it (ActionSearchUtils).
public class ActionsFileOriginTests
{
    [Fact]
    public void Linked_origin_survives_save_and_read()
    {
        var date = new DateTime(2026, 3, 4, 5, 6, 7, DateTimeKind.Utc);
        var origin = new FileOrigin.Linked(1234, date, @"\projects\sales.morph", "editor", "server-hash");
        var project = new XElement("project");

        origin.Save(project);
        var read = new FileOrigin.None().Read(project);

        var linked = Assert.IsType<FileOrigin.Linked>(read);
        Assert.Equal(1234, linked.OriginalFileSize);
        Assert.Equal(date, linked.OriginalFileDateTime);
        Assert.Equal(@"\projects\sales.morph", linked.ProjectPath);
        Assert.Equal("server-hash", linked.OriginHash);
    }

    [Theory]
    [InlineData(null)]
    [InlineData("other.AAAA")]
    public void Missing_or_foreign_origin_reads_as_none(string value)
    {
        var project = new XElement("project");
        if (value != null)
            project.SetAttributeValue(FileOrigin.Name, value);

        Assert.IsType<FileOrigin.None>(new FileOrigin.None().Read(project));
    }

    [Fact]
    public void Search_words_match_through_synonyms_in_order()
    {
        var searchWords = ActionSearchUtils.TokenizeExpandQuery("large file").ToList();
        var haystack = ActionSearchUtils.TokenizeExpandQuery("Upload a big file", false);

        Assert.Equal(2, ActionSearchUtils.InorderMatchCount(searchWords, haystack, CancellationToken.None));
    }
}
