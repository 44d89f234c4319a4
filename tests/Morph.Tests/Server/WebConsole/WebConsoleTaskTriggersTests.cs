using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net.Http.Json;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Encryption;
using Morph.Scheduler;
using Morph.Server.BusinessLogic.Services.Triggers;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.Spaces;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Models.Triggers.TriggerConfigurations;
using Morph.Server.FSLogic.Models.UserPermissions;
using Morph.Server.FSLogic.Models.UsersRepositoryDbRequests;
using Xunit;

namespace Morph.Tests.Server.WebConsole;

// What starts the tasks of a space by itself in the started program: the task feature of the space starts with the real
// trigger coordinator, and a schedule trigger put on a task as the triggers API puts it (the coordinator's CreateTrigger)
// comes due, fires, is shown with its last firing in the tasks list of the API, and is configured again from the task
// file when the server starts anew; the scheduler of the tasks' own schedules starts a task whose schedule comes due.
public class WebConsoleTaskTriggersTests
{
    // The computations service as the scheduler reaches it: each task start asked of it is kept.
    public class StartedTasks : DispatchProxy
    {
        public static readonly ConcurrentQueue<ServerJob> Jobs = new();

        protected override object? Invoke(MethodInfo? method, object?[]? args)
        {
            if (method!.Name == "StartTaskAsync") Jobs.Enqueue((ServerJob)args![2]!);
            return Task.FromResult<Morph.Server.BusinessLogic.Model.Computation>(null!);
        }
    }

    // The scheduler of the tasks' own schedules, started with the server and given the tasks of each space as its task
    // feature starts, starts a task whose schedule comes due through the computations (handed in here, so that the
    // start asked of them is seen) once the server counts as started.
    [Fact]
    public async Task A_task_whose_own_schedule_comes_due_is_started_by_the_scheduler()
    {
        var systemFolder = Directory.CreateTempSubdirectory("morph-server-").FullName;
        using var factory = Server(systemFolder, services => services
            .AddSingleton(DispatchProxy.Create<Morph.Server.BusinessLogic.Services.IComputationsManagementService, StartedTasks>()));
        using var client = factory.CreateClient();
        var tasks = (await DefaultSpaceTasks(factory.Services)).ServerTasksRepository.SpaceTasks;
        var job = tasks.BuildEmptyJob();
        job.ProjectPath = Path.Combine(systemFolder, "nightly.morph");
        job.Schedule = new OnceSchedule(DateTime.Now.AddSeconds(1));
        tasks.AddNewJob(job);

        for (var i = 0; i < 100 && !StartedTasks.Jobs.Any(j => j.ID == job.ID); i++) await Task.Delay(100);

        Assert.True(StartedTasks.Jobs.Any(j => j.ID == job.ID));
        Assert.True(job.ScheduledTime.IsNever);
    }

    // The scheduler starts a due task in the name of the system user, whose permissions in a space its Default role gives:
    // given as the spaces load on a first start, and when a space is created later.
    [Fact]
    public async Task The_scheduler_starts_a_due_task_on_a_first_start_and_in_a_space_created_later()
    {
        var systemFolder = Directory.CreateTempSubdirectory("morph-server-").FullName;
        using var factory = Server(systemFolder);
        using var client = factory.CreateClient();
        var initiator = factory.Services.GetRequiredService<IInitiatorContextFactory>().ForSystemModule<WebConsoleTaskTriggersTests>();

        var first = await DueTaskStarts(factory.Services, "Default", systemFolder);
        await factory.Services.GetRequiredService<Morph.Server.BusinessLogic.Interfaces.ISpacesManager>().AddSpaceAsync(
            new Morph.Server.BusinessLogic.Model.SpaceCreateRequest { SpaceName = "Sales", PublicFolder = systemFolder, UploadsFolder = systemFolder }, initiator);
        var later = await DueTaskStarts(factory.Services, "Sales", systemFolder);

        Assert.True(first && later, $"first start: {first}, space created later: {later}");
    }

