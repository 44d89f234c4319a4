/*
 * OpenID Connect identity provider that splits its work between an OpenID client and a graph. The
 * client handles the sign-in URL, the code exchange and token validation, while the graph chosen
 * by credentials.GraphType turns tokens into users and answers user, group and field queries.
 * Sign-in calls GetUserSignInUrlAsync first, then GetUserDataAsync with the returned code and the
 * same PKCE challenge. Connection tests check both parts concurrently and report failures as
 * IdPNotConfiguredException.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.DataDrivers.BridaRen;
using Morph.Server.BusinessLogic.Authentication;
using Morph.Server.BusinessLogic.Services.IdentityManagement.Exceptions;
using Morph.Server.FSLogic.Interfaces.IdP;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.IdP.OpenId
{
    // https://docs.microsoft.com/en-us/azure/active-directory/azuread-dev/v1-protocols-oauth-code
    // https://developers.google.com/identity/protocols/OpenIDConnect#createxsrftoken
    // https://aws.amazon.com/blogs/security/how-to-create-amazon-cognito-user-pools-using-openid-connect-identity-providers/
    public class OpenIdIdP : OAuthIdPBase<OpenIdCredentials>, IOpenIdIdPIntegration
    {
        /// <summary>
        /// Joined with spaces into "openid profile email"; the email scope makes the email claim
        /// available, which DefaultIdPGraph reads.
        /// </summary>
        protected string[] Scopes { get; } = {"openid", "profile", "email"};

        public OpenIdIdP(IOpenIdClientFactory clientFactory,
            IOpenIdGraphFactory graphFactory,
            OpenIdCredentials credentials)
            : base(credentials)
        {
            _openIdClient = clientFactory.Create(Credentials);
            _graphClient = graphFactory.Create(
                credentials.GraphType,
                IdPIdDefinition,
                _openIdClient,
                Credentials);
        }

        IOpenIdCredentials IOpenIdIdPIntegration.Credentials => Credentials;

        /// <summary>
        /// These capability and field properties forward to the graph, so their values depend on
        /// the configured graph type.
        /// </summary>
        public override bool CanResolveUser => _graphClient.CanResolveUser;

        public override bool CanResolveGroup => _graphClient.CanResolveGroup;

        public override bool DefersResolvingUser => _graphClient.DefersResolvingUser;

        public override IdPFormFieldConfiguration[] UserFields => _graphClient.UserFields;

        public override IdPFormFieldConfiguration[] GroupFields => _graphClient.GroupFields;

        public override bool CanKeepLongSession => true;


        public override async Task<Uri> GetUserSignInUrlAsync(string state, IPkceCodeChallenge? codeChallenge, CancellationToken cancellationToken = default)
        {
            var scopes = string.Join(' ', Scopes);
            return new Uri(await _openIdClient.GetLoginUrlAsync(state, scopes, codeChallenge, cancellationToken));
        }

        /// <summary>
        /// codeChallenge must be the same one used for the sign-in URL, because its verifier is
        /// sent with the code. The token exchange validates the ID token before the graph reads it.
        /// </summary>
        public override async Task<IdPExtUserData> GetUserDataAsync(string code, IPkceCodeChallenge? codeChallenge, CancellationToken cancellationToken = default)
        {
            var userToken = await _openIdClient.GetUserTokensAsync(code, codeChallenge, cancellationToken);
            return await _graphClient.GetUserDataAsync(userToken, cancellationToken);
        }

        public override Task<FSharpOption<IdPExtUser>> ResolveUserOptionAsync(string fullyQualifiedName, System.Threading.CancellationToken cancellationToken)
        {
            return _graphClient.ResolveUserOptionAsync(fullyQualifiedName, cancellationToken);
        }

        public override Task<FSharpOption<IdPExtGroup>> ResolveGroupOptionAsync(string fullyQualifiedName, CancellationToken cancellationToken)
        {
            return _graphClient.ResolveGroupOptionAsync(fullyQualifiedName, cancellationToken);
        }

        public override async Task TestClientConnection(CancellationToken cancellationToken = default)
        {
            // Both checks start together; if both fail, awaiting WhenAll rethrows only the first
            // failure.
            await Task.WhenAll(
                TestConfigurationAsync(cancellationToken),
                TestGraphAsync(cancellationToken)
            );
        }

        private async Task TestConfigurationAsync(CancellationToken cancellationToken)
        {
            try
            {
                await _openIdClient.QueryConfigurationAsync(cancellationToken);
            }
            catch (Exception e)
            {
                // Any discovery failure, including an unreachable or wrong authority, is reported
                // as a not-configured provider, with the cause kept as the inner exception.
                throw new IdPNotConfiguredException("Failed to query Open ID configuration. Check error log for details.", e);
            }
        }

        private async Task TestGraphAsync(CancellationToken cancellationToken)
        {
            try
            {
                await _graphClient.TestClientConnectionAsync(cancellationToken);
            }
            catch (GenericApiException e)
            {
                // A GenericApiException message goes into the text shown to the user; other
                // exceptions only point to the log.
                throw new IdPNotConfiguredException("Failed to query one or more graph endpoints: " + e.Message, e);
            }
            catch (Exception e)
            {
                throw new IdPNotConfiguredException("Failed to query one or more graph endpoints. Check error log for details.", e);
            }
        }

        public Task EnsureTokenValidAsync(string token, CancellationToken cancellationToken)
        {
            // The parsed token is discarded; the returned task faults if the token fails
            // validation.
            return _openIdClient.GetAndValidateUserTokenAsync(token, cancellationToken);
        }

        private readonly IOpenIdIdPGraph _graphClient;
        private readonly IOpenIdClient _openIdClient;
    }
}
