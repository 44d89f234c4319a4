using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FSharp.Core;
using Morph.CSContracts.MutableStateProvider;
using Morph.CSContracts.MutableStates;
using Morph.CSContracts.ServerLink;
using Morph.DataDrivers.RepositoryProviders;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.Spaces;
using Morph.Server.FSLogic.Models.UserPermissions;
using Xunit;
using static Morph.Tests.Server.WebConsole.WebConsoleSignInTests;

namespace Morph.Tests.Server.WebConsole;

// A space's shared memory over HTTP (api/v1/space/{space}/sharedmemory) by a user whose role configures the space's
// connectors: a value set, a number added to it, and the value read back.
public class WebConsoleSharedMemoryTests
{
    [Fact]
    public async Task A_value_set_and_incremented_is_read_back()
    {
        using var factory = new StartedWebConsole().WithWebHostBuilder(host => host
            .UseSetting("sysfolder", Directory.CreateTempSubdirectory("morph-shm-").FullName)
            .ConfigureTestServices(services => services.AddSingleton<IStartupFilter, WebConsoleSharedConnectorsTests.LoopbackCaller>()));
        using var client = factory.CreateClient();
        var token = await WebConsoleSharedConnectorsTests.SignIn(factory.Services, client, SpaceRolePermission.RepositoryReadConnectors, SpaceRolePermission.RepositoryConfigureBaseSettings);
        HttpRequestMessage Put(string path, object body) => new(HttpMethod.Put, "/api/v1/space/Default/sharedmemory/" + path) { Headers = { { "X-TordaNix-Auth", token } }, Content = JsonContent.Create(body) };

        var set = await client.SendAsync(Put("item", new { key = "orders", value = new { typeCode = "Number", contents = "41" }, overwriteBehavior = "fail" }));
        var added = await client.SendAsync(Put("number/increment", new { key = "orders", value = 1, missingKeyBehavior = "Throw" }));
        var read = await client.SendAsync(Get("/api/v1/space/Default/sharedmemory/item?key=orders", token));

        Assert.Equal(200, (int)set.StatusCode);
        Assert.Equal(200, (int)added.StatusCode);
        Assert.Equal("{\"contents\":\"42\",\"typeCode\":\"Number\"}", await read.Content.ReadAsStringAsync());
    }

    // The shared memory of a server space through the engine's provider (the mutable state provider of the space's
    // repository, MorphServerMutableStateProvider, as a connector's GetMutableStateAsync reaches it): a value set under the
    // shared memory tag is read and listed back through the SDK's calls of the space's mutable states
    // (api/v1/space/{space}/mutable/{connectorId}, 024 SpaceMutableStateApiController).
    [Fact]
    public async Task A_value_set_through_the_server_provider_is_read_and_listed()
    {
        using var factory = new StartedWebConsole().WithWebHostBuilder(host => host
            .UseSetting("sysfolder", Directory.CreateTempSubdirectory("morph-shm-").FullName).UseSetting("port", "0")
            .ConfigureTestServices(services => services.AddSingleton<IStartupFilter, ServerRepositoryProviderTests.DesktopClientHeaders>()));
        factory.UseKestrel();
        factory.StartServer();
        await ServerRepositoryProviderTests.AllowAnonymousConnectors(factory.Services);
        var address = factory.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First(a => a.StartsWith("http"));
        var space = ServerSpaceIdentifier.PersistentOrAnonymous(address, "Default", null);
        using var connections = await ServerRepositoryProviderTests.AnonymousConnections(space);
        using var repository = RepositoryProviderFactory.Create(space, connections);
        var provider = repository.GetMutableStateProvider();
        var memory = MutableStateCompositeKey.GlobalMemoryTag;

        await provider.SetState(SharedMemoryState.FromCell(Cell.NewNumber(41), "alice"), memory, "orders", OverwriteBehavior.Overwrite, CancellationToken.None);
        var read = await provider.GetState<SharedMemoryState>(memory, "orders", false, CancellationToken.None);
        var listed = await provider.ListStates(memory, MutableStateSerializer.GetStateTypeId<SharedMemoryState>(), "ord", 0, 0, CancellationToken.None);

        Assert.Equal(Cell.NewNumber(41), read.ToCell());
        var (key, state) = Assert.Single(listed);
        Assert.Equal(("orders", Cell.NewNumber(41)), (key.DynamicId, ((SharedMemoryState)state).ToCell()));
    }