    // A schedule trigger fires once when it comes due: in a space created after the start, whose trigger coordinator the
    // trigger router starts as the space's task feature starts, and again after the space's tasks are switched off and on
    // (the trigger configured anew from the task file, its coordinator started once).
    [Fact]
    public async Task A_schedule_trigger_fires_once_in_a_space_created_later_and_after_its_tasks_are_switched_off_and_on()
    {
        var systemFolder = Directory.CreateTempSubdirectory("morph-server-").FullName;
        using var factory = Server(systemFolder, services => services
            .AddSingleton(DispatchProxy.Create<Morph.Server.BusinessLogic.Services.IComputationsManagementService, StartedTasks>()));
        using var client = factory.CreateClient();
        var spaces = factory.Services.GetRequiredService<Morph.Server.BusinessLogic.Interfaces.ISpacesManager>();
        await spaces.AddSpaceAsync(new Morph.Server.BusinessLogic.Model.SpaceCreateRequest { SpaceName = "Sales", PublicFolder = systemFolder, UploadsFolder = systemFolder },
            factory.Services.GetRequiredService<IInitiatorContextFactory>().ForSystemModule<WebConsoleTaskTriggersTests>());
        var feature = await DefaultSpaceTasks(factory.Services, "Sales");
        var job = feature.ServerTasksRepository.SpaceTasks.BuildEmptyJob();
        job.ProjectPath = Path.Combine(systemFolder, "nightly.morph");
        feature.ServerTasksRepository.SpaceTasks.AddNewJob(job);
        foreach (var seconds in new[] { 1, 6 })
            await feature.TriggersCoordinator.CreateTrigger(job, new SchedulerConfiguration(CompositeTriggerSourceId.GenerateNew(TriggerOwner.NewJob(job.ID)),
                TriggerSwitch.Enabled, FSharpOption<string>.None, new OnceSchedule(DateTime.Now.AddSeconds(seconds)), DocumentVersion.NewDocumentVersion("1")), CancellationToken.None);
        feature.ServerTasksRepository.SpaceTasks.UpdateJob(job);
        var due = DateTime.Now.AddSeconds(6);
        for (var i = 0; i < 200 && !StartedTasks.Jobs.Any(j => j.ID == job.ID); i++) await Task.Delay(100);
        var firstFired = StartedTasks.Jobs.Count(j => j.ID == job.ID);

        foreach (var toggle in new[] { SpaceFeatureToggle.Disabled, SpaceFeatureToggle.Enabled })
        {
            var features = spaces.Spaces.Single(s => s.Name == "Sales").SpaceFeatures.Clone();
            features.SetTasks(new TasksFeatureConfiguration(toggle));
            await spaces.UpdateSpaceAsync(new Morph.Server.BusinessLogic.Model.SpaceSaveConfigurationRequest("Sales", null, null, features));
            for (var i = 0; i < 50 && (factory.Services.GetRequiredService<ISpaceTasksService>().TryGetComposedServerTaskFeature("Sales") == null) == toggle.IsEnabled; i++)
                await Task.Delay(50);
        }
        while (DateTime.Now < due.AddSeconds(2) || (StartedTasks.Jobs.Count(j => j.ID == job.ID) < 2 && DateTime.Now < due.AddSeconds(20))) await Task.Delay(100);

        Assert.Equal((1, 2), (firstFired, StartedTasks.Jobs.Count(j => j.ID == job.ID)));
    }

    private static async Task<bool> DueTaskStarts(IServiceProvider services, string spaceName, string systemFolder)
    {
        var tasks = (await DefaultSpaceTasks(services, spaceName)).ServerTasksRepository.SpaceTasks;
        var job = tasks.BuildEmptyJob();
        job.ProjectPath = Path.Combine(systemFolder, "nightly" + Morph.CSContracts.Project.STR_FileExtension);
        new Morph.CSContracts.Project().SaveFile(job.ProjectPath);
        job.Schedule = new OnceSchedule(DateTime.Now.AddSeconds(1));
        tasks.AddNewJob(job);
        var computations = services.GetRequiredService<Morph.Server.BusinessLogic.Services.IComputationsCollection>();
        for (var i = 0; i < 50; i++, await Task.Delay(100))
            if (computations.AllActiveEntities().Any(c => c.Value.RunSessionSourceType.Equals(RunSessionSourceType.NewRegularTask(job.ID)))) return true;
        return false;
    }

