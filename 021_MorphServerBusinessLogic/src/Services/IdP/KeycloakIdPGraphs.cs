/*
 * Reads users and groups from Keycloak for an OpenID identity provider in two ways.
 * KeycloakBasicIdPGraph never contacts the server: it takes the user from the token claims through
 * its base class, turns the realm roles in the access token into groups, and resolves any group
 * name locally. KeycloakRestIdPGraph gets a client token from the OpenID client, builds an admin
 * API client for the realm named in the authority URL, and looks users and groups up by exact
 * name. Every lookup fetches a new token and creates a new client, and a failed API result is
 * rethrown as its error.
 */
using Morph.DataDrivers.RestApi;
using Morph.Server.BusinessLogic.Clients;
using Morph.Server.BusinessLogic.Clients.Graph;
using Morph.Server.BusinessLogic.Clients.Keycloak;
using Morph.Server.BusinessLogic.Helper;
using Morph.Server.BusinessLogic.Model;
using Morph.Server.BusinessLogic.Services.IdentityManagement.Exceptions;
using Morph.Server.BusinessLogic.Services.IdP.OpenId;
using Morph.Server.FSLogic.Models;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;

namespace Morph.Server.BusinessLogic.Services.IdP;

/// <summary>
/// Basic Keycloak graph that only resolves roles as groups and builds user from minimal jwt claims.
/// </summary>
public class KeycloakBasicIdPGraph : DefaultIdPGraph
{
    /// <summary>
    /// The realm_access claim holds a JSON object whose roles key lists the user's realm role
    /// names.
    /// </summary>
    private const string RealmAccessClaim = "realm_access";
    private const string RolesKey = "roles";
    private readonly IdPIdDefinition _idPDefinition;

    public KeycloakBasicIdPGraph(IdPIdDefinition idPDefinition) : base(idPDefinition)
    {
        // Groups are entered as role names, which matches how MapRole identifies them.
        GroupFields = [
            new IdPFormFieldConfiguration(ConfiguredProviderFormFieldId.GroupPrincipalName, "Keycloak realm role", "Role name", "Must match a Keycloak realm role name exactly. Can't be edited later")
        ];
        _idPDefinition = idPDefinition;
    }

    /// <summary>
    /// True because ResolveGroupOptionAsync answers for any name without a lookup.
    /// </summary>
    public override bool CanResolveGroup => true;

    public override IdPFormFieldConfiguration[] GroupFields { get; }

    public override Task<IdPExtUserData> GetUserDataAsync(OpenIdUserTokens tokens, CancellationToken cancellationToken)
    {
        var user = GetUserCore(tokens);
        var groups = GetRoles(tokens);
       
        return Task.FromResult(new IdPExtUserData(user, groups));
    }

    private IdPExtGroup[] GetRoles(OpenIdUserTokens tokens)
    {
        // A missing realm_access claim means no roles rather than an error.
        var access = JwtHelper.GetClaimOrNull(new JwtSecurityToken(tokens.AccessToken), RealmAccessClaim);
        if (access is null)
        {
            return Array.Empty<IdPExtGroup>();
        }

        // A missing roles key yields an empty list. For example, roles admin, an empty string and
        // viewer lead to the groups admin and viewer, because empty names are dropped below.
        var roles = (
                Newtonsoft.Json.Linq.JObject.Parse(access)[RolesKey]?
                    .Values<string>()
                    ?? Array.Empty<string>()
                ).ToList();

        var result = new List<IdPExtGroup>();

        result.AddRange(roles.Where(role => !String.IsNullOrEmpty(role)).Select(MapRole));

        return result.ToArray();
    }

    /// <summary>
    /// Always returns Some, built from the name alone, so a group entered in the form is accepted
    /// without asking the server.
    /// </summary>
    public override Task<FSharpOption<IdPExtGroup>> ResolveGroupOptionAsync(string fullyQualifiedName, CancellationToken cancellationToken = default)
    {
        return Task.FromResult<FSharpOption<IdPExtGroup>>(
            FSharpOption<IdPExtGroup>.Some(MapRole(fullyQualifiedName)));
    }

    /// <summary>
    /// The role name serves as id, name and display name, so a group resolved by name has the same
    /// id as the one GetRoles produces from a user's token.
    /// </summary>
    private IdPExtGroup MapRole(string role)
    {
        return new IdPExtGroup(_idPDefinition, StrictIdPObjectId.FromString(role), role, role);
    }
}

/// <summary>
/// Idp graph implementation for Keycloak idp using rest endpoint to pull data from.
/// </summary>
public class KeycloakRestIdPGraph : IOpenIdIdPGraph
{
    private readonly System.Net.Http.IHttpClientFactory _httpClientFactory;
    private readonly IdPIdDefinition _idPDefinition;
    private readonly IOpenIdClient _openIdClient;
    private readonly FSLogic.Interfaces.IdP.IOpenIdCredentials _credentials;

