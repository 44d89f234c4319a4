using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Encryption;
using Morph.Server.Dto.V1.WebAutomation.Environment;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.WebHookGateway;
using Morph.Server.FSLogic.Models.WebTasks;
using Morph.Server.FSLogic.WebHooks.Interfaces;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Morph.Tests.Server.WebConsole;

// The web automation services of the started program: the web tasks service a space linked to its web space gets
// reads the web tasks of that web space from the configurations store (each cross-linked to the others of its
// project), and a sync it remembers makes the web task published and found by its gateway name (its state: the
// gateway web tasks cannot be read from the stand-in gateway, so no orphans either), which the executions
// service then ties a new execution to (removed only once completed); the gateway sync clients, against the stand-in
// gateway, answer a failed sync instead of throwing.
public class WebConsoleWebAutomationTests
{
    private static WebApplicationFactory<Morph.Server.WebConsole.Program> Start() =>
        new StartedWebConsole()
            .WithWebHostBuilder(host => host.UseSetting("sysfolder", Directory.CreateTempSubdirectory("morph-webauto-").FullName));

    private static WebTaskEntity AddWebTask(IConfigurationsDbScope scope, WebSpaceId webSpace, string name) =>
        scope.WebTasksRepository.Create(new CreateWebTaskDbRequest(webSpace,
            new WebTaskConfiguration(name, MessageText.NewPlainText(""), WebTaskVisibility.UsersAndDevelopers,
                new WebTaskParametersConfiguration(true, Array.Empty<WebTaskParameterBinding>()), WebTaskSuccessBehaviour.NewRenderMessage(MessageText.NewPlainText("ok"))),
            new WebTaskProject(FSharpOption<string>.Some("sales.morph"), FSharpOption<WebTaskProjectMetadata>.None), new WebTaskSyncDetails()));

    [Fact]
    public async Task The_web_tasks_of_a_linked_web_space_are_read_synced_and_run()
    {
        using var factory = Start();
        using var client = factory.CreateClient();
        var store = factory.Services.GetRequiredService<IConfigurationsDbContext>();
        var webSpaceFqn = new GatewayWebSpaceFqn("tenant", "ext-1");
        WebSpaceEntity webSpace;
        WebTaskEntity load, report;
        using (var scope = store.CreateScope())
        {
            webSpace = scope.WebSpacesRepository.Create(new CreateWebSpaceDbRequest("Default", webSpaceFqn, new WebSpaceConfiguration("Sales", "sales", ""), new WebSpaceSyncDetails()));
            load = AddWebTask(scope, webSpace.WebSpaceId, "Load");
            report = AddWebTask(scope, webSpace.WebSpaceId, "Report");
            scope.Commit();
        }
        var link = new WebSpaceActiveLink("Default", "tenant", webSpace, new GatewayWebSpace(webSpaceFqn, "Sales", "sales", "", Array.Empty<WebSpaceIdentityProvider>(), null, null, null));
        var webTasks = factory.Services.GetRequiredService<IWebTasksServiceFactory>().CreateNew(link);
        await webTasks.InitAsync(CancellationToken.None);

        var all = await webTasks.GetAllAsync(CancellationToken.None);
        Assert.Equal(2, all.Length);
        Assert.All(all, webTask => Assert.True(webTask.WebTaskSyncState.IsNotPublished));
        Assert.Equal(report.WebTaskId, Assert.Single((await webTasks.TryGetByIdAsync(load.WebTaskId, CancellationToken.None)).Value.CrossLinks.SameProject).WebTaskId);
        Assert.Equal(report.WebTaskId, Assert.Single(webTasks.WebTasksByProjectFile("sales.morph", FSharpOption<WebTaskId>.Some(load.WebTaskId))).WebTask.WebTaskId);

        await webTasks.RememberSyncSuccessAsync(load.WebTaskId, new WebTaskSyncDetails
        {
            gatewayWebTaskId = "gw-1", syncTag = SyncTag.FromString("tag-1"), syncDate = FSharpOption<DateTime>.Some(new DateTime(2026, 1, 2))
        });
        var synced = (await webTasks.TryGetByFqnAsync(new GatewayWebTaskFqn("tenant", "ext-1", "gw-1"), CancellationToken.None)).Value;
        Assert.Equal(load.WebTaskId, synced.WebTask.WebTaskId);
        Assert.True(synced.WebTaskSyncState.IsGatewayRetrievalError);
        Assert.Empty(await webTasks.GetAllOrphanWebTasksAsync(CancellationToken.None));

        var executions = factory.Services.GetRequiredService<IWebTaskExecutionsServiceFactory>().CreateNew(webTasks);
        var fqn = new GatewayWebTaskExecutionFqn("tenant", "ext-1", "gw-1", "ex-1");
        var execution = await executions.AddNewPendingAsync(new GatewayWebTaskExecution(fqn, new GatewayUserIdentity { email = "ann@example.com" }), CancellationToken.None);
        Assert.Equal(("Load", true), (execution.WebTaskName, execution.State.IsPending));
        await executions.RemoveCompletedAsync(execution.ExecutionId, CancellationToken.None);
        Assert.Single(await executions.GetAllAsync(CancellationToken.None));
        await executions.SetStateAsync(fqn, WebTaskExecutionState.NewGatewayFinalFailed("gone"), CancellationToken.None);
        await executions.RemoveCompletedAsync(execution.ExecutionId, CancellationToken.None);
        Assert.Empty(await executions.GetAllAsync(CancellationToken.None));
    }

