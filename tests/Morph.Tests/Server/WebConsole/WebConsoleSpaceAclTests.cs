using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Threading.Tasks;
using Morph.Server.Dto.V1.IdentityManagement.RolePermissionsConfiguration;
using Newtonsoft.Json.Linq;
using Xunit;
using static Morph.Tests.Server.WebConsole.WebConsoleNewUserTests;
using static Morph.Tests.Server.WebConsole.WebConsoleSignInTests;

namespace Morph.Tests.Server.WebConsole;

// The space ACL API: the administrator gives a space role to a user who exists already (made without a space), and
// that user then works in the space as the role allows; the roles of a space follow its access settings (the Anonymous
// role, whose permissions the administrator then sets, while anonymous access is allowed) and go with the space when it
// is deleted.
public class WebConsoleSpaceAclTests
{
    internal static async Task<string> NewUser(HttpClient client, string admin, string userName)
    {
        var user = Field(await Json(await client.SendAsync(Post(admin, "/api/v1/identity-management/user-accounts", new { UserName = userName, UserAccountState = "Active" }))), "UserId");
        await client.SendAsync(Post(admin, $"/api/v1/identity-management/users/{user}/internal-identity/password", new { PasswordHash = HexSha256("s3cret-pw").ToLowerInvariant() }));
        return user;
    }

    // A session holds the permissions its user had when it was opened.
    internal static async Task<string> SignIn(HttpClient client, string userName)
    {
        var nonce = await Nonce(client);
        var login = await client.PostAsJsonAsync("/api/v1/auth/login", new { UserName = userName, Password = HexSha256(HexSha256("s3cret-pw").ToLowerInvariant() + nonce + "s1"), RequestToken = nonce, ClientSeed = "s1", Provider = 1 });
        return Field(await Json(login), "Token");
    }

    internal static Task<HttpResponseMessage> Assign(HttpClient client, string admin, string userId, string roleId) =>
        client.SendAsync(new HttpRequestMessage(HttpMethod.Put, $"/api/v1/space/Default/space-acl/assignments/{userId}")
            { Headers = { { "X-TordaNix-Auth", admin } }, Content = JsonContent.Create(new { RoleIds = new[] { roleId } }) });

    // The space's built-in Default role, found in the space's roles list, given to an existing user: the user, signed in
    // again, lists the files that were refused before, and the space's access list shows the user with that role.
    [Fact]
    public async Task A_user_given_the_Default_role_lists_the_spaces_files()
    {
        var (factory, systemFolder) = Start();
        using (factory)
        using (var client = Tcp(factory))
        using (var adminSocket = AdminSocket(systemFolder))
        {
            var admin = await Administrator(client, adminSocket);
            var bob = await NewUser(client, admin, "bob");
            var before = await client.SendAsync(Get("/api/v1/space/Default/browse", await SignIn(client, "bob")));
            var roles = await Json(await client.SendAsync(Get("/api/v1/space/Default/space-acl/roles", admin)));
            var assigned = await Assign(client, admin, bob, Field(roles["values"]!.Single(x => Field(x, "Name") == "Default"), "RoleId"));
            var after = await client.SendAsync(Get("/api/v1/space/Default/browse", await SignIn(client, "bob")));
            var list = await Json(await client.SendAsync(Get("/api/v1/space/Default/space-acl/assignments", admin)));

            Assert.Equal(403, (int)before.StatusCode);
            Assert.Equal(204, (int)assigned.StatusCode);
            Assert.True(200 == (int)after.StatusCode, await after.Content.ReadAsStringAsync());
            Assert.Equal("Default", Field(list["values"]!.Single(x => Field(x["identity"]!["userAccount"]!, "UserName") == "bob")["roles"]!.Single(), "Name"));
        }
    }

    // A role made over the API with the one task permission the DTO and the space roles share (tasks: see and run)
    // lets its user list the space's tasks, and not its files.
    [Fact]
    public async Task A_role_made_with_the_run_tasks_permission_lists_tasks_and_not_files()
    {
        var (factory, systemFolder) = Start();
        using (factory)
        using (var client = Tcp(factory))
        using (var adminSocket = AdminSocket(systemFolder))
        {
            var admin = await Administrator(client, adminSocket);
            var carol = await NewUser(client, admin, "carol");
            var role = await client.SendAsync(Post(admin, "/api/v1/space/Default/space-acl/roles",
                new { Name = "Runners", RoleType = "Regular", Permissions = new { Set = new[] { "ApplicationLaunchExecuteTasksPermission" } } }));
            await Assign(client, admin, carol, Field(await Json(role), "RoleId"));
            var carolToken = await SignIn(client, "carol");

            Assert.Equal(200, (int)(await client.SendAsync(Get("/api/v1/space/Default/tasks", carolToken))).StatusCode);
            Assert.Equal(403, (int)(await client.SendAsync(Get("/api/v1/space/Default/browse", carolToken))).StatusCode);
        }
    }