    public KeycloakRestIdPGraph(System.Net.Http.IHttpClientFactory httpClientFactory, IdPIdDefinition idPDefinition, IOpenIdClient openIdClient, FSLogic.Interfaces.IdP.IOpenIdCredentials credentials)
    {
        _httpClientFactory = httpClientFactory;
        _idPDefinition = idPDefinition;
        _openIdClient = openIdClient;
        _credentials = credentials;
        // This idp's configuration form fields
        UserFields = [
            new IdPFormFieldConfiguration(ConfiguredProviderFormFieldId.UserPrincipalName, "Keycloak user name", "User name", "Must be unique. Can't be edited later")
        ];
        GroupFields = [
            new IdPFormFieldConfiguration(ConfiguredProviderFormFieldId.GroupPrincipalName, "Keycloak group name", "Group name", "Must be unique. Can't be edited later")
        ];
    }

    #region Properties

    public bool CanResolveUser => true;

    public bool DefersResolvingUser => false;

    public bool CanResolveGroup => true;

    public IdPFormFieldConfiguration[] UserFields { get; }

    public IdPFormFieldConfiguration[] GroupFields { get; }

    #endregion

    #region Helper methods for different DTOs

    /// <summary>
    /// Uses the sub claim, the same value GetUserDataAsync passes to the admin API; a token without
    /// it throws.
    /// </summary>
    private static string GetUserId(JwtSecurityToken idToken)
    {
        return JwtHelper.GetClaimOrThrow(idToken, "sub");
    }

    /// <summary>
    /// Adapter method to retrieve an id given the structure provided by API DTO.
    /// </summary>
    private static string GetUserId(KeycloakUserDto dto)
    {
        return dto.Id!;
    }

    private static string GetFullyQualifiedName(JwtSecurityToken idToken)
    {
        return JwtHelper.GetClaimOrThrow(idToken, "preferred_username");
    }

    /// <summary>
    /// Adapter method to retrieve an fully qualified name given the structure provided by API DTO.
    /// </summary>
    private static string GetFullyQualifiedName(KeycloakUserDto dto)
    {
        return dto.Username!;
    }

    private static string GetDisplayName(JwtSecurityToken idToken)
    {
        // Read+extract the username from the id token
        var name = JwtHelper.GetClaimOrNull(idToken, "name");
        // An id token without a name claim gives an empty display name, not an error.
        return name ?? "";
    }

    /// <summary>
    /// Adapter method to retrieve a display name given the structure provided by API DTO.
    /// </summary>
    private static string GetDisplayName(KeycloakUserDto dto)
    {
        // Joins the parts with one space and skips a missing part: Ann and Lee give "Ann Lee", a
        // null first name with Lee gives "Lee", and Ann with an empty last name gives "Ann".
        var displayName = dto.FirstName is null ? "" : dto.FirstName;
        if (!String.IsNullOrEmpty(dto.LastName))
        {
            displayName += String.IsNullOrEmpty(displayName) ? dto.LastName : $" {dto.LastName}";
        }
        return displayName;
    }

    #endregion

    public async Task<FSharpOption<IdPExtUser>> ResolveUserOptionAsync(string fullyQualifiedName, CancellationToken cancellationToken)
    {
        using var client = await GetClientAsync(cancellationToken);
        // exact: true asks for the name as given; more than one match is treated as an error
        // rather than choosing between them.
        var result = await client.GetUsersAsync(fullyQualifiedName, exact: true, cancellationToken: cancellationToken);
        var users = ValidateAndGetData(result);
        if (users.Length < 1)
        {
            return FSharpOption<IdPExtUser>.None;
        }
        if (users.Length > 1)
        {
            throw new IdPMultipleEntitiesFoundException(
                "Multiple users found with the provided username.");
        }

        var idTokenUser = users[0];

        // The deferred id is the username, the same value GetUserDataAsync takes from the
        // preferred_username claim, so a user resolved by name and the same user signing in carry
        // matching deferred ids.
        var idPExtUser = new IdPExtUser(
            _idPDefinition,
            StrictIdPObjectId.FromString(GetUserId(idTokenUser)),
            GetDisplayName(idTokenUser),
            GetFullyQualifiedName(idTokenUser),
            FSharpOption<DeferredIdPObjectId>.Some(
                DeferredIdPObjectId.FromString(GetFullyQualifiedName(idTokenUser))));

        return idPExtUser;
    }

