using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FSharp.Core;
using Morph.Scheduler;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Services.ComputingAgents;
using Morph.Server.BusinessLogic.Services.ComputingAgents.Models;
using Morph.Server.BusinessLogic.Services.FileMonitorService;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Spaces;
using Morph.Server.FSLogic.Models.Triggers;
using Morph.Server.FSLogic.Models.Triggers.TriggerConfigurations;
using Morph.Server.FSLogic.Models.Triggers.TriggerFilters;
using Morph.Server.FSLogic.Models.UserPermissions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Morph.Tests.Server.WebConsole;

// The listener triggers in the started program: a listener is registered on the trigger host of the in-process agent
// leased for its space, and its executor's messages come back through the trigger router to the coordinator that holds
// it.
[Collection("Licensing service")]
public class WebConsoleListenerTriggersTests
{
    private readonly string _systemFolder = Directory.CreateTempSubdirectory("morph-listeners-").FullName;

    private WebApplicationFactory<Morph.Server.WebConsole.Program> Server() =>
        new StartedWebConsole().WithWebHostBuilder(host => host
            .UseSetting("sysfolder", _systemFolder));

    private static async Task RunningAgent(IServiceProvider services)
    {
        var accounts = services.GetRequiredService<IRunAsAccountsManager>();
        for (var i = 0; i < 100 && !(accounts.GetAll().Count > 0 && accounts.GetDefaultAgent()?.Status is AgentStatus.Running); i++)
            await Task.Delay(100);
    }

    // A file watch of the file monitor (the service triggers of a space): the file is changed, the in-process trigger host's
    // file listener reports it after its delay, and the subscriber is notified.
    [Fact]
    public async Task A_file_watch_notifies_its_subscriber_when_the_file_changes()
    {
        using var factory = Server();
        factory.CreateClient().Dispose();
        await RunningAgent(factory.Services);
        var file = Path.Combine(_systemFolder, "orders.csv");
        File.WriteAllText(file, "a");
        var notified = new TaskCompletionSource();

        using var subscription = await factory.Services.GetRequiredService<IFileMonitorService>()
            .SubscribeToFileChangesAsync("Default", file, _ => { notified.TrySetResult(); return Task.CompletedTask; });
        // The watch is set up on the agent after the subscription returns: the file is changed again until it is reported.
        for (var i = 0; i < 20 && !notified.Task.IsCompleted; i++)
        {
            File.AppendAllText(file, "b");
            await Task.WhenAny(notified.Task, Task.Delay(1000));
        }

        Assert.True(notified.Task.IsCompleted);
    }

    // When the space's run-as account changes, the trigger router hands its file watch over to a worker of the new
    // account (the listener leaves the old worker): with no worker of that account to lease, a change of the file is no
    // longer reported.
    [Fact]
    public async Task A_file_watch_leaves_the_old_worker_when_the_space_run_as_account_changes()
    {
        using var factory = Server();
        factory.CreateClient().Dispose();
        await RunningAgent(factory.Services);
        var file = Path.Combine(_systemFolder, "orders.csv");
        File.WriteAllText(file, "a");
        var notified = 0;
        using var subscription = await factory.Services.GetRequiredService<IFileMonitorService>()
            .SubscribeToFileChangesAsync("Default", file, _ => { Interlocked.Increment(ref notified); return Task.CompletedTask; });
        // Changed again (after the watch's delay of 3 s has passed) until reported, as the watch is set up after the subscription returns.
        for (var i = 0; i < 200 && notified == 0; i++, await Task.Delay(100))
            if (i % 50 == 0) File.AppendAllText(file, "b");
        var spaces = factory.Services.GetRequiredService<ISpacesManager>();

        await spaces.UpdateSpaceAsync(new Morph.Server.BusinessLogic.Model.SpaceSaveConfigurationRequest("Default",
            FSharpOption<RunAsAccountRef>.Some(RunAsAccountRef.FromId(Guid.NewGuid())), null, spaces.GetSpace("Default").SpaceFeatures.Clone()));
        await Task.Delay(1000);
        var before = notified;
        File.AppendAllText(file, "c");
        await Task.Delay(5000);

        Assert.Equal((1, 1), (before, notified));
    }

