using Morph.Server.FSLogic.Models.UserPermissions;
using Xunit;

namespace Morph.Tests.Server;

// The dependency tree the web console shows beside the role editor: a permission that changes things needs the
// permission that reads them.
public class SpaceRolePermissionDependenciesTests
{
    [Fact]
    public void Editing_permissions_depend_on_reading_ones()
    {
        var tree = SpaceRolePermissionsDependencyResolver.GetDependencyTree();
        Assert.Equal(new[] { SpaceRolePermission.RepositoryReadConnectors }, tree[SpaceRolePermission.RepositoryCreateEditDeleteConnectors]);
        Assert.Equal(new[] { SpaceRolePermission.CatalogReadAssets }, tree[SpaceRolePermission.CatalogCreateStaticAssets]);
        Assert.Empty(tree[SpaceRolePermission.RepositoryReadConnectors]);
        Assert.False(tree.ContainsKey(SpaceRolePermission.None));
    }
}
