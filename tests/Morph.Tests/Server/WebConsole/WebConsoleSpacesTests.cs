using System.IO;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FSharp.Core;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.FSLogic;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Spaces;
using Xunit;

namespace Morph.Tests.Server.WebConsole;

// The spaces of the started web console: the spaces manager the program registers creates the Default space in the
// system folder on its first use, and a space created through it is listed over HTTP (api/v1/spaces/list); without a
// licence no catalog space is licensed, so the new space has no data catalog.
public class WebConsoleSpacesTests
{
    [Fact]
    public async Task A_space_created_in_the_started_server_is_listed_over_http()
    {
        var systemFolder = Directory.CreateTempSubdirectory("morph-server-").FullName;
        using var factory = new StartedWebConsole().WithWebHostBuilder(host => host.UseSetting("sysfolder", systemFolder));
        using var client = factory.CreateClient();

        var created = await factory.Services.GetRequiredService<ISpacesManager>().AddSpaceAsync(new SpaceCreateRequest
        {
            SpaceName = "Sales",
            SpaceRepositoryFileSource = new SpaceRepositoryFileSource.New("", RepositoryEncryptionConfig.None),
        }, new InitiatorContext(null, null, null, null, null, null, null));
        var response = await client.GetAsync("/api/v1/spaces/list");
        var body = await response.Content.ReadAsStringAsync();

        Assert.True(response.IsSuccessStatusCode, body);
        Assert.Contains("\"Default\"", body);
        Assert.Contains("\"Sales\"", body);
        Assert.True(File.Exists(created.SpaceSettings.RepositoryFile));
        Assert.False(created.SpaceFeatures.DataCatalog.Switch.IsEnabled);
    }
}
