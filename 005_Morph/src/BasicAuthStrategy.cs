using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Morph.DataDrivers.Integrators;

/// <summary>
/// Sends every request with a Basic authorization header built from the user name and password the
/// providers give at send time (UTF-8, Base64 of "user:password").
/// </summary>
internal sealed class BasicAuthStrategy : AuthStrategy
{
    private readonly Func<string> usernameProvider;
    private readonly Func<string> passwordProvider;

    public BasicAuthStrategy(Func<string> usernameProvider, Func<string> passwordProvider)
    {
        this.usernameProvider = usernameProvider ?? throw new ArgumentNullException(nameof(usernameProvider));
        this.passwordProvider = passwordProvider ?? throw new ArgumentNullException(nameof(passwordProvider));
    }

    public override Task<bool> IsApplicable(HttpClient httpClient, IntegratorContext context, HttpMethod method, IntegratorCommandObject integratorCommandObject, CancellationToken token)
    {
        return Task.FromResult(true);
    }

    public override async Task<HttpResponseMessage> Send(HttpClient client, IntegratorContext context, HttpMethod method, IntegratorCommandObject command, CancellationToken token)
    {
        using HttpRequestMessage message = CreateRequestMessage(context, method, command);
        string credentials = usernameProvider() + ":" + passwordProvider();
        message.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials)));
        return await client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, token);
    }
}
