using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Morph.DataDrivers.ExtendedMorphSdk.Dto;
using Morph.Server.Sdk.Model;
using Morph.Server.Sdk.Model.InternalModels;

namespace Morph.DataDrivers.ExtendedMorphSdk
{
	public sealed partial class ExtendedMorphServerApiClient
	{
		/// <summary>
		/// The sign-in providers the server offers (asked without a session). Providers of a kind this client has
		/// no sign-in for (space password, rescue login, Entra, OAuth2, SAML ...) are not listed.
		/// </summary>
		public Task<AuthProvidersList> GetAuthProvidersList(CancellationToken cancellationToken)
		{
			return WrappedNoSession(async t =>
			{
				var result = await restAdapter.GetAuthProviders(t);
				return MapOrFail(result, ToAuthProvidersList);
			}, cancellationToken, OperationType.ShortOperation);
		}

		private static AuthProvidersList ToAuthProvidersList(AuthProvidersDto dto)
		{
			var items = new List<IdentityProviderBase>();
			foreach (var p in dto?.Values ?? System.Array.Empty<AuthProviderDto>())
			{
				if (p == null)
				{
					continue;
				}
				// The tree spells the Windows provider both ways: AuthProviderTypes.AdSeamlessIdP and
				// "ForwardedIdentity" (IsAdSeamlessIdP).
				IdentityProviderBase provider = p.IdPType switch
				{
					AuthProviderDto.AuthProviderTypes.Anonymous => new AnonymousIdP(p.DisplayName, p.IdPId, p.CanKeepLongSession),
					AuthProviderDto.AuthProviderTypes.InternalIdP => new InternalIdP(p.DisplayName, p.IdPId, p.CanKeepLongSession),
					AuthProviderDto.AuthProviderTypes.AdSeamlessIdP => new AdSeamlessIdP(p.DisplayName, p.IdPId, p.CanKeepLongSession),
					AuthProviderDto.AuthProviderTypes.OpenId => new OpenIdP(p.DisplayName, p.IdPId, p.CanKeepLongSession),
					_ when p.IsAdSeamlessIdP() => new AdSeamlessIdP(p.DisplayName, p.IdPId, p.CanKeepLongSession),
					_ => null
				};
				if (provider != null)
				{
					items.Add(provider);
				}
			}
			return new AuthProvidersList(items);
		}
	}
}
