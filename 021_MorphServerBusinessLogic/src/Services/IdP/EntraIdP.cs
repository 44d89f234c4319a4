/*
 * Implements an OAuth identity provider backed by Entra ID. User and group lookups use a Graph
 * client built from the application's own credentials, while sign-in builds a URL through the
 * authenticator and then exchanges the returned code for a Graph client acting as that user.
 * Lookup results pass through ValidateSingleEntry, which turns failed calls into exceptions and
 * rejects ambiguous matches, before MapUser or MapGroup convert Graph records into
 * provider-neutral user and group models. Failures in lookups and sign-in are passed through
 * MapException so callers get Entra-specific messages.
 */
using Microsoft.FSharp.Core;
using Morph.DataDrivers.RestApi;
using Morph.FSContracts;
using Morph.Server.BusinessLogic.Authentication.Entra;
using Morph.Server.BusinessLogic.Clients.Graph;
using Morph.Server.BusinessLogic.Services.Auth.PKCE;
using Morph.Server.BusinessLogic.Services.IdentityManagement.Exceptions;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.IdP;

public class EntraIdP : OAuthIdPBase<EntraCredentials>
{
	private readonly IEntraAuthenticator _entraAuthenticator;
	private readonly IGraphClientFactory _graphClientFactory;

	public override bool CanResolveUser => true;

	public override bool CanResolveGroup => true;

	/// <summary>
	/// Form definition for adding a user: a single principal-name field, with hint text warning
	/// that the value cannot be edited later.
	/// </summary>
	public override IdPFormFieldConfiguration[] UserFields { get; } =
	[
		new IdPFormFieldConfiguration(ConfiguredProviderFormFieldId.UserPrincipalName,
			"Entra User name",
			"username@domain.com",
			"Must be unique. Can't be edited later"),
	];

	public override IdPFormFieldConfiguration[] GroupFields { get; } =
	[
		new IdPFormFieldConfiguration(ConfiguredProviderFormFieldId.GroupPrincipalName,
			"Entra Group name",
			"Group name",
			"Must be unique. Can't be edited later"),
	];

	public EntraIdP(IEntraAuthenticator authenticator, 
		IGraphClientFactory clientFactory, 
		EntraCredentials credentials) : base(credentials)
	{
		_entraAuthenticator = authenticator;
		_graphClientFactory = clientFactory;
	}

	/// <summary>
	/// Looks a user up by name with client credentials. No match yields None, exactly one match is
	/// mapped, and more than one makes ValidateSingleEntry throw IdPMultipleEntitiesFoundException.
	/// </summary>
	public override async Task<FSharpOption<IdPExtUser>> ResolveUserOptionAsync(string fullyQualifiedName, CancellationToken cancellationToken)
	{
		try
		{
			Credentials.ValidateIsComplete();
			var graphClient =
				await _graphClientFactory.GetForClientAsync(Credentials, cancellationToken);
			var result = await graphClient.Users.GetAsync(fullyQualifiedName, cancellationToken);
			ValidateSingleEntry(result);
			if (result.Data.Values.Length < 1)
				return FSharpOption<IdPExtUser>.None;
			var user = result.Data.Values[0];
			return MapUser(user).SomeIfNotNull();
		}
		catch (Exception e)
		{
			// Failures, including those raised by the validation above, go through MapException;
			// exceptions it does not recognise are rethrown unchanged.
			throw MapException(e);
		}
	}

	/// <summary>
	/// Same lookup, validate and map sequence as ResolveUserOptionAsync, run against groups instead
	/// of users.
	/// </summary>
	public override async Task<FSharpOption<IdPExtGroup>> ResolveGroupOptionAsync(string fullyQualifiedName, CancellationToken cancellationToken)
	{
		try
		{
			var graphClient =
				await _graphClientFactory.GetForClientAsync(Credentials, cancellationToken);
			var result = await graphClient.Groups.GetAsync(fullyQualifiedName, cancellationToken);
			ValidateSingleEntry(result);
			if (result.Data.Values.Length < 1)
				return FSharpOption<IdPExtGroup>.None;
			var group = result.Data.Values[0];
			return MapGroup(group).SomeIfNotNull();
		}
		catch (Exception e)
		{
			throw MapException(e);
		}
	}

	public override Task<Uri> GetUserSignInUrlAsync(string state, IPkceCodeChallenge codeChallenge, CancellationToken cancellationToken = default)
	{
		// A missing or no-op challenge is accepted; any other PKCE challenge makes the call throw
		// NotImplementedException before a URL is built.
		if (codeChallenge is not null and not NoopCodeChallenge)
			throw new NotImplementedException("We don't support PKCE code challenge with Entra yet.");

		return _entraAuthenticator.GetUserSignInUrlAsync(Credentials, state, cancellationToken);
	}

	public override async Task<IdPExtUserData> GetUserDataAsync(string code, IPkceCodeChallenge? codeChallenge = null, CancellationToken cancellationToken = default)
	{
		if (codeChallenge is not null and not NoopCodeChallenge)
			throw new NotImplementedException("We don't support PKCE code challenge with Entra yet.");

		try
		{
			// The authorization code is exchanged for a client that acts as the signed-in user, so
			// the Me calls below return that user's own record and memberships.
			var graphClient = await _graphClientFactory.GetForUserAsync(Credentials, code, cancellationToken);
			Task<ApiResult<GraphUserDto>> userTask = graphClient.Me.GetAsync(cancellationToken);
			Task<ApiResult<GraphArrayDto<GraphMemberOfDto>>> memberOfTask =
				graphClient.Me.MemberOf.GetAsync(cancellationToken);

			// Both requests run concurrently. Awaiting WhenAll surfaces a fault from either one
			// before any result is read, so the separate awaits afterwards only collect values
			// that are already finished.
			await Task.WhenAll(userTask, memberOfTask);

			ApiResult<GraphUserDto> userResult = await userTask;
			userResult.EnsureSucceed();
			GraphUserDto user = userResult.Data;

			ApiResult<GraphArrayDto<GraphMemberOfDto>> memberOfResult = await memberOfTask;
			memberOfResult.EnsureSucceed();
			GraphArrayDto<GraphMemberOfDto> memberOf = memberOfResult.Data;

			// Groups come from the memberOf listing and use the MapGroup overload that falls back
			// to the object id when no display name is returned.
			return new IdPExtUserData(MapUser(user),
				memberOf.Values.Select(MapGroup).ToArray());
		}
		catch (Exception e)
		{
			throw MapException(e);
		}
	}

