using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Routing;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Helpers;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Exceptions;
using Morph.Server.FSLogic.Services;
using Morph.Server.FSLogic.Spaces;
using Morph.Server.WebConsole.Filters;
using Morph.Server.WebConsole.Services;
using Xunit;

namespace Morph.Tests.Server.WebConsole;

// The space a feature API request names is looked up in the server's spaces before the action runs: an unknown one
// is refused as not found, the 0.1 API client that names none is given the default space.
public class SpaceContextFilterTests
{
    private static CurrentContext Run(SpacesManager spaces, string? spaceId, string userAgent)
    {
        var current = new CurrentContext();
        var http = new DefaultHttpContext();
        http.Request.Headers.UserAgent = userAgent;
        var route = new RouteData();
        if (spaceId != null) route.Values["spaceid"] = spaceId;
        var context = new ActionExecutingContext(new ActionContext(http, route, new ActionDescriptor()), new List<IFilterMetadata>(),
            new Dictionary<string, object?>(), null!);
        new RequireSpaceContextAttribute(current, spaces).OnActionExecuting(context);
        return current;
    }

    [Fact]
    public async Task The_space_of_the_route_is_set_and_an_unknown_one_is_not_found()
    {
        var root = Directory.CreateTempSubdirectory("morph-spaces-").FullName;
        var fileSystem = new FileSystem();
        var file = Path.Combine(root, "settings.xml");
        new ServerSettings(root).ToXml().Save(file);
        var bus = new EventBusService(Array.Empty<IEventBusHandler>(), DispatchProxy.Create<IServerLogger, Nothing>(), new EventIdSequenceGenerator());
        var settings = new SettingsManager(fileSystem, file, bus, new SystemFolderProvider(fileSystem, root));
        var cryptor = new Cryptor(settings.CurrentSettings);
        var spaces = new SpacesManager(new SystemFolderProvider(fileSystem, root), new EventBusPipe<SpacesManager>(bus), new SpaceSharedConnectorsService(),
            new NoLicenseServerFeaturesService(), DispatchProxy.Create<IInitiatorContextFactory, Nothing>(), new SpaceStorageConfigurationFactory(settings, fileSystem),
            new ServerSpacesCollectionFactory(cryptor, new ServerSpaceAccessConfigReader(DispatchProxy.Create<IServerLogger, Nothing>(), cryptor)));
        await spaces.LoadSpacesAsync(settings.CurrentSettings);

        Assert.Equal("Default", Run(spaces, "default", "browser").Space.Name);
        Assert.Equal("Default", Run(spaces, null, "MorphServerApiClient/0.1").Space.Name);
        Assert.Null(Run(spaces, null, "browser").Space);
        Assert.Throws<ApiNotFoundException>(() => Run(spaces, "Nope", "browser"));
    }
}
