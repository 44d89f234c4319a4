using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Morph.CSContracts.Computations;
using Morph.DataDrivers.ExtendedMorphSdk;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.UserPermissions;
using Morph.Server.FSLogic.Models.UsersRepositoryDbRequests;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using ServerDto = Morph.Server.Dto.V1.Computations;

namespace Morph.Tests.Server.WebConsole;

// What the server writes and what the desktop's server SDK client reads of it: the answers of the started web console
// (its DTO builders, written by Newtonsoft with the console's settings) read through the 005 server SDK clients and their
// mappers, checked for the values the server sent (not a default or an "unknown" in their place).
[Collection("Licensing service")]
public class WebConsoleSdkWireTests
{
    // The requests the started program receives (path and query), as its actions read them.
    internal sealed class Requests : Microsoft.AspNetCore.Hosting.IStartupFilter
    {
        public readonly System.Collections.Concurrent.ConcurrentQueue<(string Path, Microsoft.AspNetCore.Http.IQueryCollection Query)> Seen = new();

        public Action<Microsoft.AspNetCore.Builder.IApplicationBuilder> Configure(Action<Microsoft.AspNetCore.Builder.IApplicationBuilder> next) => app =>
        {
            Microsoft.AspNetCore.Builder.UseExtensions.Use(app, (context, nextStep) => { Seen.Enqueue((context.Request.Path, context.Request.Query)); return nextStep(context); });
            next(app);
        };
    }

    // A computation of a task (api/v1/space/{space}/computations/start/task/{id}) read back through the SDK
    // (GetComputationAsync): the server names its state "finished" and its event source "RegularTask"; the client
    // reads a finished state with its finish time and the task's event source with the task's id. The user's computations
    // with their extended data (GetMyComputationsAsync) are asked for under the query name the server's action reads.
    [Fact]
    public async Task A_task_computation_read_through_the_sdk_keeps_its_state_and_event_source()
    {
        var systemFolder = Directory.CreateTempSubdirectory("morph-wire-").FullName;
        var requests = new Requests();
        using var factory = new StartedWebConsole().WithWebHostBuilder(host => host
            .UseSetting("sysfolder", systemFolder).UseSetting("port", "0")
            .ConfigureTestServices(services => services.AddSingleton<Microsoft.AspNetCore.Hosting.IStartupFilter, ServerRepositoryProviderTests.DesktopClientHeaders>()
                .AddSingleton<Microsoft.AspNetCore.Hosting.IStartupFilter>(requests)));
        factory.UseKestrel();
        factory.StartServer();
        await AnonymousTaskUser(factory.Services);
        var defaultSpace = factory.Services.GetRequiredService<ISpacesManager>().GetSpace("Default");
        var security = defaultSpace.SpaceSecurity.Clone();
        security.SetUnsignedProjectsAllowance(true); // the project saved here carries no signature
        defaultSpace.SetSpaceSecurity(security);
        var project = Path.Combine(systemFolder, "nightly" + Morph.CSContracts.Project.STR_FileExtension);
        new Morph.CSContracts.Project().SaveFile(project);
        var address = factory.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First(a => a.StartsWith("http"));
        using var http = new HttpClient { BaseAddress = new Uri(address) };
        var taskId = (string)JObject.Parse(await (await http.PostAsJsonAsync("/api/v1/space/default/tasks", new { projectFile = project })).Content.ReadAsStringAsync())["id"]!;
        var computationId = (string)JObject.Parse(await (await http.PostAsync("/api/v1/space/default/computations/start/task/" + taskId, null)).Content.ReadAsStringAsync())["computationId"]!;
        using var sdk = new ExtendedMorphServerApiClient(new Uri(address));
        var session = await sdk.OpenAnonymousSessionAsync(CancellationToken.None);

        ComputationItem computation = null!;
        for (var i = 0; i < 100 && computation?.State is not FinishedComputationState; i++, await Task.Delay(100))
            computation = (await sdk.GetComputationAsync(session, "Default", computationId, false, CancellationToken.None)).ResultValue;

        var finished = Assert.IsType<FinishedComputationState>(computation.State);
        Assert.NotNull(finished.FinishTimestamp);
        Assert.Equal(Guid.Parse(taskId), Assert.IsType<RegularTaskEventSource>(computation.EventSource).TaskId);
        await sdk.GetMyComputationsAsync(session, "Default", true, CancellationToken.None);
        var extended = typeof(Morph.Server.WebConsole.Controllers.Api.V1.ComputationsApiController)
            .GetMethod(nameof(Morph.Server.WebConsole.Controllers.Api.V1.ComputationsApiController.GetMyCatalogComputationsInCurrentSpace))!.GetParameters().Single().Name!;
        Assert.Equal("True", requests.Seen.Single(r => r.Path.EndsWith("/computations/list/catalog/my")).Query[extended].ToString());
    }