    // A value set with the "ignore" behavior (OverwriteBehavior.IgnoreIfExists) is written under a new key and keeps the
    // value of a key that exists.
    [Fact]
    public async Task A_value_set_with_ignore_keeps_an_existing_key()
    {
        using var factory = new StartedWebConsole().WithWebHostBuilder(host => host
            .UseSetting("sysfolder", Directory.CreateTempSubdirectory("morph-shm-").FullName)
            .ConfigureTestServices(services => services.AddSingleton<IStartupFilter, WebConsoleSharedConnectorsTests.LoopbackCaller>()));
        using var client = factory.CreateClient();
        var token = await WebConsoleSharedConnectorsTests.SignIn(factory.Services, client, SpaceRolePermission.RepositoryReadConnectors, SpaceRolePermission.RepositoryConfigureBaseSettings);
        HttpRequestMessage Set(string key, string contents) => new(HttpMethod.Put, "/api/v1/space/Default/sharedmemory/item")
        {
            Headers = { { "X-TordaNix-Auth", token } },
            Content = JsonContent.Create(new { key, value = new { typeCode = "Text", contents }, overwriteBehavior = "ignore" }),
        };

        var created = await client.SendAsync(Set("region", "north"));
        var ignored = await client.SendAsync(Set("region", "south"));
        var read = await client.SendAsync(Get("/api/v1/space/Default/sharedmemory/item?key=region", token));

        Assert.Equal(200, (int)created.StatusCode);
        Assert.True(200 == (int)ignored.StatusCode, await ignored.Content.ReadAsStringAsync());
        Assert.Equal("{\"contents\":\"north\",\"typeCode\":\"Text\"}", await read.Content.ReadAsStringAsync());
    }

    // A repository file installed over the space's own (as the repository API's installContent does: the file swapped in
    // place, the space pointed at it again) is read with its own key: the shared connectors service tells the bus the
    // repository changed, and the mutable state service drops the provider it kept for the old file.
    [Fact]
    public async Task A_repository_installed_over_the_spaces_file_is_read_with_its_key()
    {
        using var factory = new StartedWebConsole().WithWebHostBuilder(host => host
            .UseSetting("sysfolder", Directory.CreateTempSubdirectory("morph-shm-").FullName));
        factory.CreateClient().Dispose();
        var spaces = factory.Services.GetRequiredService<ISpacesManager>();
        var memory = factory.Services.GetRequiredService<ISharedMemoryShim>();
        await spaces.AddSpaceAsync(new SpaceCreateRequest
        {
            SpaceName = "Sales",
            SpaceRepositoryFileSource = new SpaceRepositoryFileSource.New("", RepositoryEncryptionConfig.None),
        }, new InitiatorContext(null, null, null, null, null, null, null));
        await memory.Remember(FSharpOption<string>.Some("Sales"), "orders", Cell.NewNumber(41), OverwriteBehavior.Overwrite, CancellationToken.None);
        await memory.Remember(FSharpOption<string>.Some("Default"), "region", Cell.NewText("north"), OverwriteBehavior.Overwrite, CancellationToken.None);
        var space = spaces.GetSpace("Default");
        var file = Path.GetTempFileName();
        File.Copy(spaces.GetSpace("Sales").SpaceSettings.RepositoryFile, file, true);

        await factory.Services.GetRequiredService<IRepositoryHotSwapService>().ReplaceRepositoryWithTempFile(space, file, space.SpaceSettings.RepositoryFile, CancellationToken.None);
        await spaces.UpdateSpaceAsync(new SpaceUpdateRepositoryRequest { SpaceName = "Default", RepositoryFilePath = space.SpaceSettings.RepositoryFile });

        Cell orders = null;
        for (var i = 0; i < 50 && orders == null; i++)
        {
            try { orders = await memory.Recall(FSharpOption<string>.Some("Default"), "orders", true, CancellationToken.None); }
            catch (CryptographicException) { await Task.Delay(100); }
        }
        Assert.Equal(Cell.NewNumber(41), orders);
    }
}
