#nullable enable

using Microsoft.Identity.Client;

namespace Morph.DataDrivers.Common.Azure;

/// <summary>
/// Represents the result of an Azure authentication process via MSAL.NET.
/// </summary>
/// <param name="MsalString">
/// A serialized representation of the authentication result.
/// </param>
/// <param name="AccessToken">
/// The OAuth 2.0 access token issued by Azure AD.
/// </param>
/// <param name="Username">
/// The username of the authenticated account.
/// </param>
/// <param name="Scopes">
/// The list of OAuth scopes granted to the access token.
/// </param>
/// <param name="TenantId">
/// The tenant identifier used during authentication (can be a domain name or GUID).
/// </param>
/// <param name="AzureResult">
/// The full <see cref="AuthenticationResult"/> returned by MSAL.NET.
/// </param>
public record AzureAuthResultWithMsal(string MsalString, string AccessToken, string Username, string[] Scopes, string TenantId, AuthenticationResult AzureResult);
