using Morph.CSContracts.Logging;
using Morph.CSContracts.ServerLink;
using Morph.DataDrivers.ExtendedMorphSdk;
using Morph.FSContracts;
using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Model;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.MorphServer
{
	/// <summary>
	/// No implementation for GUI applications as they will remember API token on success
	/// </summary>
	public class NoPersistentAuthenticator : IPersistentAuthenticator
	{
		public NoPersistentAuthenticator() { }
		private static readonly NoPersistentAuthenticator instance = new NoPersistentAuthenticator();
		public static NoPersistentAuthenticator Instance => instance;

		/// <summary>
		/// Open a session when Server Config is null 
		/// in this scenario we attempt anon login
		/// anon login is not an error, since the setting is both common and documeneted
		/// </summary>
		public async Task<ApiSession> OpenSession(IExtendedMorphServerApiClient client,
			ServerIdentifier identifier,
			CancellationToken token)
		{
			// The provider list is read first; only an anonymous identity provider lets the
			// session open without credentials.
			var providers = await client.GetAuthProvidersList(token);

			Loggers.Network.Verbose("{identifier}", identifier);

			if (providers.Items.OfType<AnonymousIdP>().Any())
			{
				return await client.OpenAnonymousSessionAsync(token);
			}

			// With no anonymous provider there is no way to sign in without settings, so this
			// fails instead of returning a null session.
			throw new InvalidOperationException("Missing config and no anonymous access enabled");
		}

		/// <summary>
		/// The credentials are ignored; this always goes down the anonymous path.
		/// </summary>
		public Task<ApiSession> OpenSession(IExtendedMorphServerApiClient client, ServerCredentialsContainer credentialsContainer, ServerIdentifier identifier, CancellationToken token)
		{
			return OpenSession(client, identifier, token);
		}
	}
}
