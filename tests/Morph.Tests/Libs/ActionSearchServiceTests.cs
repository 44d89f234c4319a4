using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.Ai.ActionSearch;
using Xunit;

namespace Morph.Tests.Libs;

// The action panel's text search as ActionSearchCoordinator runs it: the service indexes the action types by
// their help topic and finds "Generate documentation" (mini help "Generate HTML documentation for an ...")
// by a word of its description, and by "a", whose synonym "an" is the only word of it that "a" meets.
public class ActionSearchServiceTests
{
    [Fact]
    public async Task Finds_an_action_by_a_word_of_its_description_and_by_a_synonym()
    {
        var service = new ActionSearchService();
        await service.Initialize(null, CancellationToken.None);

        var byWord = service.SearchTextHits("html", ActionSearchService.SearchOptions.Default, CancellationToken.None);
        var bySynonym = service.SearchTextHits("a", ActionSearchService.SearchOptions.Default, CancellationToken.None);

        Assert.Contains(byWord, hit => hit.Action.HelpTopicTag == "generatedocumentation");
        Assert.Contains(bySynonym, hit => hit.Action.HelpTopicTag == "generatedocumentation");
        Assert.DoesNotContain(byWord, hit => hit.Action.HelpTopicTag == "sandbox");
    }

    // A verb finds the actions whose description names its noun: "execute" and "execution" share the stem
    // "execut" ("-ion" after "t" is dropped), so "Breakpoint" (mini help "Stop project execution. ...") is found.
    [Fact]
    public async Task Finds_an_action_by_the_verb_of_a_noun_in_its_description()
    {
        var service = new ActionSearchService();
        await service.Initialize(null, CancellationToken.None);

        var hits = service.SearchTextHits("execute", ActionSearchService.SearchOptions.Default, CancellationToken.None);

        Assert.Contains(hits, hit => hit.Action.HelpTopicTag == "breakpoint");
    }
}
