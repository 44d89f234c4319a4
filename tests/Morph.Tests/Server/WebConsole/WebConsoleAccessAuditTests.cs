using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Testing;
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

// An administrator audits access in identity management: the spaces where roles are assigned directly to a user
// or to a group, with those roles, as the identities database holds them; an unknown one is not found.
public class WebConsoleAccessAuditTests
{
    // The administrator Alice signed in to the web console; gives its session token and user id.
    private static async Task<(string Token, string UserId)> SignIn(WebApplicationFactory<Morph.Server.WebConsole.Program> factory, HttpClient client)
    {
        var passwordHash = CreateUser(factory.Services, "Alice", "s3cret-pw");
        var nonce = await Nonce(client);
        var login = await client.PostAsJsonAsync("/Account/Login", new { UserName = "alice", Password = HexSha256(passwordHash + nonce + "s1"), RequestToken = nonce, ClientSeed = "s1", Provider = 1 });
        var token = Field(await Json(login), "Token");
        return (token, Field((await Json(await client.SendAsync(Get("/api/v1/user/authenticated", token)))).GetValue("RealUser", StringComparison.OrdinalIgnoreCase)!, "UserId"));
    }

    // The role Readers of the space Reports, assigned to the given user or group.
    private static void AssignReaders(IIdentityManagementDbScope scope, RoleIdentity assignee)
    {
        var reports = RoleScope.ForSpace("Reports");
        var role = scope.RolesRepository.AddRole(new AddRoleDbCommand(RoleId.GenerateNew(), RoleType.Regular, RoleKind.UserDefined, reports,
            new RoleContent("Readers", null, new SpaceRolePermissionsConfiguration(new[] { SpaceRolePermission.RepositoryReadConnectors }))));
        scope.RoleAssignmentsRepository.Set(new SetRoleAssignmentsDbCommand(assignee, reports, new[] { role.RoleId }, DateTime.UtcNow));
        scope.Commit();
    }

    private static async Task AssertReaders(HttpResponseMessage audit)
    {
        Assert.Equal(200, (int)audit.StatusCode);
        var item = (JObject)((JArray)(await Json(audit)).GetValue("ExplicitSpaceAccess", StringComparison.OrdinalIgnoreCase)!).Single();
        Assert.Equal("Reports", Field(item, "SpaceName"));
        Assert.Equal("Readers", Field(((JArray)item.GetValue("RoleRefs", StringComparison.OrdinalIgnoreCase)!).Single(), "Name"));
    }

    [Fact]
    public async Task The_access_audit_of_a_user_lists_its_roles_space_by_space()
    {
        using var factory = WebConsoleSignInTests.Server();
        using var client = factory.CreateClient();
        var (token, userId) = await SignIn(factory, client);
        using (var scope = factory.Services.GetRequiredService<IIdentityManagementDbContext>().CreateScope())
            AssignReaders(scope, RoleIdentity.NewUser(UserId.FromString(userId)));

        await AssertReaders(await client.SendAsync(Get($"/api/v1/identity-management/users/{userId}/access-audit", token)));
        Assert.Equal(404, (int)(await client.SendAsync(Get($"/api/v1/identity-management/users/{UserId.GenerateNew().AsString()}/access-audit", token))).StatusCode);
    }

    [Fact]
    public async Task The_access_audit_of_a_group_lists_its_roles_space_by_space()
    {
        using var factory = WebConsoleSignInTests.Server();
        using var client = factory.CreateClient();
        var (token, userId) = await SignIn(factory, client);
        var groupId = UserGroupId.GenerateNew();
        using (var scope = factory.Services.GetRequiredService<IIdentityManagementDbContext>().CreateScope())
        {
            scope.UserGroupsRepository.AddExtUserGroup(new AddExtUserGroupDbRequest(groupId, "Analysts", IdPId.FromString("idp_azure"),
                StrictIdPObjectId.FromString("3f2a-analysts"), null, UserAccountRef.NewUserAccountRef(UserName.FromString("alice"), UserId.FromString(userId)),
                new UserGroupContent(null), "analysts"));
            AssignReaders(scope, RoleIdentity.NewGroup(groupId));
        }

        await AssertReaders(await client.SendAsync(Get($"/api/v1/identity-management/groups/{groupId.AsString()}/access-audit", token)));
        Assert.Equal(404, (int)(await client.SendAsync(Get($"/api/v1/identity-management/groups/{UserGroupId.GenerateNew().AsString()}/access-audit", token))).StatusCode);
    }
}
