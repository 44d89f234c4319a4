using System.IO;
using System.Linq;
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
// system folder on its first start, and a space created through it is there at the next start. (Listing them over
// HTTP, api/v1/spaces/list, waits on the authorization service the discovery controller receives.)
public class WebConsoleSpacesTests
{
    // The evaluated user identities (EvaluatedUserIdentitiesService) are not in the build yet: the system user the
    // spaces manager acts as when it creates the Default space repository, and the anonymous user of the request.
    private sealed class SystemUsers : IEvaluatedUserIdentitiesService
    {
        public Task InitAsync() => Task.CompletedTask;
        public Task RebuildSystemUsersAsync() => Task.CompletedTask;
        public FSharpOption<EvaluatedUserIdentity> TryGet(UserId userId) =>
            userId.Equals(UserId.FromString("usr_848caeaf106d4ab1b86694c85303690f")) || userId.Equals(UserId.FromString("usr_cc778c90c65b4d5bbc83b84901751199"))
                ? FSharpOption<EvaluatedUserIdentity>.Some(new EvaluatedUserIdentity { claimsPrincipal = new ClaimsPrincipal() })
                : null;
    }

    private static WebApplicationFactory<Morph.Server.WebConsole.Program> Server(string systemFolder) =>
        new WebApplicationFactory<Morph.Server.WebConsole.Program>().WithWebHostBuilder(host => host.UseSetting("sysfolder", systemFolder)
            .ConfigureTestServices(services => services.AddSingleton<IEvaluatedUserIdentitiesService, SystemUsers>()));

    [Fact]
    public async Task A_space_created_in_the_started_server_is_listed_after_a_restart()
    {
        var systemFolder = Directory.CreateTempSubdirectory("morph-server-").FullName;
        IServerSpace created;
        using (var first = Server(systemFolder))
        {
            created = await first.Services.GetRequiredService<ISpacesManager>().AddSpaceAsync(new SpaceCreateRequest
            {
                SpaceName = "Sales",
                SpaceRepositoryFileSource = new SpaceRepositoryFileSource.New("", RepositoryEncryptionConfig.None),
            }, new InitiatorContext(null, null, null, null, null, null, null));
        }

        using var second = Server(systemFolder);
        var spaces = second.Services.GetRequiredService<ISpacesManager>();

        Assert.Equal(new[] { "Default", "Sales" }, spaces.Spaces.Select(x => x.Name));
        Assert.True(File.Exists(created.SpaceSettings.RepositoryFile));
        // Without a licence no catalog space is licensed: the new space has no data catalog, the Default space has.
        Assert.False(spaces.GetSpace("sales")!.SpaceFeatures.DataCatalog.Switch.IsEnabled);
        Assert.True(spaces.GetDefaultSpace().SpaceFeatures.DataCatalog.Switch.IsEnabled);
    }
}
