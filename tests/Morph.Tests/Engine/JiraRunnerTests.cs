using System.Linq;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Morph.Tests.Engine;

// The Jira import and command through the dispatch, against a Jira server on 127.0.0.1 (REST API v2, a personal
// access token).
public class JiraRunnerTests
{
    private static JiraDataConnector Connector(string baseUrl) => new JiraDataConnector
    {
        SiteUrl = baseUrl + "/jira",
        AuthenticationType = JiraAuthenticationType.PersonalAccessToken,
        PersonalAccessToken = "pat-1",
    };

    // The driver's status path and the records root of its columns are hidden strings: it asks for the marker
    // path and finds no records at the marker root of the served status list, so the import gives no columns.
    [Fact]
    public async Task Import_of_issue_statuses_asks_the_status_list()
    {
        var (listener, baseUrl) = ConnectorRunnerTests.Listen();
        using var _ = listener;
        var served = Task.Run(() => ConnectorRunnerTests.Reply(listener, "application/json", "[{\"id\":\"3\",\"name\":\"In Progress\"}]"));
        var action = new ImportJiraAction { ImportMode = JiraImportMode.ListIssueStatuses };
        var context = ConnectorRunnerTests.Place(action, action, Connector(baseUrl));

        var result = DispatchedRunnerTests.Dispatch(action, context);

        Assert.Equal("/jira/rest/api/2/_-1523448773", (await served).url);
        Assert.Empty(result.Fields);
    }

    [Fact]
    public async Task Create_issue_posts_the_issue_fields_and_passes_the_input_through()
    {
        var (listener, baseUrl) = ConnectorRunnerTests.Listen();
        using var _ = listener;
        var served = Task.Run(() => ConnectorRunnerTests.Reply(listener, "application/json", "{\"id\":\"10001\",\"key\":\"OPS-7\"}"));
        var action = new JiraCommandAction { CommandType = JiraCommandType.CreateIssue };
        action.CommandCreateIssue.ProjectKey = new TypifiedText(TypifiedTextType.Text) { Value = "OPS" };
        action.CommandCreateIssue.Summary = new TypifiedText(TypifiedTextType.Text) { Value = "Load failed" };
        action.CommandCreateIssue.IssueType = new TypifiedText(TypifiedTextType.Text) { Value = "Bug" };
        action.CommandCreateIssue.Description = "See the log.";
        var context = ConnectorRunnerTests.Place(action, action, Connector(baseUrl));

        var result = DispatchedRunnerTests.Dispatch(action, context);

        var (url, body) = await served;
        var fields = JObject.Parse(body)["fields"]!;
        Assert.Equal("/jira/rest/api/2/_-1523447688", url);
        Assert.Equal(("OPS", "Load failed", "Bug", "See the log."),
            ((string)fields["project"]!["key"], (string)fields["summary"], (string)fields["issuetype"]!["name"], (string)fields["description"]));
        Assert.Equal(new[] { "Id" }, result.Fields.Select(f => f.Name));
    }
}