    // The publish's task check through the SDK (ValidateTasksAsync with the space path of the project, as PublishWindow
    // calls it): a task of the project whose parameter the project lacks comes back with its id and the missing name.
    [Fact]
    public async Task The_task_check_names_a_task_whose_parameter_the_project_lacks()
    {
        using var factory = new StartedWebConsole().WithWebHostBuilder(host => host
            .UseSetting("sysfolder", Directory.CreateTempSubdirectory("morph-wire-").FullName).UseSetting("port", "0"));
        factory.UseKestrel();
        factory.StartServer();
        await AnonymousTaskUser(factory.Services);
        var project = Path.Combine(factory.Services.GetRequiredService<ISpacesManager>().GetDefaultSpace().SpaceSettings.PublicFolder, "nightly" + Morph.CSContracts.Project.STR_FileExtension);
        new Morph.CSContracts.Project().SaveFile(project);
        var address = factory.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First(a => a.StartsWith("http"));
        using var http = new HttpClient { BaseAddress = new Uri(address) };
        var taskId = (string)JObject.Parse(await (await http.PostAsJsonAsync("/api/v1/space/default/tasks",
            new { projectFile = project, parameters = new[] { new { name = "Region", value = "EU" } } })).Content.ReadAsStringAsync())["id"]!;
        using var sdk = new Morph.Server.Sdk.Client.MorphServerApiClient(new Uri(address));

        var validation = await sdk.ValidateTasksAsync(Morph.Server.Sdk.Model.ApiSession.Anonymous("Default"), "Default", "/" + Path.GetFileName(project), CancellationToken.None);

        var failed = Assert.Single(validation.FailedTasks);
        Assert.Equal(taskId, failed.TaskId);
        Assert.Contains("{Region}", failed.Message);
    }

    // The anonymous user may see, run and edit the default space's tasks, with an agent running and the task feature on.
    internal static async Task AnonymousTaskUser(IServiceProvider services)
    {
        await WebConsoleSpaceFilesTests.StartRebuiltIdentities(services);
        using (var scope = services.GetRequiredService<IIdentityManagementDbContext>().CreateScope())
        {
            var space = RoleScope.ForSpace("Default");
            var role = scope.RolesRepository.AddRole(new AddRoleDbCommand(RoleId.GenerateNew(), RoleType.Regular, RoleKind.Anonymous, space,
                new RoleContent("Anonymous", null, new SpaceRolePermissionsConfiguration(new[] { SpaceRolePermission.TasksSeeAndRun, SpaceRolePermission.TasksEditProjectPath }))));
            scope.RoleAssignmentsRepository.Set(new SetRoleAssignmentsDbCommand(RoleIdentity.NewUser(WellKnownUserId.Anonymous), space, new[] { role.RoleId }, DateTime.UtcNow));
            scope.Commit();
        }
        await services.GetRequiredService<IEvaluatedUserIdentitiesService>().RebuildSystemUsersAsync();
        await WebConsoleSpaceFilesTests.AgentRunning(services);
        await WebConsoleSpaceTasksTests.TaskFeature(services);
    }

    // The success states the server's ComputationStateDtoBuilder writes (data type Dataset, Scalar or Nothing) and a
    // cancelled one ("canceled"), as the console's Newtonsoft writes them, read into the client's state DTO and mapped.
    [Fact]
    public void The_success_and_cancelled_states_the_server_writes_map_to_the_clients_states()
    {
        var finish = new DateTime(2026, 12, 15, 10, 0, 0, DateTimeKind.Utc);
        ComputationStateBase Read(ServerDto.ComputationStateDataDto data) => ComputationMapper.MapComputationState(
            JsonConvert.DeserializeObject<Morph.DataDrivers.ExtendedMorphSdk.Dto.ComputationStateDto>(JsonConvert.SerializeObject(new ServerDto.ComputationStateDto { Data = data })));

        var dataset = Assert.IsType<DatasetSuccessComputationState>(Read(new ServerDto.ComputationStateDataDto.Success("j1", "r1", "Dataset", 3, 2, null, null, finish)));
        var scalar = Assert.IsType<ScalarSuccessComputationState>(Read(new ServerDto.ComputationStateDataDto.Success("j2", "42", "Scalar", null, null, null, null, finish)));
        Assert.IsType<EmptySuccessComputationState>(Read(new ServerDto.ComputationStateDataDto.Success("j3", null, "Nothing", null, null, null, null, finish)));
        var cancelled = Assert.IsType<CancelledComputationState>(Read(new ServerDto.ComputationStateDataDto.Canceled("j4", finish)));

        Assert.Equal(("r1", 3, 2, finish), (dataset.ResultId, dataset.RowCount, dataset.ColumnCount, dataset.FinishTimestamp!.Value.ToUniversalTime()));
        Assert.Equal("42", scalar.Value);
        Assert.Equal("j4", cancelled.JournalEntryId);
    }

