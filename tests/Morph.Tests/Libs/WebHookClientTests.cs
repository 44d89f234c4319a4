using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Morph.WebHook.ApiModels;
using Morph.WebHook.ApiModels.Exceptions;
using Morph.WebHook.ApiModels.WebTask;
using Morph.WebHook.Client;
using Xunit;

namespace Morph.Tests.Libs;

public sealed class WebHookClientTests : IDisposable
{
    private readonly RSA key = RSA.Create(2048);
    private readonly HttpListener listener;
    private readonly string baseUrl;
    private readonly HttpClient httpClient = new();

    public WebHookClientTests()
    {
        (listener, baseUrl) = Morph.Tests.Engine.ConnectorRunnerTests.Listen();
        baseUrl += "/";
    }

    public void Dispose()
    {
        listener.Close();
        httpClient.Dispose();
        key.Dispose();
    }

    private WorkspaceClient NewClient()
    {
        var keyPair = new EncryptionKeyWithPrivateKey
        {
            PrivateKey = key.ExportRSAPrivateKey(),
            PublicKey = key.ExportSubjectPublicKeyInfo(),
            PublicKeyHash = Convert.ToBase64String(SHA256.HashData(key.ExportSubjectPublicKeyInfo())),
        };
        var configuration = new ConnectionConfiguration().WithBaseUrl(baseUrl).WithServerUserAgent(typeof(WorkspaceClient).Assembly, "EMServer");
        return new WorkspaceClient(configuration, new ClientCredentials("tenant-7", keyPair), httpClient);
    }

    private record Received(string Method, string PathAndQuery, string Body, string ClientId, string KeyHash, bool SignatureValid);

    // Answers one request: checks its signature with the public key, as the API does.
    private async Task<Received> Serve(int status, string responseJson)
    {
        var context = await listener.GetContextAsync();
        var request = context.Request;
        string body;
        using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
            body = await reader.ReadToEndAsync();
        var signedText = SignedMessageClient.BuildSignedText(request.HttpMethod, request.Url.PathAndQuery,
            request.Headers[Headers.SigningTime], request.Headers[Headers.ClientId], body);
        using var publicKey = RSA.Create();
        publicKey.ImportSubjectPublicKeyInfo(key.ExportSubjectPublicKeyInfo(), out _);
        var valid = publicKey.VerifyData(Encoding.UTF8.GetBytes(signedText), Convert.FromBase64String(request.Headers[Headers.Signature]),
            HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);

        context.Response.StatusCode = status;
        context.Response.ContentType = "application/json";
        var bytes = Encoding.UTF8.GetBytes(responseJson);
        await context.Response.OutputStream.WriteAsync(bytes);
        context.Response.Close();
        return new Received(request.HttpMethod, request.Url.PathAndQuery, body, request.Headers[Headers.ClientId],
            request.Headers[Headers.KeyHashCode], valid);
    }

    [Fact]
    public async Task Signs_and_sends_a_message_to_the_api()
    {
        var client = NewClient();
        var served = Serve(200, "{\"Id\":\"w-1\",\"Title\":\"Sales\",\"Slug\":\"sales\"}");

        var created = await client.Create(new WorkspaceDto { Title = "Sales", Slug = "sales" }, CancellationToken.None);

        var received = await served;
        Assert.Equal("POST", received.Method);
        Assert.Equal("/api/1.1/workspace", received.PathAndQuery);
        Assert.Contains("\"Title\":\"Sales\"", received.Body);
        Assert.Equal("tenant-7", received.ClientId);
        Assert.Equal(Convert.ToBase64String(SHA256.HashData(key.ExportSubjectPublicKeyInfo())), received.KeyHash);
        Assert.True(received.SignatureValid);
        Assert.Equal("w-1", created.Id);
    }

    [Fact]
    public async Task Reports_a_missing_workspace_as_not_found()
    {
        var client = NewClient();
        var served = Serve(404, "{\"ErrorType\":\"BaseError\",\"Message\":\"Workspace w-9 not found\"}");

        var error = await Assert.ThrowsAsync<NotFoundException>(() => client.GetById("w-9", CancellationToken.None));

        var received = await served;
        Assert.Equal("GET", received.Method);
        Assert.True(received.SignatureValid);
        Assert.Equal("Workspace w-9 not found", error.Message);
    }

    [Fact]
    public async Task Reads_a_workspace_with_its_sign_in_providers_and_access_rules()
    {
        var client = NewClient();
        var served = Serve(200, "{\"Id\":\"w-1\",\"AuthenticationProviders\":[{\"Type\":1},{\"Email\":\"a@b.c\",\"Type\":3}]," +
            "\"AccessControlRules\":[{\"Emails\":[\"x@b.c\"],\"Type\":1}]}");

        var workspace = await client.GetById("w-1", CancellationToken.None);

        await served;
        Assert.IsType<MicrosoftAccount>(workspace.AuthenticationProviders[0]);
        Assert.Equal("a@b.c", Assert.IsType<PresumedUserAuthorization>(workspace.AuthenticationProviders[1]).Email);
        Assert.Equal(new[] { "x@b.c" }, Assert.IsType<EmailBasedAccessModel>(workspace.AccessControlRules[0]).Emails);
    }

    [Fact]
    public async Task Reports_a_spent_quota_with_the_time_to_ask_again()
    {
        var client = NewClient();
        var served = Serve(429, "{\"ErrorType\":\"RateLimitError\",\"QuotaExceeded\":1," +
            "\"RetryAfter\":\"2026-12-15T12:00:30Z\",\"ServerTime\":\"2026-12-15T12:00:00Z\"}");

        var error = await Assert.ThrowsAsync<RateLimitExceededException>(() => client.GetAllByClient(CancellationToken.None));

        await served;
        Assert.Equal(Metric.ApiCallPollPop, error.QuotaExceeded);
        Assert.Equal(TimeSpan.FromSeconds(30), error.RetryAfterDiff);
    }
}
