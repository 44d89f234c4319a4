using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FSharp.Core;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.UserPermissions;
using Morph.Server.FSLogic.Models.UsersRepositoryDbRequests;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Morph.Tests.Server.WebConsole;

// The tasks of a space over the started program's API (api/v1/space/{space}/tasks): a task the space's task feature
// holds is listed and read back by a user whose role in the space lets it see and run tasks; a task asked for a project
// file the space has not is refused before anything is stored; a task created, changed (a run time limit given, kept),
// started (the computations receive it and run it on the in-process agent, where it ends in the engine's licence
// refusal, read from the task's journal) and deleted by a user whose role lets it edit the tasks.
// Nothing is handed in: the program's own vault, agent, trigger coordinator and catalog and issues shims of the engine.
[Collection("Licensing service")]
public class WebConsoleSpaceTasksTests
{
    internal static WebApplicationFactory<Morph.Server.WebConsole.Program> Server(string systemFolder) =>
        new StartedWebConsole().WithWebHostBuilder(host => host.UseSetting("sysfolder", systemFolder));

    // A client signed in as Alice, whose role in the Default space grants the given permissions.
    internal static async Task<HttpClient> SignedIn(WebApplicationFactory<Morph.Server.WebConsole.Program> factory, params SpaceRolePermission[] permissions)
    {
        var client = factory.CreateClient();
        var passwordHash = WebConsoleSignInTests.CreateUser(factory.Services, "Alice", "s3cret-pw");
        using (var scope = factory.Services.GetRequiredService<IIdentityManagementDbContext>().CreateScope())
        {
            var space = RoleScope.ForSpace("Default");
            var role = scope.RolesRepository.AddRole(new AddRoleDbCommand(RoleId.GenerateNew(), RoleType.Regular, RoleKind.UserDefined, space,
                new RoleContent("Runners", null, new SpaceRolePermissionsConfiguration(permissions))));
            var alice = scope.UsersRepository.GetByUserName(UserName.FromString("Alice")).Value.UserId;
            scope.RoleAssignmentsRepository.Set(new SetRoleAssignmentsDbCommand(RoleIdentity.NewUser(alice), space, new[] { role.RoleId }, DateTime.UtcNow));
            scope.Commit();
        }
        var nonce = await WebConsoleSignInTests.Nonce(client);
        var login = await client.PostAsJsonAsync("/api/v1/auth/login", new { UserName = "alice", Password = WebConsoleSignInTests.HexSha256(passwordHash + nonce + "s1"), RequestToken = nonce, ClientSeed = "s1", Provider = 1 });
        client.DefaultRequestHeaders.Add("X-TordaNix-Auth", WebConsoleSignInTests.Field(await WebConsoleSignInTests.Json(login), "Token"));
        return client;
    }

    internal static async Task<IComposedServerTaskFeature> TaskFeature(IServiceProvider services)
    {
        // The feature of the space is built once the core start's event reaches the tasks hub.
        var feature = FSharpOption<IComposedServerTaskFeature>.None;
        for (var i = 0; i < 100 && feature == null; i++, await Task.Delay(50))
            feature = services.GetRequiredService<ISpaceTasksService>().TryGetComposedServerTaskFeature("Default");
        return feature!.Value;
    }

    [Fact]
    public async Task A_task_of_a_space_is_listed_and_read_over_http()
    {
        var systemFolder = Directory.CreateTempSubdirectory("morph-server-").FullName;
        using var factory = Server(systemFolder);
        using var client = await SignedIn(factory, SpaceRolePermission.TasksSeeAndRun);
        var tasks = (await TaskFeature(factory.Services)).ServerTasksRepository.SpaceTasks;
        var job = tasks.BuildEmptyJob();
        job.ProjectPath = Path.Combine(systemFolder, "nightly.morph");
        tasks.AddNewJob(job);

        var missing = await client.PostAsJsonAsync("/api/v1/space/default/tasks", new { projectFile = Path.Combine(systemFolder, "missing.morph") });
        var list = await client.GetAsync("/api/v1/space/default/tasks");
        var listBody = await list.Content.ReadAsStringAsync();
        var read = await client.GetAsync("/api/v1/space/default/tasks/" + job.ID);
        var readBody = await read.Content.ReadAsStringAsync();

        Assert.Equal(400, (int)missing.StatusCode);
        Assert.Contains("\"projectFile\":\"File not found\"", await missing.Content.ReadAsStringAsync());
        Assert.True(list.IsSuccessStatusCode, listBody);
        Assert.Contains(job.ID.ToString(), listBody);
        Assert.True(read.IsSuccessStatusCode, readBody);
        Assert.Contains("nightly.morph", readBody);
    }

