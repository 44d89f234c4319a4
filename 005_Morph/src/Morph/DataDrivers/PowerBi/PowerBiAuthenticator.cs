/*
 * Gets Azure AD access tokens for Power BI, either by client credentials or by an interactive
 * sign-in, and builds authenticators from a stored PowerBiDataConnector. The two Authenticate
 * methods validate a request, fill in default scopes and tenant, get a token, and return it with
 * the MSAL state string and the issue time. BuildFrom picks an authenticator by the connector's
 * flow and hands it an MsalMutableStateBroker built over that connector. TestConnectionAsync and
 * RevokeTokenAsync each build one authenticator, use it for a single call and dispose it.
 */
using Morph.CSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.Common.Azure;
using Morph.DataDrivers.Common.Azure.Model;
using Morph.DataDrivers.PowerBi.Client;
using Morph.DataDrivers.RestApi.Exceptions;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.DataDrivers.PowerBi
{
  public static class PowerBiAuthenticator
  {
    public static async Task<AzureAdAuthenticationResult> AuthenticateClientCredentialsAsync(
      AzureAdAuthenticationRequest request, 
      CancellationToken token)
    {
      // Cancellation is checked before validation, so a call that is already cancelled does no
      // work.
      token.ThrowIfCancellationRequested();
      AzureAdAuthenticationRequest.ValidateRequest(request);

      // When the request's scopes are null or ArrayHelpers.HasItems reports none, the
      // client-credentials default scopes are used instead.
      string[] scopes = 
        (request.Scopes is not null && ArrayHelpers.HasItems(request.Scopes) ? request.Scopes : PowerBiDataConnector.DefaultClientflowScopes)!;

      // Client credentials need a concrete tenant. A blank tenant, the default tenant or the
      // obsolete placeholder throws with Resource.AuthEnterClientSecret, whereas the interactive
      // path accepts the default tenant.
      string tenant = 
        string.IsNullOrWhiteSpace(request.Tenant) || request.Tenant == AzureAdAuthenticationRequest.DefaultTenant || request.Tenant == AzureAdAuthenticationRequest.TokenPlaceholderObsolete
          ? throw new Exception(Resource.AuthEnterClientSecret)
          : request.Tenant!;

      // The authenticator is disposed when the method returns, so its MsalString is read into the
      // result before then.
      using var authenticator = 
        new AzureAppSecretAuthenticator(request.ClientId!, request.ClientSecret, tenant, scopes);
      string authToken = await authenticator.AuthorizeAsync(token);

      // No user signs in with a client secret, so UserPrincipalName gets a fixed resource text.
      // IssueDate is local time.
      return new AzureAdAuthenticationResult
      {
        MsalString = authenticator.MsalString,
        AccessToken = authToken,
        ClientId = request.ClientId!,
        Scopes = scopes,
        Tenant = tenant,
        UserPrincipalName = Resource.AuthenticatedUser,
        IssueDate = DateTime.Now
      };
    }

    public static async Task<AzureAdAuthenticationResult> AuthenticateInteractiveAsync(
      AzureAdAuthenticationRequest request,
      IAzureInteractiveAuthFeature azureInteractiveAuthFeature,
      CancellationToken cancellationToken)
    {
      cancellationToken.ThrowIfCancellationRequested();
      AzureAdAuthenticationRequest.ValidateRequest(request);

      string[] scopes = 
        (request.Scopes is not null && ArrayHelpers.HasItems(request.Scopes) ? request.Scopes : PowerBiDataConnector.DefaultInteractiveScopes)!;

      // A blank tenant falls back to the default tenant; this follows the same rule as
      // NormalizeTenant.
      string tenant = string.IsNullOrWhiteSpace(request.Tenant) ? AzureAdAuthenticationRequest.DefaultTenant : request.Tenant!;

      // The supplied feature does the sign-in and returns the token, the MSAL string and the
      // username used below.
      AzureAuthResultWithMsal authResult = await azureInteractiveAuthFeature.AuthenticateInteractiveAsync(
        request.ClientId!, 
        tenant, 
        scopes, 
        cancellationToken);

      return new AzureAdAuthenticationResult
      {
        MsalString = authResult.MsalString,
        AccessToken = authResult.AccessToken,
        UserPrincipalName = authResult.Username,
        ClientId = request.ClientId!,
        Scopes = scopes,
        Tenant = tenant,
        IssueDate = DateTime.Now
      };
    }

    private static string NormalizeTenant(string? tenant) => 
      string.IsNullOrWhiteSpace(tenant) ? AzureAdAuthenticationRequest.DefaultTenant : tenant!;

    /// <summary>
    /// Any flow other than Interactive gets the client-flow defaults. For example,
    /// ApplicationSecret with a null or zero-length array yields DefaultClientflowScopes, while a
    /// non-empty array is returned as given.
    /// </summary>
    private static string[] NormalizeScopes(PowerBiAuthFlow authorizationFlow, string[]? scopes)
    {
      if (scopes is null || scopes.Length == 0)
      {
        return authorizationFlow switch
          {
            PowerBiAuthFlow.Interactive => PowerBiDataConnector.DefaultInteractiveScopes,
            _ => PowerBiDataConnector.DefaultClientflowScopes
          };
      }
      return scopes;
    }

    /// <summary>
    /// Tests the connection of a PowerBi data-connector using specifications from connector's mutable props.
    /// </summary>
    public static async Task TestConnectionAsync(PowerBiDataConnector powerBiDataConnector, CancellationToken cancellationToken)
    {
      if (powerBiDataConnector is null)
        throw new ArgumentNullException(nameof(powerBiDataConnector));

      cancellationToken.ThrowIfCancellationRequested();
      using IAzureAuthenticator authenticator = BuildFrom(powerBiDataConnector);
      var accessToken = await authenticator.GetAccessTokenAsync(cancellationToken);
      // The token comes from the connector's own settings, and the client times out after 30
      // seconds.
      using var client = new PowerBiClient(accessToken, TimeSpan.FromSeconds(30));

      // Listing datasets acts as a probe: a successful reply means both the token and the Power BI
      // access work.
      var response = await client.DatasetClient.GetDatasetsListAsync(null, cancellationToken);
      // A forbidden reply is reported specially only for the ApplicationSecret flow. Under
      // Interactive it falls through to EnsureSucceed.
      if (response.Error is ForbiddenApiException && powerBiDataConnector.AuthorizationFlow == PowerBiAuthFlow.ApplicationSecret)
      {
        //Service principal access requires tenant administrator approval.
        //https://learn.microsoft.com/en-us/power-bi/developer/embedded/embed-service-principal#step-2---enable-fabric-tenant-settings-for-the-service-principal 
        throw new Exception(Resource.EnableFabricTenantSettings);
      }
      // Any other error in the response surfaces here as an exception.
      response.EnsureSucceed();
    }

    public static async Task RevokeTokenAsync(PowerBiDataConnector connector)
    {
      using IAzureAuthenticator authenticator = BuildFrom(connector);
      await authenticator.RevokeTokenAsync();
    }

    public static IAzureAuthenticator BuildFrom(PowerBiDataConnector powerBiDataConnector)
    {
      if (powerBiDataConnector is null)
        throw new ArgumentNullException(nameof(powerBiDataConnector));

      string[] scopes = NormalizeScopes(powerBiDataConnector.AuthorizationFlow, powerBiDataConnector.Scopes);

      string tenant = NormalizeTenant(powerBiDataConnector.Tenant);

      // One broker is created over the connector and passed to whichever authenticator is built.
      var mutableStateBroker = new MsalMutableStateBroker(powerBiDataConnector);

      switch (powerBiDataConnector.AuthorizationFlow)
      {
        case PowerBiAuthFlow.Interactive:
        // The interactive authenticator is seeded with the connector's stored MsalString.
        return new AzureInteractiveAuthenticator(
          powerBiDataConnector.ClientId,
          tenant,
          scopes,
          mutableStateBroker)
        {
          MsalString = powerBiDataConnector.MsalString
        };

        case PowerBiAuthFlow.ApplicationSecret:
        {
          return new AzureAppSecretAuthenticator(
            powerBiDataConnector.ClientId,
            powerBiDataConnector.ClientSecret,
            tenant,
            scopes,
            mutableStateBroker
            );
        }
        default:
        // Any flow value other than the two handled above throws.
        throw new NotSupportedException($"{powerBiDataConnector.AuthorizationFlow} authorization is not supported with Power Bi.");
      }
    }
  }
}