    // The space password sign-in of the SDK (OpenSessionAsync with the space's password, as the desktop's legacy space
    // connection opens it): the server signs a space password in at its account login (provider Unknown); the session
    // is the space's (a legacy user) and reads the space's status.
    [Fact]
    public async Task A_space_password_opens_a_session_through_the_sdk()
    {
        using var factory = new StartedWebConsole().WithWebHostBuilder(host => host
            .UseSetting("sysfolder", Directory.CreateTempSubdirectory("morph-wire-").FullName).UseSetting("port", "0"));
        factory.UseKestrel();
        factory.StartServer();
        var address = factory.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First(a => a.StartsWith("http"));
        using var http = new HttpClient { BaseAddress = new Uri(address) };
        var adminHash = WebConsoleSignInTests.CreateUser(factory.Services, "Alice", "s3cret-pw");
        var nonce = await WebConsoleSignInTests.Nonce(http);
        var admin = WebConsoleSignInTests.Field(await WebConsoleSignInTests.Json(await http.PostAsJsonAsync("/Account/Login",
            new { UserName = "alice", Password = WebConsoleSignInTests.HexSha256(adminHash + nonce + "s1"), RequestToken = nonce, ClientSeed = "s1", Provider = 1 })), "Token");
        await http.SendAsync(new HttpRequestMessage(HttpMethod.Put, "/api/v1/spaces/default/access-configuration")
        {
            Headers = { { "X-TordaNix-Auth", admin } },
            Content = JsonContent.Create(new { AllowPwdProtectedAccess = true, PwdProtectedPassword = WebConsoleSignInTests.HexSha256("space-pw").ToLowerInvariant() })
        });
        using var sdk = new Morph.Server.Sdk.Client.MorphServerApiClient(new Uri(address));

        var session = await sdk.OpenSessionAsync(new Morph.Server.Sdk.Model.OpenSessionRequest { SpaceName = "Default", Password = "space-pw" }, CancellationToken.None);
        var status = await sdk.GetSpaceStatusAsync(session, "Default", CancellationToken.None);

        Assert.Equal("Default", Assert.IsType<Morph.Server.Sdk.Model.LegacyAuthenticatedUser>(await sdk.GetCurrentAuthenticatedUserAsync(session, CancellationToken.None)).SpaceName);
        Assert.Contains(Morph.Server.Sdk.Model.UserSpacePermission.FilesList, status.UserPermissions);
    }

    // A shared connector created, listed and updated through the SDK as the desktop's server repository does (client
    // 5.9.9): the list keeps the connector's id, save time and the user's permissions; the update sends back the save time
    // the list gave (written by the SDK to the second) and is taken, not refused as out of date.
    [Fact]
    public async Task A_shared_connector_listed_through_the_sdk_is_updated_with_the_time_it_was_listed_with()
    {
        using var factory = new StartedWebConsole().WithWebHostBuilder(host => host
            .UseSetting("sysfolder", Directory.CreateTempSubdirectory("morph-wire-").FullName).UseSetting("port", "0")
            .ConfigureTestServices(services => services.AddSingleton<Microsoft.AspNetCore.Hosting.IStartupFilter, ServerRepositoryProviderTests.DesktopClientHeaders>()));
        factory.UseKestrel();
        factory.StartServer();
        await ServerRepositoryProviderTests.AllowAnonymousConnectors(factory.Services);
        var address = factory.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First(a => a.StartsWith("http"));
        using var sdk = new ExtendedMorphServerApiClient(new Uri(address));
        var session = await sdk.OpenAnonymousSessionAsync(CancellationToken.None);
        var id = Guid.NewGuid();
        var data = new Morph.DataDrivers.RepositoryProviders.Model.SerializedConnectorData { Class = "PostgreSqlDataConnector", Name = "Sales db", ProjectVersion = 3, XmlValue = "<PostgreSqlDataConnector />" };
        Assert.True((await sdk.SharedConnectorCreateAsync(session, "Default", new Morph.DataDrivers.ExtendedMorphSdk.Model.SharedConnectorCreateRequest { Id = id, ConnectorData = data }, CancellationToken.None)).IsOk);

        var listed = (await sdk.SharedConnectorsGetListAsync(session, "Default", CancellationToken.None)).ResultValue;
        var item = listed.Items.Single();
        var updated = await sdk.SharedConnectorUpdateAsync(session, "Default", id, new Morph.DataDrivers.ExtendedMorphSdk.Model.SharedConnectorUpdateRequest { ConnectorData = data, LastUpdated = item.LastUpdated }, CancellationToken.None);

        Assert.Equal((id, "PostgreSqlDataConnector"), (item.Id, item.ConnectorData.Class));
        Assert.InRange(item.LastUpdated.ToUniversalTime(), DateTime.UtcNow.AddMinutes(-5), DateTime.UtcNow);
        Assert.Contains("UpdateConnector", listed.UserEffectivePermissions);
        Assert.True(updated.IsOk, updated.IsError ? updated.ErrorValue.Message : "");
    }