    [Fact]
    public async Task A_sync_against_the_stand_in_gateway_answers_a_failed_sync()
    {
        using var factory = Start();
        using var client = factory.CreateClient();
        var webSpaceFqn = new GatewayWebSpaceFqn("tenant", "ext-1");

        var webSpace = await factory.Services.GetRequiredService<IWebSpaceSyncClient>().GetWebSpaceAsync(webSpaceFqn, CancellationToken.None);
        var execution = await factory.Services.GetRequiredService<IWebTaskExecutionSyncClient>()
            .MarkStartedAsync(new GatewayWebTaskExecutionFqn("tenant", "ext-1", "gw-1", "ex-1"), CancellationToken.None);

        Assert.True(webSpace.IsError && webSpace.ErrorValue.IsUnreachable);
        Assert.True(execution.IsError && execution.ErrorValue.IsUnreachable);
    }

    // The environment of a space's web automation (api/v1/space/{space}/web-automation/environment): a user given a
    // role with the web tasks permission of web automation reads it, with the web task permissions the evaluator
    // gives for that role (not the external users'); a user without a role in the space is refused.
    [Fact]
    public async Task The_web_automation_environment_answers_a_role_holder_its_permissions_and_refuses_others()
    {
        var (factory, systemFolder) = WebConsoleNewUserTests.Start();
        using (factory)
        using (var client = WebConsoleNewUserTests.Tcp(factory))
        using (var adminSocket = WebConsoleNewUserTests.AdminSocket(systemFolder))
        {
            var admin = await WebConsoleNewUserTests.Administrator(client, adminSocket);
            var carol = await WebConsoleSpaceAclTests.NewUser(client, admin, "carol");
            await WebConsoleSpaceAclTests.NewUser(client, admin, "bob");
            var role = await client.SendAsync(WebConsoleNewUserTests.Post(admin, "/api/v1/space/Default/space-acl/roles",
                new { Name = "Web tasks", RoleType = "Regular", Permissions = new { Set = new[] { "WebAutomationViewAddEditDeleteWebTasksPermission" } } }));
            await WebConsoleSpaceAclTests.Assign(client, admin, carol, WebConsoleSignInTests.Field(await WebConsoleSignInTests.Json(role), "RoleId"));

            var granted = await client.SendAsync(WebConsoleSignInTests.Get("/api/v1/space/Default/web-automation/environment", await WebConsoleSpaceAclTests.SignIn(client, "carol")));
            var refused = await client.SendAsync(WebConsoleSignInTests.Get("/api/v1/space/Default/web-automation/environment", await WebConsoleSpaceAclTests.SignIn(client, "bob")));

            var body = await granted.Content.ReadAsStringAsync();
            Assert.True(200 == (int)granted.StatusCode, body);
            Assert.Equal(new[] { WebAutomationPermissionDto.WebTasksView, WebAutomationPermissionDto.WebTaskAdd, WebAutomationPermissionDto.WebTaskEdit,
                    WebAutomationPermissionDto.WebTaskDelete, WebAutomationPermissionDto.WebTasksSync, WebAutomationPermissionDto.OrphanWebTaskRemove },
                JObject.Parse(body).GetValue("Permissions", StringComparison.OrdinalIgnoreCase)!.Select(x => (WebAutomationPermissionDto)x.Value<int>()));
            Assert.Equal(403, (int)refused.StatusCode);
        }
    }