    [Fact]
    public async Task A_task_is_created_changed_started_and_deleted_over_http()
    {
        var systemFolder = Directory.CreateTempSubdirectory("morph-server-").FullName;
        var project = Path.Combine(systemFolder, "nightly" + Morph.CSContracts.Project.STR_FileExtension);
        new Morph.CSContracts.Project().SaveFile(project);
        using var factory = Server(systemFolder);
        using var client = await SignedIn(factory, SpaceRolePermission.TasksSeeAndRun, SpaceRolePermission.TasksEditProjectPath);
        await TaskFeature(factory.Services);

        var created = await client.PostAsJsonAsync("/api/v1/space/default/tasks", new { projectFile = project, note = "first", isGetTriggerEnabled = true });
        var createdBody = await created.Content.ReadAsStringAsync();
        Assert.Equal(201, (int)created.StatusCode);
        var id = WebConsoleSignInTests.Field(JObject.Parse(createdBody), "id");
        var changed = await client.PutAsJsonAsync("/api/v1/space/default/tasks/" + id, new { projectFile = project, note = "second",
            runTimeLimit = new { limitType = "FailAfter", taskTimeSpan = new { value = 5, measurement = "Minutes" } } });
        Assert.True(changed.IsSuccessStatusCode, await changed.Content.ReadAsStringAsync());
        var read = await (await client.GetAsync("/api/v1/space/default/tasks/" + id)).Content.ReadAsStringAsync();
        Assert.Contains("second", read);
        Assert.Contains("\"runTimeLimit\":{\"limitType\":\"FailAfter\",\"taskTimeSpan\":{\"value\":5.0,\"measurement\":\"Minutes\"}}", read);

        var space = factory.Services.GetRequiredService<ISpacesManager>().GetSpace("Default");
        var security = space.SpaceSecurity.Clone();
        security.SetUnsignedProjectsAllowance(true); // the project saved here carries no signature
        space.SetSpaceSecurity(security);
        var started = await client.PostAsync("/api/v1/space/default/computations/start/task/" + id, null);
        var startedBody = await started.Content.ReadAsStringAsync();
        Assert.True(started.IsSuccessStatusCode, startedBody);
        var computationId = WebConsoleSignInTests.Field(JObject.Parse(startedBody), "computationId");
        Assert.True(factory.Services.GetRequiredService<IComputationsCollection>().TryGet(computationId, out var computation));
        Assert.Equal(RunSessionSourceType.NewRegularTask(Guid.Parse(id)), computation.RunSessionSourceType);
        Assert.Equal(200, (int)(await client.GetAsync("/api/v1/space/default/computations/" + computationId)).StatusCode);

        // The run ends on the in-process agent in the engine's licence refusal, which the task's journal keeps.
        JObject? journal = null;
        for (var i = 0; i < 100 && !(journal?["values"]?.HasValues ?? false); i++, await Task.Delay(100))
            journal = JObject.Parse(await (await client.GetAsync("/api/v1/space/default/tasks/" + id + "/workflows/journal/all/NEXT")).Content.ReadAsStringAsync());
        var details = await (await client.GetAsync("/api/v1/journal/details/" + journal!["values"]![0]!["id"])).Content.ReadAsStringAsync();
        Assert.Contains("The licence key file does not hold a readable licence key.", details);

        // The start link of the task (its GET trigger, switched off by the change) is refused.
        var link = WebConsoleSignInTests.Field(JObject.Parse(createdBody), "reloadWebhookUrl");
        Assert.StartsWith("http://localhost/space/default/tasks/" + id + "/start/", link);
        Assert.Equal(403, (int)(await new HttpClient(factory.Server.CreateHandler()).GetAsync(link)).StatusCode);

        var deleted = await client.DeleteAsync("/api/v1/space/default/tasks/" + id);
        Assert.True(deleted.IsSuccessStatusCode, await deleted.Content.ReadAsStringAsync());
        var gone = await client.GetAsync("/api/v1/space/default/tasks/" + id);
        Assert.True(404 == (int)gone.StatusCode, await gone.Content.ReadAsStringAsync());
    }

