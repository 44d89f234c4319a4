using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.UsersRepositoryDbRequests;
using Xunit;
using static Morph.Tests.Server.WebConsole.WebConsoleSignInTests;

namespace Morph.Tests.Server.WebConsole;

// The logins a user holds at other identity providers (a login not resolved yet, as a provider that defers resolving
// users stores it): an administrator deletes one over HTTP (api/v1/identity-management/users/{id}/user-logins), and
// the deletion of a provider removes the logins held at it (the event its manager raises, on the program's bus).
public class WebConsoleUserLoginsTests
{
    private static (UserId User, UserLoginId Login) AddLogin(IServiceProvider services, string userName, string idP)
    {
        var user = services.GetRequiredService<IUsersQueryService>().GetAllUsers().Result.Values.Single(u => u.UserName.ToString() == userName).UserId;
        using var scope = services.GetRequiredService<IIdentityManagementDbContext>().CreateScope();
        var login = scope.UserLoginsRepository.AddUserLogin(new AddUserLoginDbRequest(IdPId.FromString(idP), user, UserLoginId.GenerateNew(),
            FSharpOption<StrictIdPObjectId>.None, FSharpOption<DeferredIdPObjectId>.Some(DeferredIdPObjectId.FromString(userName + "@example.org")),
            FSharpOption<string>.None, userName + "@example.org", UserAccountRef.NewUserAccountRef(UserName.FromString("admin"), UserId.GenerateNew())));
        scope.Commit();
        return (user, login.UserLoginId);
    }

    private static int Logins(IServiceProvider services, UserId user)
    {
        using var scope = services.GetRequiredService<IIdentityManagementDbContext>().CreateScope();
        return scope.UserLoginsRepository.GetUserLogins(user).Length;
    }

    [Fact]
    public async Task An_administrator_deletes_a_login_of_a_user()
    {
        using var factory = WebConsoleSignInTests.Server();
        using var client = factory.CreateClient();
        var passwordHash = CreateUser(factory.Services, "Alice", "s3cret-pw");
        CreateUser(factory.Services, "Bob", "other-pw");
        var (bob, login) = AddLogin(factory.Services, "Bob", "idp_sso");
        var nonce = await Nonce(client);
        var signIn = await client.PostAsJsonAsync("/Account/Login", new { UserName = "alice", Password = HexSha256(passwordHash + nonce + "s1"), RequestToken = nonce, ClientSeed = "s1", Provider = 1 });
        var token = Field(await Json(signIn), "Token");

        var deleted = await client.SendAsync(new HttpRequestMessage(HttpMethod.Delete, $"/api/v1/identity-management/users/{bob}/user-logins/{login}")
            { Headers = { { "X-TordaNix-Auth", token } } }).WaitAsync(TimeSpan.FromSeconds(30));

        Assert.Equal(204, (int)deleted.StatusCode);
        Assert.Equal(0, Logins(factory.Services, bob));
    }

    [Fact]
    public async Task The_deletion_of_a_provider_removes_the_logins_held_at_it()
    {
        using var factory = WebConsoleSignInTests.Server();
        using var client = factory.CreateClient();
        CreateUser(factory.Services, "Bob", "other-pw");
        var (bob, _) = AddLogin(factory.Services, "Bob", "idp_sso");
        AddLogin(factory.Services, "Bob", "idp_other");

        factory.Services.GetRequiredService<IEventBusPipe<WebConsoleUserLoginsTests>>().EnqueueEvent(
            new IdPDeletedEvent(factory.Services.GetRequiredService<IInitiatorContextFactory>().ForSystemModule<WebConsoleUserLoginsTests>(), IdPId.FromString("idp_sso")));
        for (var i = 0; i < 100 && Logins(factory.Services, bob) != 1; i++)
        {
            await Task.Delay(100);
        }

        Assert.Equal(1, Logins(factory.Services, bob));
    }
}