    private static WebApplicationFactory<Morph.Server.WebConsole.Program> Server(string systemFolder, Action<IServiceCollection>? more = null) =>
        new StartedWebConsole().WithWebHostBuilder(host => host.UseSetting("sysfolder", systemFolder)
            .ConfigureTestServices(services => more?.Invoke(services)));

    private static async Task<IComposedServerTaskFeature> DefaultSpaceTasks(IServiceProvider services, string spaceName = "Default")
    {
        var feature = FSharpOption<IComposedServerTaskFeature>.None;
        for (var i = 0; i < 100 && feature == null; i++, await Task.Delay(50))
            feature = services.GetRequiredService<ISpaceTasksService>().TryGetComposedServerTaskFeature(spaceName);
        return feature!.Value;
    }

    // Alice, given a role in the Default space that lets her see and run its tasks, signed in through the API.
    private static async Task SignIn(IServiceProvider services, System.Net.Http.HttpClient client, params SpaceRolePermission[] permissions)
    {
        var passwordHash = WebConsoleSignInTests.CreateUser(services, "Alice", "s3cret-pw");
        using (var scope = services.GetRequiredService<IIdentityManagementDbContext>().CreateScope())
        {
            var space = RoleScope.ForSpace("Default");
            var role = scope.RolesRepository.AddRole(new AddRoleDbCommand(RoleId.GenerateNew(), RoleType.Regular, RoleKind.UserDefined, space,
                new RoleContent("Runners", null, new SpaceRolePermissionsConfiguration(new[] { SpaceRolePermission.TasksSeeAndRun }.Concat(permissions).ToArray()))));
            var alice = scope.UsersRepository.GetByUserName(UserName.FromString("Alice")).Value.UserId;
            scope.RoleAssignmentsRepository.Set(new SetRoleAssignmentsDbCommand(RoleIdentity.NewUser(alice), space, new[] { role.RoleId }, DateTime.UtcNow));
            scope.Commit();
        }
        var nonce = await WebConsoleSignInTests.Nonce(client);
        var login = await client.PostAsJsonAsync("/api/v1/auth/login", new { UserName = "alice", Password = WebConsoleSignInTests.HexSha256(passwordHash + nonce + "s1"), RequestToken = nonce, ClientSeed = "s1", Provider = 1 });
        client.DefaultRequestHeaders.Add("X-TordaNix-Auth", WebConsoleSignInTests.Field(await WebConsoleSignInTests.Json(login), "Token"));
    }

    // The connectors a trigger type offers (the triggers runtime of the space's task feature, as the trigger type
    // controllers ask it): of the space's shared connectors, the web response poller offers the web location ones, the
    // database rows poller the database ones, and a schedule none.
    [Fact]
    public async Task The_connectors_a_trigger_type_offers_are_those_its_poller_reads()
    {
        var systemFolder = Directory.CreateTempSubdirectory("morph-server-").FullName;
        using var factory = Server(systemFolder);
        using var client = factory.CreateClient();
        var feature = await DefaultSpaceTasks(factory.Services);
        var space = factory.Services.GetRequiredService<Morph.Server.BusinessLogic.Interfaces.ISpacesManager>().GetSpace("Default");
        var initiator = factory.Services.GetRequiredService<IInitiatorContextFactory>().ForSystemModule<WebConsoleTaskTriggersTests>();
        foreach (var connector in new Morph.CSContracts.DataConnectors.DataConnectorBase[]
                 {
                     new Morph.CSContracts.DataConnectors.WebLocationDataConnector { Name = "Orders api" },
                     new Morph.CSContracts.DataConnectors.PostgreSqlDataConnector { Name = "Sales db" },
                 })
        {
            var className = connector.GetType().Name;
            var data = new Morph.DataDrivers.RepositoryProviders.Model.SerializedConnectorData { Class = className, Name = connector.Name, ProjectVersion = 1, XmlValue = connector.Save(className).ToString() };
            var created = factory.Services.GetRequiredService<ISpaceSharedConnectorsService>().CreateConnector(space, new SharedConnectorCreateRequest(data, "alice", FSharpOption<string>.None, Guid.NewGuid()), initiator);
            Assert.True(created.IsOk, created.IsError ? created.ErrorValue.ToString() : "");
        }

        var runtime = feature.TriggersRuntimeService;
        var web = await runtime.GetApplicableConnectors(NotificationSourceType.NewPoller(PollerType.WebResponseChangedPoller));
        var db = await runtime.GetApplicableConnectors(NotificationSourceType.NewPoller(PollerType.DbRowsAddedPoller));
        var none = await runtime.GetApplicableConnectors(NotificationSourceType.Scheduler);

        Assert.Equal("Orders api", Assert.Single(web).Name);
        Assert.Equal("Sales db", Assert.Single(db).Name);
        Assert.Empty(none);
    }

