using System.Net;
using System.Text;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Parameters;
using Morph.DataDrivers.Ntfy;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Morph.Tests.Drivers;

public class NtfyDriverTests
{
    /// <summary>
    /// A Ntfy message to a server on 127.0.0.1: the driver posts the topic, the text, the priority and an
    /// open-url button as JSON to the connector's host, with the connector's user as Basic credentials.
    /// </summary>
    [Fact]
    public async Task Message_with_an_open_url_button_is_posted_to_the_host()
    {
        var (listener, baseUrl) = Morph.Tests.Engine.ConnectorRunnerTests.Listen();
        using var server = listener;
        var served = Task.Run(async () =>
        {
            var context = await listener.GetContextAsync();
            var seen = (context.Request.HttpMethod, context.Request.Headers["Authorization"],
                JObject.Parse(await new StreamReader(context.Request.InputStream).ReadToEndAsync()));
            context.Response.ContentType = "application/json";
            await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes("{\"id\":\"m1\",\"event\":\"message\"}"));
            context.Response.Close();
            return seen;
        });
        var action = new SendNtfyMessageAction
        {
            Topic = new TypifiedText(TypifiedTextType.Text) { Value = "builds" },
            ContentType = NtfyMessageContentType.ParameterizedText,
            ParameterizedText = "Nightly load done",
        };
        action.NtfyButtons.Add(new NtfyButton(null, NtfyButtonType.OpenUrl)
        {
            Label = new TypifiedText(TypifiedTextType.Text) { Value = "Open" },
            Url = new TypifiedText(TypifiedTextType.Text) { Value = "http://example.test/run/7" },
        });
        using var driver = new NtfyDriver(new NtfyDataConnector { HostName = baseUrl + "/", Username = "u", UserPassword = "p" });

        var reply = await driver.SendMessage(action, new ParameterCollection(), null, CancellationToken.None);

        var (method, authorization, body) = await served;
        Assert.Equal("POST", method);
        Assert.Equal("Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("u:p")), authorization);
        Assert.Equal("builds", (string)body["topic"]);
        Assert.Equal("Nightly load done", (string)body["message"]);
        var button = (JObject)body["actions"]![0]!;
        Assert.Equal(("view", "Open", "http://example.test/run/7"), ((string)button["action"], (string)button["label"], (string)button["url"]));
        Assert.Equal("m1", (string)JObject.Parse(reply)["id"]);
    }
}
