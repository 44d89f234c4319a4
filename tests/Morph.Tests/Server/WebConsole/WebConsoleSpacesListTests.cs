using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Model;
using Xunit;

namespace Morph.Tests.Server.WebConsole;

// The space list of the desktop's server link (010 ServerLinkManager.GetServerSpacesAsync, which the server link
// editor shows before a space is chosen to publish to): the 005 server SDK client waits for the server's status to be
// ready, then lists the server's spaces (api/v1/spaces/list), each with its name and its sign-in kinds.
[Collection("Licensing service")]
public class WebConsoleSpacesListTests
{
    [Fact]
    public async Task The_sdk_client_lists_the_spaces_of_a_ready_server()
    {
        using var factory = new WebApplicationFactory<Morph.Server.WebConsole.Program>().WithWebHostBuilder(host => host
            .UseSetting("sysfolder", Directory.CreateTempSubdirectory("morph-server-").FullName).UseSetting("port", "0"));
        factory.UseKestrel();
        factory.StartServer();
        var address = factory.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
        using var sdk = new MorphServerApiClient(new System.Uri(address));

        var status = await sdk.GetServerStatusAsync(CancellationToken.None);
        var spaces = await sdk.GetSpacesListAsync(CancellationToken.None);

        Assert.Equal(ServerStatusCode.Ok, status.StatusCode);
        var space = Assert.Single(spaces.Items, s => s.SpaceName == "Default");
        Assert.NotNull(space.SpaceAuthenticationProviderTypes);
    }
}
