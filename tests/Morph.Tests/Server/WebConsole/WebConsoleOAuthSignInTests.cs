using System.Linq;
using System.Threading;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using Morph.DataDrivers.ExtendedMorphSdk;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.WebUtilities;
using Newtonsoft.Json;
using Xunit;
using static Morph.Tests.Server.WebConsole.WebConsoleSignInTests;

namespace Morph.Tests.Server.WebConsole;

// The sign-in of an OpenID provider as a user takes it: the sign-in route sends the browser to the provider with a state,
// and the provider's redirect brings a code back to the callback. That sign-in is a licensed feature: the started program
// takes it to its OAuth sign-in handlers, which refuse it without a licence key, before the provider is asked for a token.
public class WebConsoleOAuthSignInTests
{
    // A value of the query of the address a redirect sends the browser to.
    private static string Query(HttpResponseMessage redirect, string name) =>
        QueryHelpers.ParseQuery(redirect.Headers.Location!.OriginalString.Split('?')[1])[name].ToString();

    // An administrator adds an OpenID provider and enables it, its discovery document served on a local port.
    private static async Task<string> OpenIdProvider(WebApplicationFactory<Morph.Server.WebConsole.Program> factory, HttpClient client, HttpListener provider, string providerUrl)
    {
        var passwordHash = CreateUser(factory.Services, "Alice", "s3cret-pw");
        var nonce = await Nonce(client);
        var login = await client.PostAsJsonAsync("/Account/Login", new { UserName = "alice", Password = HexSha256(passwordHash + nonce + "s1"), RequestToken = nonce, ClientSeed = "s1", Provider = 1 });
        var token = Field(await Json(login), "Token");
        var id = Field(await Json(await client.SendAsync(new HttpRequestMessage(HttpMethod.Post, "/api/v1/admin/idp")
            { Headers = { { "X-TordaNix-Auth", token } }, Content = JsonContent.Create(new { Type = 6, Name = "Company SSO" }) })), "Id");
        _ = provider.GetContextAsync().ContinueWith(async request =>
        {
            using var response = request.Result.Response;
            await response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes($"{{\"issuer\":\"{providerUrl}\",\"authorization_endpoint\":\"{providerUrl}/authorize\"}}"));
        });
        var patch = new[] { ("IsEnabled", (object)true), ("AuthorityUrl", providerUrl), ("ClientId", "console"), ("ClientSecret", "secret"), ("RedirectHost", "localhost") }
            .Select(p => new { op = "replace", path = "/" + p.Item1, value = p.Item2 });
        await client.SendAsync(new HttpRequestMessage(HttpMethod.Patch, $"/api/v1/admin/idp/openid/{id}/settings")
            { Headers = { { "X-TordaNix-Auth", token } }, Content = new StringContent(JsonConvert.SerializeObject(patch), Encoding.UTF8, "application/json-patch+json") });
        return id;
    }

    [Fact]
    public async Task An_OAuth_sign_in_is_refused_without_a_licence()
    {
        using var factory = WebConsoleSignInTests.Server();
        using var client = factory.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
        var (provider, providerUrl) = Morph.Tests.Engine.ConnectorRunnerTests.Listen("localhost");
        using var _ = provider;
        var id = await OpenIdProvider(factory, client, provider, providerUrl);

        var toProvider = await client.GetAsync($"/externalAuth/oidc/{id}?requestToken=request-token");
        var state = Query(toProvider, "state");
        var callback = await client.GetAsync($"/externalAuth/callback?code=code&state={System.Uri.EscapeDataString(state)}");

        Assert.StartsWith(providerUrl + "/authorize", toProvider.Headers.Location!.ToString());
        Assert.StartsWith("Unable to sign in using this method", Query(callback, "errorMessage"));
    }

    // A provider's callback with a state the program never sent (or sent and already took) signs no one in.
    [Fact]
    public async Task A_callback_with_an_unknown_state_is_refused()
    {
        using var factory = WebConsoleSignInTests.Server();
        using var client = factory.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });

        var callback = await client.GetAsync("/externalAuth/callback?code=code&state=unknown-state");

        Assert.StartsWith("/Account/Login?", callback.Headers.Location!.OriginalString);
        Assert.Equal("Invalid or expired state provided.", Query(callback, "errorMessage"));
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
    // The desktop's sign-in in the browser (the SDK's device calls, as SignInInteractive makes them): the ticket names the
    // provider's sign-in page, its redemption is pending until the provider's redirect reaches the callback, then gives
    // the sign-in's result (refused here, without a licence); a cancelled ticket is redeemed no more.
    [Fact]
    public async Task A_device_signs_in_through_the_browser_with_a_ticket()
    {
        using var factory = WebConsoleSignInTests.Server().WithWebHostBuilder(host => host.UseSetting("port", "0"));
        factory.UseKestrel();
        factory.StartServer();
        var address = new System.Uri(factory.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First(a => a.StartsWith("http")));
        using var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = address };
        var (provider, providerUrl) = Morph.Tests.Engine.ConnectorRunnerTests.Listen("localhost");
        using var _ = provider;
        var id = await OpenIdProvider(factory, client, provider, providerUrl);
        var sdk = new ExtendedApiEndpoints(new ExtendedMorphServerRestClient(new HttpClient(), address, null, default));

        var ticket = (await sdk.InitiateDeviceAuth(id, false, CancellationToken.None)).Data;
        var pending = (await sdk.RedeemDeviceAuthTicket(ticket.TicketId, CancellationToken.None)).Error;
        var page = await client.GetAsync($"/externalAuth/callback?code=code&state={System.Uri.EscapeDataString(QueryHelpers.ParseQuery(new System.Uri(ticket.AuthUrl).Query)["state"])}");
        var after = (await sdk.RedeemDeviceAuthTicket(ticket.TicketId, CancellationToken.None)).Error;
        var other = (await sdk.InitiateDeviceAuth(id, false, CancellationToken.None)).Data;
        await sdk.CancelDeviceAuthTicket(other.TicketId, CancellationToken.None);
        var cancelled = (await sdk.RedeemDeviceAuthTicket(other.TicketId, CancellationToken.None)).Error;

        Assert.StartsWith(providerUrl + "/authorize", ticket.AuthUrl);
        Assert.Equal((3, "Authentication is pending."), (ticket.PollingIntervalSec, pending.Message));
        Assert.Equal(HttpStatusCode.OK, page.StatusCode);
        Assert.StartsWith("Unable to sign in using this method", after.Message);
        Assert.Equal("Authentication request has expired.", cancelled.Message);
    }
    // The desktop's browser sign-in (SignInInteractive, as ConnectToServerExternalAccountDialog calls it): it opens the ticket's
    // page and waits while the ticket is pending, until the provider's redirect reaches the callback; the sign-in's result
    // (refused here, without a licence) ends it.
    [Fact]
    public async Task The_desktop_waits_for_the_browser_sign_in()
    {
        using var factory = WebConsoleSignInTests.Server().WithWebHostBuilder(host => host.UseSetting("port", "0"));
        factory.UseKestrel();
        factory.StartServer();
        var address = new System.Uri(factory.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First(a => a.StartsWith("http")));
        using var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = address };
        var (provider, providerUrl) = Morph.Tests.Engine.ConnectorRunnerTests.Listen("localhost");
        using var _ = provider;
        var id = await OpenIdProvider(factory, client, provider, providerUrl);
        using var sdk = new ExtendedMorphServerApiClient(address);

        var signIn = sdk.SignInInteractive(id, false, async (url, ct) =>
        {
            await Task.Delay(500, ct);
            await client.GetAsync($"/externalAuth/callback?code=code&state={System.Uri.EscapeDataString(QueryHelpers.ParseQuery(new System.Uri(url).Query)["state"])}", ct);
        }, CancellationToken.None);

        Assert.StartsWith("Unable to sign in using this method", (await Assert.ThrowsAsync<Morph.DataDrivers.ExtendedMorphSdk.Exceptions.DeviceAuthFailedException>(() => signIn)).Message);
    }
}