    // A task created with its run time limit given as null is created without a limit.
    [Fact]
    public async Task A_task_created_with_a_null_run_time_limit_has_no_limit()
    {
        var systemFolder = Directory.CreateTempSubdirectory("morph-server-").FullName;
        var project = Path.Combine(systemFolder, "nightly" + Morph.CSContracts.Project.STR_FileExtension);
        new Morph.CSContracts.Project().SaveFile(project);
        using var factory = Server(systemFolder);
        using var client = await SignedIn(factory, SpaceRolePermission.TasksSeeAndRun, SpaceRolePermission.TasksEditProjectPath);
        await TaskFeature(factory.Services);

        var created = await client.PostAsJsonAsync("/api/v1/space/default/tasks", new { projectFile = project, runTimeLimit = (object?)null });
        var createdBody = await created.Content.ReadAsStringAsync();

        Assert.True(201 == (int)created.StatusCode, createdBody);
        Assert.Contains("\"runTimeLimit\":{\"limitType\":\"NoLimit\"", createdBody);
    }

    // A failed run of a task as the web console shows it: listed among the space's failed computations until the user
    // dismisses it (api/v1/space/{space}/failed-computations), and its result (the engine's licence refusal) read by the
    // computation's result token until the user acknowledges it (api/v1/space/{space}/workflows-result).
    [Fact]
    public async Task A_failed_run_is_listed_and_its_result_read_until_dismissed_and_acknowledged()
    {
        var systemFolder = Directory.CreateTempSubdirectory("morph-server-").FullName;
        var project = Path.Combine(systemFolder, "nightly" + Morph.CSContracts.Project.STR_FileExtension);
        new Morph.CSContracts.Project().SaveFile(project);
        using var factory = Server(systemFolder);
        using var client = await SignedIn(factory, SpaceRolePermission.TasksSeeAndRun, SpaceRolePermission.TasksEditProjectPath);
        await TaskFeature(factory.Services);
        var space = factory.Services.GetRequiredService<ISpacesManager>().GetSpace("Default");
        var security = space.SpaceSecurity.Clone();
        security.SetUnsignedProjectsAllowance(true); // the project saved here carries no signature
        space.SetSpaceSecurity(security);
        var id = WebConsoleSignInTests.Field(JObject.Parse(await (await client.PostAsJsonAsync("/api/v1/space/default/tasks", new { projectFile = project })).Content.ReadAsStringAsync()), "id");
        var computationId = WebConsoleSignInTests.Field(JObject.Parse(await (await client.PostAsync("/api/v1/space/default/computations/start/task/" + id, null)).Content.ReadAsStringAsync()), "computationId");

        JToken? failed = null;
        for (var i = 0; i < 100 && failed == null; i++, await Task.Delay(100))
            failed = JObject.Parse(await (await client.GetAsync("/api/v1/space/default/failed-computations")).Content.ReadAsStringAsync())["values"]!.FirstOrDefault();
        // The result reaches the computation through the result manager, apart from its listing among the failed ones.
        string? token = null;
        for (var i = 0; i < 100 && token == null; i++, await Task.Delay(100))
            token = (string?)JObject.Parse(await (await client.GetAsync("/api/v1/space/default/computations/" + computationId)).Content.ReadAsStringAsync()).SelectToken("state.data.resultObtainingToken");
        var result = await (await client.GetAsync("/api/v1/space/default/workflows-result/" + token + "/details")).Content.ReadAsStringAsync();
        await client.PostAsync("/api/v1/space/default/workflows-result/" + token + "/ack", null);
        await client.DeleteAsync("/api/v1/space/default/failed-computations/" + computationId);

        Assert.Equal(computationId, (string)failed!["computationId"]);
        Assert.Equal("Failure", (string)failed["result"]);
        Assert.Contains("The licence key file does not hold a readable licence key.", result);
        Assert.Equal(404, (int)(await client.GetAsync("/api/v1/space/default/workflows-result/" + token + "/details")).StatusCode);
        JToken remaining = new JArray(failed);
        for (var i = 0; i < 100 && remaining.HasValues; i++, await Task.Delay(50))
            remaining = JObject.Parse(await (await client.GetAsync("/api/v1/space/default/failed-computations")).Content.ReadAsStringAsync())["values"]!;
        Assert.Empty(remaining);
    }

