using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.FSharp.Core;
using Morph.Server.BusinessLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.UserSignIn;
using Morph.Server.FSLogic.Models.UserSignIn.SignInRequests;
using Xunit;
using static Morph.Tests.Server.WebConsole.WebConsoleSignInTests;

namespace Morph.Tests.Server.WebConsole;

// The sign-in of an Entra or OpenID identity provider (the code its redirect brings back) is a licensed feature: the
// started program takes it to its OAuth sign-in handlers, which refuse it without a licence key, before any provider
// is asked.
public class WebConsoleOAuthSignInTests
{
    [Fact]
    public async Task An_OAuth_sign_in_is_refused_without_a_licence()
    {
        using var factory = WebConsoleSignInTests.Server();
        var signIn = factory.Services.GetRequiredService<IUserSignInService>();

        var result = await signIn.SignInAsync(new OAuthSignInRequest(IdPId.FromString("idp_openid"), "token", "code", false,
            FSharpOption<string>.None, null), new SignInContext(), CancellationToken.None);

        var failed = Assert.IsType<UserSignInResult.Failed>(result);
        Assert.StartsWith("Unable to sign in using this method", failed.Item.UserVisibleReason);
    }

    // A provider's callback with a state the program never sent (or sent and already took) signs no one in.
    [Fact]
    public async Task A_callback_with_an_unknown_state_is_refused()
    {
        using var factory = WebConsoleSignInTests.Server();
        var oAuth = factory.Services.GetRequiredService<IOAuthService>();

        var result = await oAuth.SignInAsync(new SignInContext(), "unknown-state", "code", CancellationToken.None);

        var failed = Assert.IsType<UserSignInResult.Failed>(result.SigInResult);
        Assert.Equal("Invalid or expired state provided.", failed.Item.UserVisibleReason);
    }

    // An administrator adds an OpenID and an Entra identity provider over HTTP: the program makes them (over the OpenID
    // Connect client and its default user graph, and over the Entra authenticator and the Microsoft Graph clients) and
    // answers their settings.
    [Fact]
    public async Task An_administrator_adds_OpenID_and_Entra_providers()
    {
        using var factory = WebConsoleSignInTests.Server();
        using var client = factory.CreateClient();
        var passwordHash = CreateUser(factory.Services, "Alice", "s3cret-pw");
        var nonce = await Nonce(client);
        var login = await client.PostAsJsonAsync("/Account/Login", new { UserName = "alice", Password = HexSha256(passwordHash + nonce + "s1"), RequestToken = nonce, ClientSeed = "s1", Provider = 1 });
        var token = Field(await Json(login), "Token");

        var add = await client.SendAsync(new HttpRequestMessage(HttpMethod.Post, "/api/v1/admin/idp")
            { Headers = { { "X-TordaNix-Auth", token } }, Content = JsonContent.Create(new { Type = 6, Name = "Company SSO" }) });
        var id = Field(await Json(add), "Id");
        var settings = await Json(await client.SendAsync(Get($"/api/v1/admin/idp/openid/{id}/settings", token)));

        var entra = await client.SendAsync(new HttpRequestMessage(HttpMethod.Post, "/api/v1/admin/idp")
            { Headers = { { "X-TordaNix-Auth", token } }, Content = JsonContent.Create(new { Type = 5, Name = "Company Entra" }) });
        var entraSettings = await Json(await client.SendAsync(Get($"/api/v1/admin/idp/entra/{Field(await Json(entra), "Id")}/settings", token)));

        Assert.Equal("Company SSO", Field(settings, "Name"));
        Assert.Equal("Default", Field(settings, "GraphType"));
        Assert.Equal("Company Entra", Field(entraSettings, "Name"));
    }
}
