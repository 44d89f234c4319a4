/*
 * Sends integrator HTTP requests with an access token from an AzureInteractiveAuthenticator in the
 * Authorization header, getting the token again before each send.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Morph.DataDrivers.Common.Azure;
using Morph.DataDrivers.Integrators;

/// <summary>
/// Authenticates integrator requests with an Azure access token.
/// </summary>
internal sealed class AzureAuthStrategy : AuthStrategy
{
	private readonly AzureInteractiveAuthenticator _authenticator;

	public AzureAuthStrategy(AzureInteractiveAuthenticator authenticator)
	{
		_authenticator = authenticator;
	}

	/// <summary>
	/// Says it applies to every request, without looking at the client, context, method or command.
	/// </summary>
	public override Task<bool> IsApplicable(HttpClient client, IntegratorContext context, HttpMethod method, IntegratorCommandObject command, CancellationToken ct)
	{
		return Task.FromResult(true);
	}

	public override async Task<HttpResponseMessage> Send(HttpClient client, IntegratorContext context, HttpMethod method, IntegratorCommandObject command, CancellationToken ct)
	{
		// The token is fetched before the request is built, so a cancelled or failed token lookup
		// stops the send before any request exists.
		string accessToken = await _authenticator.GetAccessTokenAsync(ct);

		HttpRequestMessage request = CreateRequestMessage(context, method, command);
		request.Headers.Authorization = new AuthenticationHeaderValue(StringResolver.Lookup(-1523442867), accessToken);

		// ResponseHeadersRead lets the call return once headers arrive, and the body is read from
		// the response stream afterward.
		return await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, ct).ConfigureAwait(false);
	}
}