	/// <summary>
	/// Checks the configuration with three concurrent calls. A fresh GUID in N format (32 hex
	/// digits) is used as the search name, so the user and group queries test access rather than
	/// look for real data. A failed query throws, and the application query feeds the redirect-URL
	/// check.
	/// </summary>
	public override async Task TestClientConnection(CancellationToken cancellationToken = default)
	{
		IGraphClient graphClient = await _graphClientFactory.GetForClientAsync(Credentials, cancellationToken);
		var id = Guid.NewGuid().ToString("N");
		Task<ApiResult<GraphArrayDto<GraphUserDto>>> userTask = graphClient.Users.GetAsync(id, cancellationToken);
		Task<ApiResult<GraphArrayDto<GraphGroupDto>>> groupTask = graphClient.Groups.GetAsync(id, cancellationToken);
		Task<ApiResult<GraphApplicationDto>> appTask = graphClient.Applications.GetByClientIdAsync(Credentials.ClientId, cancellationToken);
		await Task.WhenAll(userTask, groupTask, appTask);

		ValidateSingleEntry(await userTask);
		ValidateSingleEntry(await groupTask);
		TryValidateRedirectUrl(await appTask, Credentials);
	}

	public override Task<FSharpOption<string>> MapSignInErrorAsync(string errorCode, string? errorSubcode, string errorDescription,
		CancellationToken cancellationToken)
	{
		// A user who cancels sign-in produces access_denied with subcode cancel and no
		// description; that case is reported as None, meaning no error message.
		if (errorCode == "access_denied" && errorSubcode == "cancel" && string.IsNullOrEmpty(errorDescription))
			return Task.FromResult(FSharpOption<string>.None);
		// Cuts the diagnostic tail off the description, e.g. "Invalid grant. Trace ID: 1a2b"
		// becomes "Invalid grant. ". A marker at position 0 is left in place because the index
		// must be greater than zero.
		var index = errorDescription.IndexOf("Trace ID: ", StringComparison.InvariantCultureIgnoreCase);
		if (index > 0)
			errorDescription = errorDescription.Substring(0, index);
		return base.MapSignInErrorAsync(errorCode, errorSubcode, errorDescription, cancellationToken);
	}

	private static void ValidateResult<T>(ApiResult<T> result)
	{
		// A failed result throws its own error when it carries one, and a generic Entra message
		// otherwise.
		if (!result.IsSucceed)
			throw result.Error ?? new Exception("Failed to query Entra API.");
	}

	private static void ValidateSingleEntry<T>(ApiResult<GraphArrayDto<T>> result)
	{
		ValidateResult(result);
		// Zero entries passes this check; the callers treat it as not found.
		if (result.Data.Values.Length > 1)
			throw new IdPMultipleEntitiesFoundException("Multiple matching entities found.");
	}

	private static void TryValidateRedirectUrl(ApiResult<GraphApplicationDto> result, EntraCredentials credentials)
	{
		// The redirect check is best-effort: a failed application lookup or a missing redirect
		// list skips it instead of failing the connection test.
		if (!result.IsSucceed) return;
		var uris = result.Data?.Web.RedirectUris;
		if (uris == null) return;
		var redirectUrl = credentials.GetRedirectUrl();
		if (!uris.Contains(redirectUrl))
			throw new IdPNotConfiguredException($"The redirect URL '{redirectUrl}' is not included in your " +
			                                     "Entra ID application's configuration. Please add it to continue.");
	}

	private IdPExtUser MapUser(GraphUserDto user)
	{
		// The object id becomes the strict id, while the principal name serves as both the login
		// name and the deferred id.
		return new IdPExtUser(IdPIdDefinition, StrictIdPObjectId.FromString(user.Id),
			user.DisplayName,
			user.UserPrincipalName,
			DeferredIdPObjectId.FromString(user.UserPrincipalName));
	}

	private IdPExtGroup MapGroup(GraphGroupDto group)
	{
		// The display name fills both name arguments.
		return new IdPExtGroup(IdPIdDefinition, StrictIdPObjectId.FromString(group.Id),
			group.DisplayName,
			group.DisplayName);
	}

	private IdPExtGroup MapGroup(GraphMemberOfDto memberOf)
	{
		// Membership entries can lack a display name, so the object id stands in for both names.
		return new IdPExtGroup(
			IdPIdDefinition,
			StrictIdPObjectId.FromString(memberOf.Id),
			memberOf.DisplayName ?? memberOf.Id,
			memberOf.DisplayName ?? memberOf.Id);
	}

	private static Exception MapException(Exception exception)
	{
		// Only GenericApiException and TimeoutException are wrapped, with the original kept as the
		// inner exception. Anything else, including the IdP exceptions thrown by the validators,
		// passes through unchanged.
		return exception switch
		{
			DataDrivers.BridaRen.GenericApiException e => new Exception("Entra API error: " + e.Message, e),
			TimeoutException e => new Exception("Timed out querying Entra API.", e),
			_ => exception,
		};
	}
}