    // The Default role holds permissions of every area (connectors, catalog, files ...): the roles list shows them, a
    // change of its notes keeps them all, and the permissions' dependencies answer.
    [Fact]
    public async Task The_Default_roles_permissions_are_listed_and_kept_by_a_patch()
    {
        var (factory, systemFolder) = Start();
        using (factory)
        using (var client = Tcp(factory))
        using (var adminSocket = AdminSocket(systemFolder))
        {
            var admin = await Administrator(client, adminSocket);
            var roles = await Json(await client.SendAsync(Get("/api/v1/space/Default/space-acl/roles?include=Permissions", admin)));
            var role = roles["values"]!.Single(x => Field(x, "Name") == "Default");
            var patched = await client.SendAsync(new HttpRequestMessage(HttpMethod.Patch, $"/api/v1/space/Default/space-acl/roles/{Field(role, "RoleId")}?include=Permissions")
                { Headers = { { "X-TordaNix-Auth", admin } }, Content = new StringContent("[{\"op\":\"replace\",\"path\":\"/Notes\",\"value\":\"all\"}]", Encoding.UTF8, "application/json-patch+json") });
            var dependencies = await client.SendAsync(Get("/api/v1/space/Default/space-acl/permissions-deps", admin));

            Assert.Contains((int)RolePermissionDto.CatalogReadAssetsPermission, role["permissions"]!["set"]!.Values<int>());
            Assert.Equal(role["permissions"]!.ToString(), (await Json(patched))["permissions"]!.ToString());
            Assert.Equal(200, (int)dependencies.StatusCode);
        }
    }

    // The space's folder stays behind a deletion, so the new space of the same name takes the Default space's repository.
    [Fact]
    public async Task A_role_in_a_deleted_space_is_not_held_in_a_new_space_of_its_name()
    {
        var (factory, systemFolder) = Start();
        using (factory)
        using (var client = Tcp(factory))
        using (var adminSocket = AdminSocket(systemFolder))
        {
            var admin = await Administrator(client, adminSocket);
            var bob = await NewUser(client, admin, "bob");
            // The Default role a new space gets (once the bus has told the roles of it), other than the one given.
            async Task<string> NewDefaultRole(string old)
            {
                string role = null;
                for (var i = 0; i < 50 && (role ?? old) == old; i++, await Task.Delay(100))
                    role = (await Json(await client.SendAsync(Get("/api/v1/space/Sales/space-acl/roles", admin))))["values"]?
                        .Where(x => Field(x, "Name") == "Default").Select(x => Field(x, "RoleId")).FirstOrDefault();
                return role;
            }
            await client.SendAsync(Post(admin, "/api/v1/spaces/create", new { SpaceName = "Sales", RunAsAccountStringToken = Guid.Empty.ToString(), RepositorySourceType = "New" }));
            var role = await NewDefaultRole(null);
            await client.SendAsync(new HttpRequestMessage(HttpMethod.Put, $"/api/v1/space/Sales/space-acl/assignments/{bob}") { Headers = { { "X-TordaNix-Auth", admin } }, Content = JsonContent.Create(new { RoleIds = new[] { role } }) });
            var before = await client.SendAsync(Get("/api/v1/space/Sales/browse", await SignIn(client, "bob")));

            await client.SendAsync(new HttpRequestMessage(HttpMethod.Delete, "/api/v1/spaces/Sales") { Headers = { { "X-TordaNix-Auth", admin } } });
            await client.SendAsync(Post(admin, "/api/v1/spaces/create", new { SpaceName = "Sales", RunAsAccountStringToken = Guid.Empty.ToString(), RepositorySourceType = "Empty" }));
            await NewDefaultRole(role);
            var after = await client.SendAsync(Get("/api/v1/space/Sales/browse", await SignIn(client, "bob")));
            var list = await Json(await client.SendAsync(Get("/api/v1/space/Sales/space-acl/assignments", admin)));

            Assert.Equal(200, (int)before.StatusCode);
            Assert.Equal(403, (int)after.StatusCode);
            Assert.DoesNotContain(list["values"]!, x => Field(x["identity"]!["userAccount"]!, "UserName") == "bob");
        }
    }

    [Fact]
    public async Task Anonymous_access_switched_on_gives_the_space_its_Anonymous_role()
    {
        var (factory, systemFolder) = Start();
        using (factory)
        using (var client = Tcp(factory))
        using (var adminSocket = AdminSocket(systemFolder))
        {
            var admin = await Administrator(client, adminSocket);
            var switched = await client.SendAsync(new HttpRequestMessage(HttpMethod.Put, "/api/v1/spaces/Default/access-configuration")
                { Headers = { { "X-TordaNix-Auth", admin } }, Content = JsonContent.Create(new { AllowAnonymousAccess = true }) });
            JToken anonymous = null;
            for (var i = 0; i < 50 && anonymous == null; i++, await Task.Delay(100))
                anonymous = (await Json(await client.SendAsync(Get("/api/v1/space/Default/space-acl/roles", admin))))["values"]!.SingleOrDefault(x => Field(x, "RoleKind") == "anonymous");

            Assert.Equal(200, (int)switched.StatusCode);
            Assert.Equal("Anonymous", Field(anonymous!, "Name"));
        }
    }
}
