using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FSharp.Core;
using Morph.Engine.RunSession;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Newtonsoft.Json.Linq;
using Xunit;
using static Morph.Tests.Server.WebConsole.WebConsoleSignInTests;

namespace Morph.Tests.Server.WebConsole;

// The journal read over HTTP: finished workflows that the journal's own write side (the queue of the actions journal
// the program starts, written to journal.db of the system folder; a computation the server ends reaches it through the
// event bus) stores are listed by the journal API newest first,
// a page at a time with the token of the next page, for an administrator only, and filtered by their project; a user
// action beside them is listed with the user actions only. One entry is read by its id (an administrator may view it).
public class WebConsoleJournalTests
{
    static JournalEventFullRecord Event(long id, string name, string category, string project = "/projects/sales.morph") => new(
        FSharpOption<string>.Some("Default"),
        new EventMetadataSection(id, name, category, 1, new DateTime(2026, 3, 4, 5, 6, 7, DateTimeKind.Utc)),
        new SerializedInitiatorContextSection("User", "Web", "alice", null, "UserPassword", null),
        new SerializedEventSourceSection("RegularTask", "8d0e5c6e-54a8-4d39-9d8c-6d1f0f0b6a11"),
        FSharpOption<ProjectDetailsSection>.Some(new ProjectDetailsSection(project, null)),
        FSharpOption<RunSessionFinishedEventPayloadSection>.Some(new RunSessionFinishedEventPayloadSection(
            "Task", null, "Failure", null, null, 1, 0, 1200, null, new DateTime(2026, 3, 4, 5, 6, 5, DateTimeKind.Utc))),
        null);

    [Fact]
    public async Task Finished_workflows_written_to_the_journal_are_read_a_page_at_a_time_over_http()
    {
        using var factory = WebConsoleSignInTests.Server();
        using var client = factory.CreateClient();
        var passwordHash = CreateUser(factory.Services, "Alice", "s3cret-pw");
        var nonce = await Nonce(client);
        var login = await client.PostAsJsonAsync("/Account/Login", new { UserName = "alice", Password = HexSha256(passwordHash + nonce + "s1"), RequestToken = nonce, ClientSeed = "s1", Provider = 1 });
        var token = Field(await Json(login), "Token");
        var journal = factory.Services.GetRequiredService<IActionsJournalService>();
        foreach (var record in new[] { Event(11, "computation.finished", "computation.events"), Event(12, "computation.finished", "computation.events", "/projects/stock.morph"),
                     Event(13, "space.created", "events") })
        {
            await journal.EnqueueEventRecordAsync(record);
        }
        // A task run the scheduler started ends (canceled): the server's own event, journaled by the program.
        var scheduler = new InitiatorContext(InitiatorType.NewSystem(new SystemInitiatorDetail(InitiatorSystemSubtype.NewScheduler(Guid.Empty))),
            InitiatorAuthentication.System, ClientDetails.None(), null, null, null, null);
        factory.Services.GetRequiredService<IEventBusService>().EnqueueEvent(new ComputationFinishedEvent(scheduler,
            FSharpOption<ProjectDetails>.Some(new ProjectDetails("/projects/sales.morph", null)), RunSessionSourceType.NewRegularTask(Guid.Empty), "Default",
            Array.Empty<RecentStatusItem>(), ComputationResult.Canceled, Array.Empty<AssignedParameter>(), DateTime.UtcNow, Array.Empty<RecentWarningItem>(), 0, null, 0, "run-1"));
        JObject all = null;
        for (var i = 0; i < 50 && all?["values"]?.Count() != 3; i++)
        {
            await Task.Delay(100);
            all = await Json(await client.SendAsync(Get("/api/v1/journal/workflows/all/Backward", token)));
        }
        var run = Field(all["values"]![0]!, "Id");

        var refused = await client.GetAsync("/api/v1/journal/workflows/all/Backward?maxItems=2");
        var first = await Json(await client.SendAsync(Get("/api/v1/journal/workflows/all/Backward?maxItems=2", token)));
        var next = await Json(await client.SendAsync(Get($"/api/v1/journal/workflows/all/Backward/{(string)first["nextPageToken"]}?maxItems=2", token)));
        var filtered = await Json(await client.SendAsync(new HttpRequestMessage(HttpMethod.Post, "/api/v1/journal/workflows/filter/Backward")
        {
            Headers = { { "X-TordaNix-Auth", token } },
            Content = JsonContent.Create(new { ProjectPath = new[] { "/projects/stock.morph" } })
        }));
        var userActions = await Json(await client.SendAsync(Get("/api/v1/journal/user-actions/all/Backward", token)));
        var details = await Json(await client.SendAsync(Get($"/api/v1/journal/details/{run}", token)));

        Assert.Equal(401, (int)refused.StatusCode);
        Assert.Equal(new[] { run, "12" }, first["values"]!.Select(v => Field(v, "Id")));
        Assert.Equal("12", (string)first["nextPageToken"]);
        Assert.Equal(JTokenType.Null, first["prevPageToken"]!.Type);
        Assert.Equal(new[] { "11" }, next["values"]!.Select(v => Field(v, "Id")));
        Assert.Equal(JTokenType.Null, next["nextPageToken"]!.Type);
        Assert.Equal("11", (string)next["prevPageToken"]);
        Assert.Equal(new[] { "12" }, filtered["values"]!.Select(v => Field(v, "Id")));
        Assert.Equal(new[] { "13" }, userActions["values"]!.Select(v => Field(v, "Id")));
        Assert.Equal(run, Field(details, "Id"));
        Assert.Contains("Canceled.By_User", details.ToString());
        Assert.Contains(Guid.Empty.ToString(), details.ToString());
    }
}
