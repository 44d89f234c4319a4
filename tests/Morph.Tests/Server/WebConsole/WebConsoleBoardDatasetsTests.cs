using System;
using System.IO;
using System.Threading.Tasks;
using Morph.Server.FSLogic.Models.UserPermissions;
using Xunit;

namespace Morph.Tests.Server.WebConsole;

// The dataset of a board section (api/v1/space/{space}/boards/item/{board}/section/{section}/dataset): a user who sees
// the boards of the space is let through to the boards (where the engine's licence refuses the catalog, a valid end
// without a key); a user whose role only reads the catalog assets is refused first.
public class WebConsoleBoardDatasetsTests
{
    [Theory]
    [InlineData(SpaceRolePermission.BoardsSee, "license doesn't allow Catalog")]
    [InlineData(SpaceRolePermission.CatalogReadAssets, "Downloading from this space is forbidden")]
    public async Task A_board_section_dataset_is_for_those_who_see_the_boards(SpaceRolePermission permission, string answer)
    {
        using var factory = WebConsoleSpaceTasksTests.Server(Directory.CreateTempSubdirectory("morph-boards-").FullName);
        using var client = await WebConsoleSpaceTasksTests.SignedIn(factory, permission);

        var dataset = await client.GetAsync($"/api/v1/space/default/boards/item/{Guid.NewGuid()}/section/{Guid.NewGuid()}/dataset");

        Assert.Contains(answer, await dataset.Content.ReadAsStringAsync());
    }
}
