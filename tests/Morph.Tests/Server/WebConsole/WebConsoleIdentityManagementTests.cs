using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FSharp.Core;
using Morph.Server.BusinessLogic.Services.IdentityManagement.Exceptions;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.UserPermissions;
using Morph.Server.FSLogic.Models.UsersManagementModels;
using Morph.Server.FSLogic.Models.UsersRepositoryDbRequests;
using Newtonsoft.Json.Linq;
using Xunit;
using static Morph.Tests.Server.WebConsole.WebConsoleSignInTests;

namespace Morph.Tests.Server.WebConsole;

// An administrator manages the identities an external provider gave (its groups, a user's logins) in identity management:
// what it deletes over the API is gone from the identities database; a group whose notes it edits is still found by its
// name; an e-mail, an external identity and a group name of a provider belong to one account, login or group (the unique
// keys the command handlers name).
public class WebConsoleIdentityManagementTests
{
    private static async Task<(HttpClient Client, string Token)> SignIn(Microsoft.AspNetCore.Mvc.Testing.WebApplicationFactory<Morph.Server.WebConsole.Program> factory)
    {
        var client = factory.CreateClient();
        var passwordHash = CreateUser(factory.Services, "Alice", "s3cret-pw");
        var nonce = await Nonce(client);
        var login = await client.PostAsJsonAsync("/Account/Login", new { UserName = "alice", Password = HexSha256(passwordHash + nonce + "s1"), RequestToken = nonce, ClientSeed = "s1", Provider = 1 });
        return (client, Field(await Json(login), "Token"));
    }

    private static HttpRequestMessage Delete(string path, string token) => new(HttpMethod.Delete, path) { Headers = { { "X-TordaNix-Auth", token } } };

    [Fact]
    public async Task An_administrator_deletes_a_group_of_an_external_provider()
    {
        using var factory = WebConsoleSignInTests.Server();
        var (client, token) = await SignIn(factory);
        var groupId = UserGroupId.GenerateNew();
        using (var scope = factory.Services.GetRequiredService<IIdentityManagementDbContext>().CreateScope())
        {
            scope.UserGroupsRepository.AddExtUserGroup(new AddExtUserGroupDbRequest(groupId, "Analysts", IdPId.FromString("idp_azure"),
                StrictIdPObjectId.FromString("3f2a-analysts"), null, UserAccountRef.NewUserAccountRef(UserName.FromString("alice"), UserId.GenerateNew()),
                new UserGroupContent(null), "analysts"));
            scope.Commit();
        }
        var path = $"/api/v1/identity-management/group-identities/{groupId.AsString()}";

        var before = await client.SendAsync(Get(path, token));
        var deleted = await client.SendAsync(Delete(path, token));

        Assert.Equal(200, (int)before.StatusCode);
        Assert.Equal(204, (int)deleted.StatusCode);
        Assert.Equal(404, (int)(await client.SendAsync(Get(path, token))).StatusCode);
    }

    [Fact]
    public async Task An_administrator_lists_the_groups_by_their_display_name()
    {
        using var factory = WebConsoleSignInTests.Server();
        var (client, token) = await SignIn(factory);
        using (var scope = factory.Services.GetRequiredService<IIdentityManagementDbContext>().CreateScope())
        {
            foreach (var name in new[] { "Zeta", "Alpha", "Mid" })
                scope.UserGroupsRepository.AddExtUserGroup(new AddExtUserGroupDbRequest(UserGroupId.GenerateNew(), name, IdPId.FromString("idp_azure"),
                    StrictIdPObjectId.FromString("3f2a-" + name), null, UserAccountRef.NewUserAccountRef(UserName.FromString("alice"), UserId.GenerateNew()),
                    new UserGroupContent(null), name.ToLowerInvariant()));
            scope.Commit();
        }

        var page = await client.SendAsync(Get("/api/v1/identity-management/groups-dashboard?orderBy=DisplayName&order=Descending", token));

        Assert.Equal(200, (int)page.StatusCode);
        Assert.Equal(new[] { "Zeta", "Mid", "Alpha" }, ((JArray)(await Json(page))["values"]!).Select(x => (string)x["displayName"]!));
    }

