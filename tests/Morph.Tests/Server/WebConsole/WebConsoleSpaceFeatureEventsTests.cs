using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FSharp.Core;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.BusinessLogic.Services.CustomApiServer;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Spaces;
using Xunit;

namespace Morph.Tests.Server.WebConsole;

// A space created or its features changed in the started program: the spaces manager tells the bus, and the feature
// hubs set up the features of the new space as they set up the loaded ones on the core start, switch a feature
// whose setting changed, and end the features of a deleted space.
[Collection("Licensing service")]
public class WebConsoleSpaceFeatureEventsTests
{
    private static WebApplicationFactory<Morph.Server.WebConsole.Program> Server() =>
        new StartedWebConsole().WithWebHostBuilder(host => host
            .UseSetting("sysfolder", Directory.CreateTempSubdirectory("morph-server-").FullName));

    // Whether the space's task feature stands (true) or not (false) within five seconds.
    private static async Task<bool> TaskFeatureBecomes(IServiceProvider services, string spaceName, bool standing)
    {
        var tasks = services.GetRequiredService<ISpaceTasksService>();
        for (var i = 0; i < 100 && (tasks.TryGetComposedServerTaskFeature(spaceName) != null) != standing; i++)
        {
            await Task.Delay(50);
        }
        return (tasks.TryGetComposedServerTaskFeature(spaceName) != null) == standing;
    }

    [Fact]
    public async Task A_space_created_gets_its_task_feature()
    {
        using var factory = Server();
        using var client = factory.CreateClient();
        await TaskFeatureBecomes(factory.Services, "Default", true);

        await factory.Services.GetRequiredService<ISpacesManager>().AddSpaceAsync(new SpaceCreateRequest
        {
            SpaceName = "Sales",
            SpaceRepositoryFileSource = new SpaceRepositoryFileSource.New("", RepositoryEncryptionConfig.None),
        }, new InitiatorContext(null, null, null, null, null, null, null));

        Assert.True(await TaskFeatureBecomes(factory.Services, "Sales", true));
    }

    [Fact]
    public async Task A_space_whose_tasks_are_switched_off_loses_its_task_feature()
    {
        using var factory = Server();
        using var client = factory.CreateClient();
        Assert.True(await TaskFeatureBecomes(factory.Services, "Default", true));
        var spaces = factory.Services.GetRequiredService<ISpacesManager>();
        var features = spaces.Spaces.Single(s => s.Name == "Default").SpaceFeatures.Clone();
        features.SetTasks(new TasksFeatureConfiguration(SpaceFeatureToggle.Disabled));

        await spaces.UpdateSpaceAsync(new SpaceSaveConfigurationRequest("Default", null, null, features));

        Assert.True(await TaskFeatureBecomes(factory.Services, "Default", false));
    }

    // The space's API server stands in the modules (its licence slot taken) while the space does.
    [Fact]
    public async Task A_deleted_space_loses_its_api_server()
    {
        using var factory = Server();
        using var client = factory.CreateClient();
        var spaces = factory.Services.GetRequiredService<ISpacesManager>();
        var apiServers = factory.Services.GetRequiredService<IApiServerModulesOrchestrator>();
        var features = spaces.Spaces.Single(s => s.Name == "Default").SpaceFeatures.Clone();
        features.SetApiServer(new ApiServerFeatureConfiguration(SpaceFeatureToggle.Enabled));
        await spaces.UpdateSpaceAsync(new SpaceSaveConfigurationRequest("Default", null, null, features));
        for (var i = 0; i < 100 && apiServers.GetFor("Default") == null; i++)
        {
            await Task.Delay(50);
        }
        var before = apiServers.GetFor("Default") != null;

        await spaces.DropSpaceAsync(spaces.Spaces.Single(s => s.Name == "Default"));
        for (var i = 0; i < 100 && apiServers.GetFor("Default") != null; i++)
        {
            await Task.Delay(50);
        }

        Assert.True(before);
        Assert.Null(apiServers.GetFor("Default"));
    }
}
