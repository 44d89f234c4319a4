using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Primitives;
using Microsoft.FSharp.Core;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services.CustomApiServer.Platform;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Spaces;
using Morph.Server.FSLogic.Models.UserPermissions;
using Morph.Server.WebConsole.Middleware.CustomApiServer;
using Xunit;

namespace Morph.Tests.Server.WebConsole;

// The custom API server of the started web console: its platform service, started by the configuration hub on the core
// start (a start of its own beside it raced the hub's), runs and follows the licence: without a key no HTTP method of an
// endpoint is allowed (the licensing middleware answers 405 for each).
public class WebConsoleCustomApiTests
{
    // A call of the custom API route reaches the traffic entry point (its engine and the computations it hands runs to,
    // with the trigger webhook processor of the trigger host): the API server core hub starts the platform on the core
    // start, and without a licence no space's API server is runnable, so the environment prefix is not found (404).
    [Fact]
    public async Task A_custom_api_call_of_the_started_server_finds_no_runnable_api_server_without_a_licence()
    {
        var systemFolder = Directory.CreateTempSubdirectory("morph-server-").FullName;
        using var factory = new StartedWebConsole().WithWebHostBuilder(host => host.UseSetting("sysfolder", systemFolder));
        using var client = factory.CreateClient();
        var platform = factory.Services.GetRequiredService<IApiServerPlatformService>();
        for (var wait = 0; wait < 100 && !platform.IsRunning; wait++)
        {
            await Task.Delay(100);
        }

        var response = await client.GetAsync("/web-api/sales/orders");

        Assert.True(platform.IsRunning);
        Assert.Equal(0, platform.MaxCustomApiServerSpaces);
        Assert.False(platform.IsHttpMethodAllowed("GET"));
        Assert.False(platform.IsHttpMethodAllowed("DELETE"));
        Assert.Equal(404, (int)response.StatusCode);
    }

    // A call of a custom API endpoint whose body is sent in a Windows code page (charset=windows-1252) is read in that
    // code page by the started server, as the agent and morph-cmd read one: the server runs the engine in its own process.
    [Fact]
    public void The_started_server_reads_a_request_body_in_a_windows_code_page()
    {
        var systemFolder = Directory.CreateTempSubdirectory("morph-server-").FullName;
        using var factory = new StartedWebConsole().WithWebHostBuilder(host => host.UseSetting("sysfolder", systemFolder));
        using var client = factory.CreateClient();
        var headers = new AdaptedHeaderDictionary(new Dictionary<string, StringValues> { ["Content-Type"] = "text/plain; charset=windows-1252" });
        var request = new AdaptedHttpRequest(new DefaultHttpContext().Request, IPAddress.Loopback, headers,
            new AdaptedQueryCollection(new Dictionary<string, StringValues>()), Stream.Null, true);

        Assert.Equal("caf\u00e9", request.Encoding.GetString(new byte[] { 0x63, 0x61, 0x66, 0xE9 }));
    }

    // A body whose charset the runtime does not know is read as UTF-8, as one that names no charset.
    [Fact]
    public void A_request_body_in_an_unknown_charset_is_read_as_utf8()
    {
        var headers = new AdaptedHeaderDictionary(new Dictionary<string, StringValues> { ["Content-Type"] = "text/plain; charset=unknown" });
        var request = new AdaptedHttpRequest(new DefaultHttpContext().Request, IPAddress.Loopback, headers,
            new AdaptedQueryCollection(new Dictionary<string, StringValues>()), Stream.Null, true);

        Assert.Equal(Encoding.UTF8, request.Encoding);
    }

    // A change of a space's API server environment (api/v1/space/{space}/api-server/environment/settings) names the
    // version it read (If-Match, the ETag the environment was read with): the change is made, and a second change that
    // names the same, now stale, version is refused.
    [Fact]
    public async Task A_change_of_the_api_server_environment_names_the_version_it_read()
    {
        var systemFolder = Directory.CreateTempSubdirectory("morph-server-").FullName;
        using var factory = WebConsoleSpaceTasksTests.Server(systemFolder);
        using var client = await WebConsoleSpaceTasksTests.SignedIn(factory, SpaceRolePermission.TasksSeeAndRun);
        var spaces = factory.Services.GetRequiredService<ISpacesManager>();
        var features = spaces.GetSpace("Default").SpaceFeatures.Clone();
        features.SetApiServer(new ApiServerFeatureConfiguration(SpaceFeatureToggle.Enabled));
        await spaces.UpdateSpaceAsync(new SpaceSaveConfigurationRequest("Default", null, null, features));
        var read = await client.GetAsync("/api/v1/space/Default/api-server/environment");
        for (var i = 0; i < 100 && !read.IsSuccessStatusCode; i++, await Task.Delay(100))
            read = await client.GetAsync("/api/v1/space/Default/api-server/environment");
        HttpRequestMessage Change(string baseUrlPath) => new(HttpMethod.Patch, "/api/v1/space/Default/api-server/environment/settings")
        {
            Headers = { { "If-Match", read.Headers.ETag!.ToString() } },
            Content = new StringContent($"[{{\"op\":\"replace\",\"path\":\"/baseUrlPath\",\"value\":\"{baseUrlPath}\"}}]", Encoding.UTF8, "application/json-patch+json"),
        };

        var changed = await client.SendAsync(Change("shop"));
        var stale = await client.SendAsync(Change("store"));

        Assert.True(changed.IsSuccessStatusCode, await changed.Content.ReadAsStringAsync());
        Assert.Equal(412, (int)stale.StatusCode);
        Assert.Contains("\"baseUrlPath\":\"shop\"", await client.GetStringAsync("/api/v1/space/Default/api-server/environment"));
    }
}