    // A database rows poller put on a task over HTTP as the web console's trigger editor does it: the columns of a table of
    // a database connector of the space (api/v1/space/{space}/trigger-types/dbRowsAddedPoller, 024
    // TriggerTypesDbRowsAddedPollerApiController), then the trigger on the rows whose value in one of them increases,
    // stored and answered back with its table and condition.
    [Fact]
    public async Task A_database_rows_poller_trigger_is_created_on_a_column_of_a_table_over_http()
    {
        var systemFolder = Directory.CreateTempSubdirectory("morph-server-").FullName;
        using var factory = Server(systemFolder);
        using var client = factory.CreateClient();
        var tasks = (await DefaultSpaceTasks(factory.Services)).ServerTasksRepository.SpaceTasks;
        await SignIn(factory.Services, client, SpaceRolePermission.TasksEditNotProjectPath);
        var sqlite = new Morph.CSContracts.DataConnectors.SQLiteDataConnector { Name = "Sales", FileName = Path.Combine(systemFolder, "sales.sqlite") };
        sqlite.Create();
        sqlite.ExecuteNonQuery("CREATE TABLE orders (id INTEGER, note TEXT)");
        var data = new Morph.DataDrivers.RepositoryProviders.Model.SerializedConnectorData { Class = "SQLiteDataConnector", Name = "Sales", ProjectVersion = 1, XmlValue = sqlite.Save("SQLiteDataConnector").ToString() };
        factory.Services.GetRequiredService<ISpaceSharedConnectorsService>().CreateConnector(factory.Services.GetRequiredService<Morph.Server.BusinessLogic.Interfaces.ISpacesManager>().GetSpace("Default"),
            new SharedConnectorCreateRequest(data, "alice", FSharpOption<string>.None, Guid.NewGuid()), factory.Services.GetRequiredService<IInitiatorContextFactory>().ForSystemModule<WebConsoleTaskTriggersTests>());
        var job = tasks.BuildEmptyJob();
        job.ProjectPath = Path.Combine(systemFolder, "orders.morph");
        tasks.AddNewJob(job);

        var columns = await client.GetStringAsync("/api/v1/space/default/trigger-types/dbRowsAddedPoller/columns?connectorName=Sales&tableName=orders");
        var created = await client.PostAsync($"/api/v1/space/default/tasks/{job.ID}/triggers?triggerType=DbRowsAddedPoller",
            new System.Net.Http.StringContent("{\"switch\":\"Enabled\",\"connectorName\":\"Sales\",\"tableName\":\"orders\",\"pollingInterval\":{\"value\":5,\"measurement\":\"Minutes\"}," +
                "\"filter\":{},\"condition\":{\"kind\":\"fieldValueIncreases\",\"fieldName\":\"id\"}}"));
        var body = await created.Content.ReadAsStringAsync();

        Assert.Contains("\"id\"", columns);
        Assert.Contains("\"note\"", columns);
        Assert.True(created.IsSuccessStatusCode, body);
        Assert.Contains("\"tableName\":\"orders\"", body);
        Assert.Contains("\"kind\":\"fieldValueIncreases\"", body);
        Assert.Contains("\"fieldName\":\"id\"", body);
    }

