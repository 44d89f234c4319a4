using System.Linq;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.OAuth2;
using Newtonsoft.Json.Linq;
using Xunit;
using static Morph.Tests.Engine.ConnectorRunnerTests;

namespace Morph.Tests.Engine;

// The message senders of the dispatch, each against its service's API on 127.0.0.1.
public class MessageRunnerTests
{
    // Slack bot: the driver finds the channel by name in conversations.list, posts the message to its id with
    // chat.postMessage (the bot's token as bearer) and the run gives the input on.
    [Fact]
    public async Task Slack_bot_posts_the_message_to_the_channel_found_by_name()
    {
        var (listener, baseUrl) = Listen();
        using var _ = listener;
        Morph.DataDrivers.SlackBot.SlackBotDriver.ApiBaseUri = baseUrl + "/api";
        var served = Task.Run(async () =>
        {
            var list = await Reply(listener, "application/json",
                "{\"ok\":true,\"channels\":[{\"id\":\"C1\",\"name\":\"random\"},{\"id\":\"C2\",\"name\":\"builds\"}],\"response_metadata\":{\"next_cursor\":\"\"}}");
            var post = await Reply(listener, "application/json", "{\"ok\":true,\"channel\":\"C2\",\"ts\":\"1700000000.000100\"}");
            return (list, post);
        });
        var slack = new SlackBotAction { ParameterizedText = "Load done" };
        slack.Channel.ChannelName = "builds";
        slack.Channel.ChannelId = "C2";
        var connector = new SlackBotDataConnector { OAuth2Session = new OAuth2SessionToken { AccessToken = "xoxb-1" } };
        var context = Place(slack, slack, connector);

        var result = DispatchedRunnerTests.Dispatch(slack, context);

        var (list, post) = await served;
        Assert.Equal("/api/conversations.list?types=public_channel%2Cprivate_channel&limit=200", list.url);
        Assert.Equal("/api/chat.postMessage", post.url);
        var body = JObject.Parse(post.body);
        Assert.Equal(("C2", "Load done"), ((string)body["channel"], (string)body["text"]));
        Assert.Equal(new[] { "Id" }, result.Fields.Select(f => f.Name));
    }

    // Pushover: the first row goes as "column: value" lines to the recipient's user key with the connector's
    // application token, the title and the priority (form fields of 1/messages.json); the run gives the input on.
    [Fact]
    public async Task Pushover_sends_the_first_row_with_title_and_priority_to_the_recipient()
    {
        var (listener, baseUrl) = Listen();
        using var _ = listener;
        Morph.DataDrivers.Pushover.PushoverDriver.ApiBaseUri = baseUrl + "/1";
        var served = Task.Run(() => Reply(listener, "application/json", "{\"status\":1,\"request\":\"5042853c\"}"));
        var pushover = new SendPushoverMessageAction { Priority = PushoverMessagePriority.High, UseTitle = true };
        pushover.Recipient.Value = "uQiRzpo4DXghDmr9QzzfQu27cmVRsG";
        pushover.Title.Value = "Nightly load";
        var context = Place(pushover, pushover, new PushoverDataConnector { CustomApiKey = "azGDORePK8gMaC0QOYAMyEEuzJnyUi" });

        var result = DispatchedRunnerTests.Dispatch(pushover, context);

        var (url, body) = await served;
        var form = System.Web.HttpUtility.ParseQueryString(body);
        Assert.Equal("/1/messages.json", url);
        Assert.Equal(("azGDORePK8gMaC0QOYAMyEEuzJnyUi", "uQiRzpo4DXghDmr9QzzfQu27cmVRsG"), (form["token"], form["user"]));
        Assert.Equal(("Id: 1\n", "Nightly load", "1"), (form["message"].Replace("\r", ""), form["title"], form["priority"]));
        Assert.Equal(new[] { "Id" }, result.Fields.Select(f => f.Name));
    }
}