    public async Task<FSharpOption<IdPExtGroup>> ResolveGroupOptionAsync(string fullyQualifiedName, CancellationToken cancellationToken)
    {
        using var client = await GetClientAsync(cancellationToken);
        // Follows the same exact-name rule as for users; the group name fills both the name and
        // the display name.
        var result = await client.GetGroupsAsync(fullyQualifiedName, exact: true, cancellationToken);
        var groups = ValidateAndGetData(result);
        if (groups.Length < 1)
        {
            return FSharpOption<IdPExtGroup>.None;
        }
        if (groups.Length > 1)
        {
            throw new IdPMultipleEntitiesFoundException(
                "Multiple groups found with the provided name.");
        }
        var idTokenGroup = groups[0];

        var idPExtGroup = new IdPExtGroup(
            _idPDefinition,
            StrictIdPObjectId.FromString(idTokenGroup.Id!),
            idTokenGroup.Name!,
            idTokenGroup.Name!);

        return idPExtGroup;
    }

    public async Task TestClientConnectionAsync(CancellationToken cancellationToken)
    {
        var token = await GetClientTokenAsync(cancellationToken);
        using var client = GetClient(token);
        // A fresh GUID serves as a name that should match nothing. Only whether both calls succeed
        // is checked, so this exercises the token and both admin endpoints without depending on
        // existing data.
        var randomRealmName = $"{Guid.NewGuid():N}";
        var usersTask = client.GetUsersAsync(randomRealmName, exact: true, cancellationToken: cancellationToken);
        var groupsTask = client.GetGroupsAsync(randomRealmName, exact: true, cancellationToken: cancellationToken);
        // The two queries run concurrently; awaiting the tasks again afterwards only reads their
        // results.
        await Task.WhenAll(usersTask, groupsTask);

        _ = ValidateAndGetData(await usersTask);
        _ = ValidateAndGetData(await groupsTask);
    }

    public async Task<IdPExtUserData> GetUserDataAsync(OpenIdUserTokens tokens, CancellationToken cancellationToken = default)
    {
        var idToken = tokens.IdTokenJwt;

        // The user comes from the id token alone; only the group list needs the admin API.
        var idPExtUser = new IdPExtUser(
            _idPDefinition,
            StrictIdPObjectId.FromString(GetUserId(idToken)),
            GetDisplayName(idToken),
            GetFullyQualifiedName(idToken),
            FSharpOption<DeferredIdPObjectId>.Some(
                DeferredIdPObjectId.FromString(GetFullyQualifiedName(idToken))));

        using var client = await GetClientAsync(cancellationToken);
        // The sub claim is used as the user id here, as it is for the user's strict id above.
        var apiResult = await client.GetUserGroupsAsync(GetUserId(idToken), cancellationToken);
        var groups = ValidateAndGetData(apiResult);

        var getUserData = new IdPExtUserData(
            idPExtUser,
            GetRoles(groups ?? Array.Empty<KeycloakGroupShortDto>()));
        return getUserData;
    }

    /// <summary>
    /// Turns the API's result wrapper into data or an exception, so callers handle only the success
    /// path; a failure rethrows the stored Error as it is.
    /// </summary>
    private T ValidateAndGetData<T>(ApiResult<T> result)
    {
        if (!result.IsSucceed)
        {
            throw result.Error;
        }

        return result.Data;
    }

    private async Task<OpenIdClientToken> GetClientTokenAsync(CancellationToken cancellationToken)
    {
        // The client token is one for the Keycloak admin API, whose audience is not this client: it is not checked.
        return await _openIdClient.GetClientTokenAsync(validateAudience: false, cancellationToken: cancellationToken);
    }

    private IKeycloakClient GetClient(OpenIdClientToken token)
    {
        var authorityUrl = _credentials.AuthorityUrl;
        var tenant = authorityUrl.Segments.LastOrDefault()?.TrimEnd('/');
        var url = new UriBuilder
        {
            Host = authorityUrl.Host,
            Port = authorityUrl.Port,
            Scheme = authorityUrl.Scheme,
            Path = $"admin/realms/{tenant}",
        }.Uri;

        // The token provider returns the one token captured here for the client's whole life,
        // which is why callers build a new client for each operation.
        return new KeycloakClient(
            _httpClientFactory.CreateClient(),
            url,
            tokenProvider: () => token.AccessToken);
    }

    private async Task<IKeycloakClient> GetClientAsync(CancellationToken cancellationToken)
    {
        var token = await GetClientTokenAsync(cancellationToken);

        return GetClient(token);
    }

    /// <summary>
    /// Uses the group id from the API as the strict id, as ResolveGroupOptionAsync does, so groups
    /// from a sign-in match groups resolved by name; a null sequence gives an empty array.
    /// </summary>
    private IdPExtGroup[] GetRoles(IEnumerable<KeycloakGroupShortDto> groups)
    {
        return groups?.Select(dto => new IdPExtGroup(_idPDefinition, StrictIdPObjectId.FromString(dto.Id!), dto.Name!, dto.Name!)).ToArray()
            ?? Array.Empty<IdPExtGroup>();
    }
}
