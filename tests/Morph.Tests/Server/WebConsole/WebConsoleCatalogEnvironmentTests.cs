using System.IO;
using System.Threading.Tasks;
using Morph.Server.FSLogic.Models.UserPermissions;
using Xunit;
using static Morph.Tests.Server.WebConsole.WebConsoleSignInTests;

namespace Morph.Tests.Server.WebConsole;

// The catalog of a space as the web console shows it (api/v1/space/{space}/catalog/environment): the feature's state
// (without a key, the licence's refusal) and what the user's role lets it do with issues and boards.
[Collection("Licensing service")]
public class WebConsoleCatalogEnvironmentTests
{
    [Fact]
    public async Task The_catalog_environment_shows_the_licence_refusal_and_the_users_permissions()
    {
        using var factory = WebConsoleSpaceTasksTests.Server(Directory.CreateTempSubdirectory("morph-server-").FullName);
        using var client = await WebConsoleSpaceTasksTests.SignedIn(factory, SpaceRolePermission.BoardsSee, SpaceRolePermission.IssuesCreateModifyForwardSnooze);

        var environment = await Json(await client.GetAsync("/api/v1/space/default/catalog/environment"));

        Assert.Equal("NotLicensed", (string)environment.SelectToken("featureState.data.errors[0].errorCode"));
        Assert.True((bool)environment.SelectToken("userPermissions.issues.canCreate")!);
        Assert.False((bool)environment.SelectToken("userPermissions.issues.canArchive")!);
        Assert.True((bool)environment.SelectToken("userPermissions.boards.canView")!);
        Assert.False((bool)environment.SelectToken("userPermissions.boards.canEdit")!);
    }
}