    // The groups of a space's tasks as the tasks page orders them (api/v1/space/{space}/task-groups): a group moved up
    // and one renamed keep the order, and a deleted group's tasks are left in no group.
    [Fact]
    public async Task The_task_groups_are_moved_renamed_and_deleted()
    {
        var systemFolder = Directory.CreateTempSubdirectory("morph-server-").FullName;
        using var factory = Server(systemFolder);
        using var client = await SignedIn(factory, SpaceRolePermission.TasksSeeAndRun, SpaceRolePermission.TasksEditNotProjectPath);
        var tasks = (await TaskFeature(factory.Services)).ServerTasksRepository.SpaceTasks;
        foreach (var group in new[] { "Daily", "Weekly", "Monthly" })
        {
            var job = tasks.BuildEmptyJob();
            job.ProjectPath = Path.Combine(systemFolder, group + ".morph");
            job.Group = FSharpOption<JobGroupName>.Some(JobGroupName.NewFromString(group));
            tasks.AddNewJob(job);
        }
        async Task<string[]> Groups() => JObject.Parse(await client.GetStringAsync("/api/v1/space/default/task-groups"))["values"]!.Select(g => (string)g["group"]!).ToArray();

        await client.PostAsync("/api/v1/space/default/task-groups/move-up?group=Monthly", null);
        await client.PostAsJsonAsync("/api/v1/space/default/task-groups/rename?group=Daily", new { newGroupName = "Nightly" });
        var moved = await Groups();
        await client.DeleteAsync("/api/v1/space/default/task-groups?group=Weekly");

        Assert.Equal(new[] { "Nightly", "Monthly", "Weekly" }, moved);
        Assert.Equal(new[] { "Nightly", "Monthly" }, await Groups());
        Assert.Contains(tasks.GetTasks(), t => t.ProjectPath.EndsWith("Weekly.morph") && t.Group == null);
    }

    // A task switched off and on again over HTTP (tasks/{id}/changeMode): asking for the state it is already in is
    // refused as a conflict and changes nothing.
    [Fact]
    public async Task A_task_is_disabled_and_enabled_and_a_repeated_change_is_a_conflict()
    {
        var systemFolder = Directory.CreateTempSubdirectory("morph-server-").FullName;
        using var factory = Server(systemFolder);
        using var client = await SignedIn(factory, SpaceRolePermission.TasksSeeAndRun, SpaceRolePermission.TasksEditNotProjectPath);
        var tasks = (await TaskFeature(factory.Services)).ServerTasksRepository.SpaceTasks;
        var job = tasks.BuildEmptyJob();
        job.ProjectPath = Path.Combine(systemFolder, "nightly.morph");
        tasks.AddNewJob(job);
        Task<HttpResponseMessage> Change(bool enabled) => client.PostAsJsonAsync($"/api/v1/space/default/tasks/{job.ID}/changeMode", new { taskEnabled = enabled });

        var disabled = await Change(false);
        var again = await Change(false);
        Assert.Contains("\"enabled\":false", await disabled.Content.ReadAsStringAsync());
        Assert.Equal(409, (int)again.StatusCode);
        Assert.Contains("\"enabled\":true", await (await Change(true)).Content.ReadAsStringAsync());
    }
}