    // A web response poller put on a task over the triggers API (its type in the query, its request as the client sends
    // it) is stored with its URL mode and condition and answered back with them, also when read again.
    [Fact]
    public async Task A_web_response_poller_trigger_is_created_over_http_and_read_back()
    {
        var systemFolder = Directory.CreateTempSubdirectory("morph-server-").FullName;
        using var factory = Server(systemFolder);
        using var client = factory.CreateClient();
        var tasks = (await DefaultSpaceTasks(factory.Services)).ServerTasksRepository.SpaceTasks;
        await SignIn(factory.Services, client, SpaceRolePermission.TasksEditNotProjectPath);
        var job = tasks.BuildEmptyJob();
        job.ProjectPath = Path.Combine(systemFolder, "orders.morph");
        tasks.AddNewJob(job);

        var created = await client.PostAsync($"/api/v1/space/default/tasks/{job.ID}/triggers?triggerType=WebResponseChangedPoller",
            new System.Net.Http.StringContent("{\"switch\":\"Enabled\",\"urlMode\":1,\"requestMethod\":0,\"requestPath\":\"http://127.0.0.1:9/orders\"," +
                "\"pollingInterval\":{\"value\":5,\"measurement\":\"Minutes\"},\"filter\":{\"triggerCondition\":{\"type\":\"responseStatusChanged\",\"responseStatus\":\"noResponse\"}}}"));
        var body = await created.Content.ReadAsStringAsync();
        Assert.True(created.IsSuccessStatusCode, body);
        var id = WebConsoleSignInTests.Field(Newtonsoft.Json.Linq.JObject.Parse(body), "triggerId");
        var read = await client.GetStringAsync($"/api/v1/space/default/tasks/{job.ID}/triggers/{id}");

        foreach (var answer in new[] { body, read })
        {
            Assert.Contains("\"urlMode\":\"fullUrl\"", answer);
            Assert.Contains("\"requestPath\":\"http://127.0.0.1:9/orders\"", answer);
            Assert.Contains("\"type\":\"responseStatusChanged\"", answer);
            Assert.Contains("\"responseStatus\":\"noResponse\"", answer);
        }
    }

    // Then the server is started again on the same system folder: the task feature of the space configures the trigger
    // the task file keeps.
    [Fact]
    public async Task A_schedule_trigger_of_a_task_fires_is_listed_over_http_and_comes_back_with_the_server()
    {
        var systemFolder = Directory.CreateTempSubdirectory("morph-server-").FullName;
        var log = Path.Combine(systemFolder, "Logs", "Server log", "TordaNixServer.log");
        SchedulerConfiguration trigger;
        using (var factory = Server(systemFolder))
        {
            using var client = factory.CreateClient();
            var feature = await DefaultSpaceTasks(factory.Services);
            await SignIn(factory.Services, client);
            var tasks = feature.ServerTasksRepository.SpaceTasks;
            var job = tasks.BuildEmptyJob();
            job.ProjectPath = Path.Combine(systemFolder, "nightly.morph");
            tasks.AddNewJob(job);
            trigger = new SchedulerConfiguration(CompositeTriggerSourceId.GenerateNew(TriggerOwner.NewJob(job.ID)), TriggerSwitch.Enabled,
                FSharpOption<string>.None, new OnceSchedule(DateTime.Now.AddSeconds(1)), DocumentVersion.NewDocumentVersion("1"));

            var created = await feature.TriggersCoordinator.CreateTrigger(job, trigger, CancellationToken.None);
            tasks.UpdateJob(job);
            string listBody = null!;
            for (var i = 0; i < 60 && (listBody == null || listBody.Contains("\"lastTriggered\":null")); i++, await Task.Delay(100))
                listBody = await (await client.GetAsync("/api/v1/space/default/tasks")).Content.ReadAsStringAsync();

            Assert.Equal(trigger, created.Configuration);
            Assert.Contains(trigger.Id, job.TriggersIds);
            Assert.Contains(trigger.Id.AsString(), listBody);
            Assert.Contains("\"lastTriggered\":\"", listBody);
        }

        using (var factory = Server(systemFolder))
        {
            factory.CreateClient().Dispose();
            var triggers = await (await DefaultSpaceTasks(factory.Services)).TriggersCoordinator.GetAll();

            Assert.Equal(trigger.Schedule.Description, Assert.IsType<SchedulerConfiguration>(triggers[trigger.Id].Configuration).Description);
        }
        Assert.DoesNotContain("Failed to initialize feature", File.ReadAllText(log));
    }
}