    [Fact]
    public async Task An_email_another_account_holds_in_any_case_is_refused()
    {
        using var factory = WebConsoleSignInTests.Server();
        var (client, token) = await SignIn(factory);
        await client.SendAsync(WebConsoleNewUserTests.Post(token, "/api/v1/identity-management/user-accounts", new { UserName = "bob", Email = "Bob@example.org", UserAccountState = "Active" }));

        var again = await client.SendAsync(WebConsoleNewUserTests.Post(token, "/api/v1/identity-management/user-accounts", new { UserName = "carl", Email = "bob@EXAMPLE.org", UserAccountState = "Active" }));

        Assert.Equal(400, (int)again.StatusCode);
        Assert.Equal("Another user already has a specified email.", (string)(await Json(again))["error"]!["innererror"]!["fields"]!["Email"]!);
    }

    // A provider that defers resolving users (OpenID's default graph) stores the name given as the identity to resolve.
    [Fact]
    public async Task An_external_identity_linked_to_one_user_is_refused_to_another()
    {
        using var factory = WebConsoleSignInTests.Server();
        var (client, token) = await SignIn(factory);
        var idP = Field(await Json(await client.SendAsync(WebConsoleNewUserTests.Post(token, "/api/v1/admin/idp", new { Type = 6, Name = "Company SSO" }))), "Id");
        async Task<HttpResponseMessage> Link(string userName, string identity)
        {
            var user = Field(await Json(await client.SendAsync(WebConsoleNewUserTests.Post(token, "/api/v1/identity-management/user-accounts", new { UserName = userName, UserAccountState = "Active" }))), "UserId");
            return await client.SendAsync(WebConsoleNewUserTests.Post(token, $"/api/v1/identity-management/users/{user}/user-logins", new { IdPId = idP, FullyQualifiedName = identity }));
        }

        var bob = await Link("bob", "bob@corp.example");
        var carl = await Link("carl", "BOB@corp.example");

        Assert.Equal(200, (int)bob.StatusCode);
        Assert.Equal(400, (int)carl.StatusCode);
        Assert.Equal("This external identity is already linked to another user.", (string)(await Json(carl))["error"]!["innererror"]!["fields"]!["FullyQualifiedName"]!);
    }

    // The group a provider resolved, bound as the bind-external route binds it (its awaitable request on the program's bus).
    [Fact]
    public async Task A_second_group_of_the_same_name_at_a_provider_is_refused()
    {
        using var factory = WebConsoleSignInTests.Server();
        var bus = factory.Services.GetRequiredService<IEventBusPipe<WebConsoleIdentityManagementTests>>();
        var initiator = factory.Services.GetRequiredService<IInitiatorContextFactory>().ForSystemModule<WebConsoleIdentityManagementTests>();
        var idP = new IdPIdDefinition(IdPId.FromString("idp_azure"), IdPType.Entra, "Company Entra");
        Task Bind(string objectId, string name) => bus.AwaitEvent(new AddExtUserGroupAwaitableRequest(initiator,
            new AddExtUserGroupRequest(new IdPExtGroup(idP, StrictIdPObjectId.FromString(objectId), name, name + "@corp.example"), new UserGroupContent(null)), default));

        await Bind("3f2a-analysts", "Analysts");

        await Assert.ThrowsAsync<UserGroupNameAlreadyUsed>(() => Bind("77c1-analysts", "ANALYSTS"));
    }

    [Fact]
    public async Task A_group_whose_notes_were_edited_is_still_found_by_its_name()
    {
        using var factory = WebConsoleSignInTests.Server();
        var (client, token) = await SignIn(factory);
        var group = await factory.Services.GetRequiredService<IEventBusPipe<WebConsoleIdentityManagementTests>>().AwaitEvent(new AddExtUserGroupAwaitableRequest(
            factory.Services.GetRequiredService<IInitiatorContextFactory>().ForSystemModule<WebConsoleIdentityManagementTests>(),
            new AddExtUserGroupRequest(new IdPExtGroup(new IdPIdDefinition(IdPId.FromString("idp_azure"), IdPType.Entra, "Company Entra"),
                StrictIdPObjectId.FromString("3f2a-0001"), "Analysts", "grp-0001@corp.example"), new UserGroupContent(null)), default));

        var patched = await client.SendAsync(new HttpRequestMessage(HttpMethod.Patch, $"/api/v1/identity-management/group-identities/{group.Data.UserGroupId.AsString()}")
            { Headers = { { "X-TordaNix-Auth", token } }, Content = new StringContent("[{\"op\":\"replace\",\"path\":\"/Notes\",\"value\":\"team\"}]", System.Text.Encoding.UTF8, "application/json-patch+json") });
        var found = await client.SendAsync(Get("/api/v1/identity-management/groups-dashboard?q=analysts", token));

        Assert.Equal(200, (int)patched.StatusCode);
        Assert.Equal("Analysts", Field(((JArray)(await Json(found))["values"]!).Single(), "DisplayName"));
    }
}