    // A task's listener and poller triggers need the advanced triggers of the licence: on a server without one the task
    // trigger coordinator hands each to its controller, which does not register it, and the trigger reports why.
    [Fact]
    public async Task A_task_listener_and_poller_are_refused_without_the_advanced_triggers_licence()
    {
        using var factory = Server();
        factory.CreateClient().Dispose();
        await RunningAgent(factory.Services);
        var feature = FSharpOption<IComposedServerTaskFeature>.None;
        for (var i = 0; i < 100 && feature == null; i++, await Task.Delay(50))
            feature = factory.Services.GetRequiredService<ISpaceTasksService>().TryGetComposedServerTaskFeature("Default");
        var job = feature.Value.ServerTasksRepository.SpaceTasks.BuildEmptyJob();
        var precondition = new FilterOptionalStringValue(FSharpOption<string>.Some("x"), true);
        var listener = new FakeListenerConfiguration(CompositeTriggerSourceId.GenerateNew(TriggerOwner.NewJob(job.ID)), TriggerSwitch.Enabled,
            FSharpOption<string>.None, TaskTimeSpan.NewSeconds(1), new FakeListenerFilter(precondition), DocumentVersion.NewDocumentVersion("1"));
        var poller = new FakePollerConfiguration(CompositeTriggerSourceId.GenerateNew(TriggerOwner.NewJob(job.ID)), TriggerSwitch.Enabled,
            FSharpOption<string>.None, TaskTimeSpan.NewSeconds(1), ConnectorName.FromString("Orders api"), new FakePollerFilter(precondition),
            DocumentVersion.NewDocumentVersion("1"));

        var listening = await feature.Value.TriggersCoordinator.CreateTrigger(job, listener, CancellationToken.None);
        var polling = await feature.Value.TriggersCoordinator.CreateTrigger(job, poller, CancellationToken.None);

        Assert.Contains("licence", listening.Metrics.LastErrorMessage.Value);
        Assert.Contains("licence", polling.Metrics.LastErrorMessage.Value);
    }

    // A file trigger of a task made over the triggers API (api/v1/space/{space}/tasks/{task}/triggers) with its size and
    // extension filters left unchecked with no value: they stay unchecked, and the trigger can be
    // changed afterwards (a change is checked against the same rules as the creation).
    [Fact]
    public async Task A_file_trigger_with_unchecked_size_filters_is_kept_so_and_can_be_changed()
    {
        using var factory = WebConsoleSpaceTasksTests.Server(_systemFolder);
        using var client = await WebConsoleSpaceTasksTests.SignedIn(factory, SpaceRolePermission.TasksSeeAndRun, SpaceRolePermission.TasksEditNotProjectPath, SpaceRolePermission.TasksEditProjectPath);
        var tasks = (await WebConsoleSpaceTasksTests.TaskFeature(factory.Services)).ServerTasksRepository.SpaceTasks;
        var job = tasks.BuildEmptyJob();
        job.ProjectPath = Path.Combine(_systemFolder, "orders.morph");
        tasks.AddNewJob(job);
        var unset = new { value = (int?)null, isChecked = false };

        var created = await client.PostAsJsonAsync($"/api/v1/space/default/tasks/{job.ID}/triggers?triggerType=FileEventsListener", new
        {
            @switch = "Enabled", watchFolder = _systemFolder, fileEvent = "FileAppears",
            filter = new { fileNameContains = new { value = "orders", isChecked = true }, fileExtensions = new { value = (string[]?)null, isChecked = false }, fileSizeGreaterThanKb = unset, fileSizeLessThanKb = unset },
        });
        var trigger = JObject.Parse(await created.Content.ReadAsStringAsync());
        var changed = await client.SendAsync(new HttpRequestMessage(HttpMethod.Patch, $"/api/v1/space/default/tasks/{job.ID}/triggers/{trigger["triggerId"]}")
            { Content = new StringContent("[{\"op\":\"replace\",\"path\":\"/notes\",\"value\":\"daily orders\"}]", Encoding.UTF8, "application/json-patch+json") });

        Assert.True(created.IsSuccessStatusCode, trigger.ToString());
        Assert.False((bool)trigger["filter"]!["fileSizeLessThanKb"]!["isChecked"]!);
        Assert.False((bool)trigger["filter"]!["fileExtensions"]!["isChecked"]!);
        Assert.True(changed.IsSuccessStatusCode, await changed.Content.ReadAsStringAsync());
        Assert.Equal("daily orders", (string)JObject.Parse(await changed.Content.ReadAsStringAsync())["notes"]!);
    }

    // A file trigger whose extension filter is checked with no value is refused, as with an empty list.
    [Fact]
    public async Task A_file_trigger_with_a_checked_extension_filter_and_no_value_is_refused()
    {
        using var factory = WebConsoleSpaceTasksTests.Server(_systemFolder);
        using var client = await WebConsoleSpaceTasksTests.SignedIn(factory, SpaceRolePermission.TasksSeeAndRun, SpaceRolePermission.TasksEditNotProjectPath, SpaceRolePermission.TasksEditProjectPath);
        var tasks = (await WebConsoleSpaceTasksTests.TaskFeature(factory.Services)).ServerTasksRepository.SpaceTasks;
        var job = tasks.BuildEmptyJob();
        job.ProjectPath = Path.Combine(_systemFolder, "orders.morph");
        tasks.AddNewJob(job);
        var unset = new { value = (int?)null, isChecked = false };

        var created = await client.PostAsJsonAsync($"/api/v1/space/default/tasks/{job.ID}/triggers?triggerType=FileEventsListener", new
        {
            @switch = "Enabled", watchFolder = _systemFolder, fileEvent = "FileAppears",
            filter = new { fileNameContains = new { value = "orders", isChecked = true }, fileExtensions = new { value = (string[]?)null, isChecked = true }, fileSizeGreaterThanKb = unset, fileSizeLessThanKb = unset },
        });

        Assert.Equal(System.Net.HttpStatusCode.BadRequest, created.StatusCode);
    }
}