    // The public URL preview of a web space slug (a web administrator, before any web space is linked) reaches the
    // gateway sync client, here without a gateway: the answer is a field error on the slug, not an ambiguous route.
    [Fact]
    public async Task The_public_url_preview_answers_the_gateway_error_on_the_slug()
    {
        var (factory, systemFolder) = WebConsoleNewUserTests.Start();
        using (factory)
        using (var client = WebConsoleNewUserTests.Tcp(factory))
        using (var adminSocket = WebConsoleNewUserTests.AdminSocket(systemFolder))
        {
            var admin = await WebConsoleNewUserTests.Administrator(client, adminSocket);

            var preview = await client.SendAsync(WebConsoleNewUserTests.Post(admin, "/api/v1/space/Default/web-automation/web-space-routines/preview-public-url", new { Slug = "sales" }));

            var body = await preview.Content.ReadAsStringAsync();
            Assert.True(400 == (int)preview.StatusCode, body);
            Assert.Contains("Slug", body);
        }
    }
}

public class WebConsoleWebAutomationResolverTests
{
    // The feature resolver of the started program: the Default space, its web automation off, has no
    // feature (by space name and by the name of a web space linked to it) and answers its state instead.
    [Fact]
    public async Task A_space_without_a_running_feature_resolves_to_none_and_its_state()
    {
        using var factory = new StartedWebConsole()
            .WithWebHostBuilder(host => host.UseSetting("sysfolder", Directory.CreateTempSubdirectory("morph-webauto-").FullName));
        using var client = factory.CreateClient();
        var status = factory.Services.GetRequiredService<Morph.Server.BusinessLogic.Services.IGlobalServerStatusService>();
        for (var i = 0; i < 100 && !status.IsReady(); i++)
        {
            await Task.Delay(100);
        }
        using (var scope = factory.Services.GetRequiredService<IConfigurationsDbContext>().CreateScope())
        {
            scope.WebSpacesRepository.Create(new CreateWebSpaceDbRequest("Default", new GatewayWebSpaceFqn("tenant", "ext-1"), new WebSpaceConfiguration("Sales", "sales", ""), new WebSpaceSyncDetails()));
            scope.Commit();
        }
        var resolver = factory.Services.GetRequiredService<IWebAutomationFeatureResolver>();
        var space = factory.Services.GetRequiredService<ISpacesService>().GetSpace("Default");

        Assert.Null(resolver.TryResolve("Default"));
        Assert.Null(resolver.TryResolve(new GatewayWebSpaceFqn("tenant", "ext-1")));
        var state = resolver.GetFeatureState(space);
        Assert.False(space.SpaceFeatures.WebAutomation.IsEnabled);
        Assert.True(state.IsDisabled);
        Assert.ThrowsAny<Exception>(() => resolver.Resolve("Default"));
    }
}
