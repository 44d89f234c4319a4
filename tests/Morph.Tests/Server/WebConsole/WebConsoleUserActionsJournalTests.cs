using System;
using System.Linq;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FSharp.Core;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.FSLogic.ActionsJournal;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Newtonsoft.Json.Linq;
using Xunit;
using static Morph.Tests.Server.WebConsole.WebConsoleSignInTests;

namespace Morph.Tests.Server.WebConsole;

// The user actions journal of the started program: a sign-in opens a session, the session service raises its start on
// the event bus, and the user actions hub the program registers journals it; the journal API lists it with the user
// actions (category "events", a user as initiator); a user action in a space is journaled with its space, a change of a
// gateway endpoint with its endpoint.
public class WebConsoleUserActionsJournalTests
{
    [Fact]
    public async Task A_sign_in_is_journaled_among_the_user_actions()
    {
        using var factory = WebConsoleSignInTests.Server();
        using var client = factory.CreateClient();
        // The web console's own client id: its requests are a web user's (other clients are API calls, not user actions).
        client.DefaultRequestHeaders.Add("X-Client-Id", "TordaNix WebUI/1.0");
        var passwordHash = CreateUser(factory.Services, "Alice", "s3cret-pw");
        var nonce = await Nonce(client);
        var login = await client.PostAsJsonAsync("/Account/Login", new { UserName = "alice", Password = HexSha256(passwordHash + nonce + "s1"), RequestToken = nonce, ClientSeed = "s1", Provider = 1 });
        var token = Field(await Json(login), "Token");

        JObject userActions = null;
        for (var i = 0; i < 200 && !(userActions?["values"]?.Any() ?? false); i++)
        {
            await Task.Delay(100);
            userActions = await Json(await client.SendAsync(Get("/api/v1/journal/user-actions/all/Backward", token)));
        }

        var entry = Assert.Single(userActions!["values"]!);
        Assert.Contains("UserSessionStartedEvent", entry.ToString());
        Assert.Contains("Alice", entry.ToString());
    }

    // A user action in a space is journaled with its space (the journal filters the user actions by it).
    [Fact]
    public void A_user_action_in_a_space_is_journaled_with_its_space()
    {
        using var factory = WebConsoleSignInTests.Server();
        using var client = factory.CreateClient();
        var space = factory.Services.GetRequiredService<ISpacesManager>().Spaces.Single(s => s.Name == "Default");
        var scheduler = new InitiatorContext(InitiatorType.NewSystem(new SystemInitiatorDetail(InitiatorSystemSubtype.NewScheduler(Guid.Empty))),
            InitiatorAuthentication.System, ClientDetails.None(), null, null, null, null);

        // The bus numbers an event as it takes it.
        var folderCreated = new FolderCreatedEvent(scheduler, space, "/reports") { _eventId = FSharpOption<long>.Some(1) };

        var boardOpened = new BoardOpenedEvent(scheduler, space.Name, "Sales", Guid.NewGuid()) { _eventId = FSharpOption<long>.Some(2) };

        var record = factory.Services.GetRequiredService<EventBaseWithContextSerializer>().ToJournalEventFullRecord(folderCreated);
        var boardRecord = factory.Services.GetRequiredService<EventBaseWithContextSerializer>().ToJournalEventFullRecord(boardOpened);

        Assert.Equal("Default", record.SpaceName.Value);
        Assert.Equal("Default", boardRecord.SpaceName?.Value);
    }

    // A user's change of a gateway endpoint (the web hook endpoint a task can be bound to) is journaled with the endpoint.
    [Fact]
    public async Task A_gateway_endpoint_change_is_journaled_with_its_endpoint()
    {
        using var factory = WebConsoleSignInTests.Server();
        using var client = factory.CreateClient();
        var passwordHash = CreateUser(factory.Services, "Alice", "s3cret-pw");
        var nonce = await Nonce(client);
        var login = await client.PostAsJsonAsync("/Account/Login", new { UserName = "alice", Password = HexSha256(passwordHash + nonce + "s1"), RequestToken = nonce, ClientSeed = "s1", Provider = 1 });
        var token = Field(await Json(login), "Token");
        var alice = new InitiatorContext(InitiatorType.NewUser(new UserInitiatorDetail(InitiatorUserSubtype.Web)), InitiatorAuthentication.NewUserPassword("Alice"),
            ClientDetails.None(), null, null, null, null);

        factory.Services.GetRequiredService<IEventBusService>().EnqueueEvent(new GatewayEndpointDeletedEvent(alice, "hook-1"));
        JToken deleted = null;
        for (var i = 0; i < 200 && deleted == null; i++)
        {
            await Task.Delay(100);
            var userActions = await Json(await client.SendAsync(Get("/api/v1/journal/user-actions/all/Backward", token)));
            deleted = userActions["values"]!.FirstOrDefault(v => Field(v, "eventName") == nameof(GatewayEndpointDeletedEvent));
        }

        Assert.NotNull(deleted);
        Assert.Equal("hook-1", (string)deleted["eventSource"]!["sd"]);
    }

    // The administrator's change of a space repository's write password (the web console's repository settings) is
    // journaled among the user actions.
    [Fact]
    public async Task A_repository_password_change_is_journaled()
    {
        using var factory = WebConsoleSignInTests.Server();
        using var client = factory.CreateClient();
        client.DefaultRequestHeaders.Add("X-Client-Id", "TordaNix WebUI/1.0");
        var passwordHash = CreateUser(factory.Services, "Alice", "s3cret-pw");
        var nonce = await Nonce(client);
        var login = await client.PostAsJsonAsync("/Account/Login", new { UserName = "alice", Password = HexSha256(passwordHash + nonce + "s1"), RequestToken = nonce, ClientSeed = "s1", Provider = 1 });
        var token = Field(await Json(login), "Token");

        var changed = await client.SendAsync(new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Post, "/api/v1/spaces/Default/repository/changeWritePassword")
            { Headers = { { "X-TordaNix-Auth", token } }, Content = JsonContent.Create(new { NewWritePassword = "write-pw" }) });
        JToken entry = null;
        for (var i = 0; i < 200 && entry == null; i++)
        {
            await Task.Delay(100);
            var userActions = await Json(await client.SendAsync(Get("/api/v1/journal/user-actions/all/Backward", token)));
            entry = userActions["values"]!.FirstOrDefault(v => Field(v, "eventName") == nameof(RepositoryWritePasswordChangedEvent));
        }

        Assert.Equal(200, (int)changed.StatusCode);
        Assert.NotNull(entry);
    }
}
