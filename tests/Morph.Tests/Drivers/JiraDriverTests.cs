using System.Net;
using System.Text;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.Jira;
using Xunit;

namespace Morph.Tests.Drivers;

public class JiraDriverTests
{
    /// <summary>
    /// The Jira editor's test button (JiraDriver.TestConnectionAsync) against a Jira server on 127.0.0.1 with a personal
    /// access token: the driver asks REST API v2 for the signed-in user under the site URL, the token as a Bearer token.
    /// </summary>
    [Fact]
    public async Task Connection_test_sends_the_personal_access_token_as_a_bearer_token()
    {
        var (listener, baseUrl) = Morph.Tests.Engine.ConnectorRunnerTests.Listen();
        using var server = listener;
        var served = Task.Run(async () =>
        {
            var context = await listener.GetContextAsync();
            var seen = (context.Request.RawUrl, context.Request.Headers["Authorization"]);
            context.Response.ContentType = "application/json";
            await context.Response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes("{\"name\":\"ann\"}"));
            context.Response.Close();
            return seen;
        });
        var connector = new JiraDataConnector
        {
            SiteUrl = baseUrl + "/jira",
            AuthenticationType = JiraAuthenticationType.PersonalAccessToken,
            PersonalAccessToken = "pat-1",
        };
        using var driver = new JiraDriver(connector);

        await driver.TestConnectionAsync(CancellationToken.None);

        Assert.Equal(("/jira/rest/api/2/myself", "Bearer pat-1"), await served);
    }
}
