using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Morph.DataDrivers.MorphServer;
using Morph.Server.Sdk.Model;
using Xunit;

namespace Morph.Tests.Server.WebConsole;

// The sign-in providers the desktop's server link asks the server for before it signs in (005 SDK client
// GetAuthProvidersList, api/v1/auth/idp-list): a new server offers its internal user name and password provider,
// without "keep me signed in" (an enterprise feature; this server has no licence).
[Collection("Licensing service")]
public class WebConsoleSignInProvidersTests
{
    [Fact]
    public async Task The_sdk_client_lists_the_internal_provider_of_a_new_server()
    {
        using var factory = new StartedWebConsole().WithWebHostBuilder(host => host
            .UseSetting("sysfolder", Directory.CreateTempSubdirectory("morph-server-").FullName).UseSetting("port", "0"));
        factory.UseKestrel();
        factory.StartServer();
        var address = factory.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
        using var sdk = MorphServerAuthenticationBroker.CreateExtendedClient(address);

        var providers = await sdk.GetAuthProvidersList(CancellationToken.None);

        var provider = Assert.Single(providers.Items);
        Assert.IsType<InternalIdP>(provider);
        Assert.False(provider.CanKeepLongSession); // "keep me signed in" waits on the enterprise feature
    }
}
