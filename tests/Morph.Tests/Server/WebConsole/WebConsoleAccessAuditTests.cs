using System;
using System.Linq;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.UserPermissions;
using Morph.Server.FSLogic.Models.UsersRepositoryDbRequests;
using Newtonsoft.Json.Linq;
using Xunit;
using static Morph.Tests.Server.WebConsole.WebConsoleSignInTests;

namespace Morph.Tests.Server.WebConsole;

// An administrator audits a user's access in identity management: the spaces where roles are assigned to the user
// directly, with those roles, as the identities database holds them; an unknown user is not found.
public class WebConsoleAccessAuditTests
{
    [Fact]
    public async Task The_access_audit_of_a_user_lists_its_roles_space_by_space()
    {
        using var factory = WebConsoleSignInTests.Server();
        using var client = factory.CreateClient();
        var passwordHash = CreateUser(factory.Services, "Alice", "s3cret-pw");
        var nonce = await Nonce(client);
        var login = await client.PostAsJsonAsync("/Account/Login", new { UserName = "alice", Password = HexSha256(passwordHash + nonce + "s1"), RequestToken = nonce, ClientSeed = "s1", Provider = 1 });
        var token = Field(await Json(login), "Token");
        var userId = Field((await Json(await client.SendAsync(Get("/api/v1/user/authenticated", token)))).GetValue("RealUser", StringComparison.OrdinalIgnoreCase)!, "UserId");
        using (var scope = factory.Services.GetRequiredService<IIdentityManagementDbContext>().CreateScope())
        {
            var reports = RoleScope.ForSpace("Reports");
            var role = scope.RolesRepository.AddRole(new AddRoleDbCommand(RoleId.GenerateNew(), RoleType.Regular, RoleKind.UserDefined, reports,
                new RoleContent("Readers", null, new SpaceRolePermissionsConfiguration(new[] { SpaceRolePermission.RepositoryReadConnectors }))));
            scope.RoleAssignmentsRepository.Set(new SetRoleAssignmentsDbCommand(RoleIdentity.NewUser(UserId.FromString(userId)), reports, new[] { role.RoleId }, DateTime.UtcNow));
            scope.Commit();
        }

        var audit = await client.SendAsync(Get($"/api/v1/identity-management/users/{userId}/access-audit", token));
        var unknown = await client.SendAsync(Get($"/api/v1/identity-management/users/{UserId.GenerateNew().AsString()}/access-audit", token));

        Assert.Equal(200, (int)audit.StatusCode);
        var item = (JObject)((JArray)(await Json(audit)).GetValue("ExplicitSpaceAccess", StringComparison.OrdinalIgnoreCase)!).Single();
        Assert.Equal("Reports", Field(item, "SpaceName"));
        Assert.Equal("Readers", Field(((JArray)item.GetValue("RoleRefs", StringComparison.OrdinalIgnoreCase)!).Single(), "Name"));
        Assert.Equal(404, (int)unknown.StatusCode);
    }
}
