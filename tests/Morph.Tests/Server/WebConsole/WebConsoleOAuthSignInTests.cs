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
}