    // The SDK's paged lists of a space's boards and of a board's issues ask the server's current list actions (boards
    // browse, issues browse/board/{id}: items with the next cursor), not the old v596 ones kept under "list" (issues
    // under "issues" with no cursor, read by the client as none).
    [Fact]
    public async Task The_sdk_lists_boards_and_issues_at_the_servers_current_list_actions()
    {
        var asked = new System.Collections.Generic.List<string>();
        using var http = new HttpClient(new Answer(request => { asked.Add(request.RequestUri!.AbsolutePath); return "{}"; }));
        var endpoints = new ExtendedApiEndpoints(new Morph.Server.Sdk.Client.MorphServerRestClient(http, new Uri("http://localhost/"), null, null, default));
        var session = Morph.Server.Sdk.Model.ApiSession.Anonymous("Default");
        var token = new Morph.DataDrivers.ExtendedMorphSdk.Model.ProtectionOtpToken("none", "");
        var board = Guid.NewGuid();

        await endpoints.GetBoards(session, "Default", token, 0, 10, CancellationToken.None);
        await endpoints.ListIssues(session, "Default", token, board, true, false, false, null, 10, CancellationToken.None);

        string Template<T>(string action) => typeof(T).GetCustomAttributes(typeof(Microsoft.AspNetCore.Mvc.RouteAttribute), false).Cast<Microsoft.AspNetCore.Mvc.RouteAttribute>().Single().Template
            .Replace("{spaceid}", "Default") + "/" + typeof(T).GetMethods().Single(m => m.Name == action)
            .GetCustomAttributes(typeof(Microsoft.AspNetCore.Mvc.HttpGetAttribute), false).Cast<Microsoft.AspNetCore.Mvc.HttpGetAttribute>().Single().Template!.Replace("{boardId:guid}", board.ToString());
        Assert.Equal(new[] { Template<Morph.Server.WebConsole.Controllers.Api.V1.SpaceBoardsApiController>("GetListAsync"),
            Template<Morph.Server.WebConsole.Controllers.Api.V1.SpaceIssuesApiController>("GetIssueListAsync") }, asked.Select(p => p.TrimStart('/')));
    }

    // The SDK's own X-Client-Sdk header as the server reads it ("<name>/<version>", ClientInfoHelper): a client of this
    // version is not taken for a pre-5.0 one, which the server answers shared connector lists in the old shape (ids 0).
    [Fact]
    public async Task The_server_reads_the_version_the_sdk_sends_as_a_current_client()
    {
        var sent = new System.Collections.Generic.Dictionary<string, Microsoft.Extensions.Primitives.StringValues>();
        using var http = new HttpClient(new Answer(request => { sent["X-Client-Sdk"] = request.Headers.GetValues("X-Client-Sdk").Single(); return "{}"; }));
        var endpoints = new ExtendedApiEndpoints(new Morph.Server.Sdk.Client.MorphServerRestClient(http, new Uri("http://localhost/"), null, null, default));

        await endpoints.GetSharedConnectors(Morph.Server.Sdk.Model.ApiSession.Anonymous("Default"), "Default",
            new Morph.DataDrivers.ExtendedMorphSdk.Model.ProtectionOtpToken("none", ""), CancellationToken.None);

        Assert.False(Morph.Server.BusinessLogic.Services.ClientSupportedFeaturesBuilder.IsSharedConnectorsLegacyClient(sent), sent["X-Client-Sdk"]);
    }

    private sealed class Answer(Func<HttpRequestMessage, string> answer) : HttpMessageHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            Task.FromResult(new HttpResponseMessage(System.Net.HttpStatusCode.OK) { Content = new StringContent(answer(request), System.Text.Encoding.UTF8, "application/json") });
    }
}
