/*
 * Declares what a data connector exposes for OAuth2 client credentials: client ID, secret, scopes,
 * token endpoint and a token.
 */
namespace Morph.CSContracts.DataConnectors
{
	public interface IOAuth2ClientCredentialsDataConnector
	{
		string Token { get; set; }
		bool IsOAuth2AuthType { get; }
		string ClientId { get; set; }
		string ClientSecret { get; set; }
		string[] Scopes { get; }
		string TokenEndpoint { get; set; }

		/// <summary>
		/// Both session-token calls are asynchronous and accept a cancellation token.
		/// </summary>
		System.Threading.Tasks.Task<string> GetSessionToken(System.Threading.CancellationToken token);
		System.Threading.Tasks.Task SetSessionToken(string sessionToken, System.Threading.CancellationToken token);
	}
}
