/*
 * Builds the signed-in user only from claims in the ID token that OpenIdClient has already
 * validated, and reports no groups; this is the graph for an OpenID provider with no directory API
 * behind it. Looking up users or groups by name throws NotSupportedException. GetUserCore is
 * protected so derived graphs can reuse the same claim mapping.
 */
using System;
using System.IdentityModel.Tokens.Jwt;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.BusinessLogic.Helper;
using Morph.Server.FSLogic.Interfaces.IdP;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.IdP.OpenId
{
    public class DefaultIdPGraph : IOpenIdIdPGraph
    {
        public DefaultIdPGraph(IdPIdDefinition idPDefinition)
        {
            _idPIdDefinition = idPDefinition;
            // The only user field is the email, which matches the email claim that GetUserCore
            // uses as the fully qualified name.
            UserFields = new[]
            {
                new IdPFormFieldConfiguration(ConfiguredProviderFormFieldId.UserPrincipalName, "Email", "Email", "Must match user email. Can't be edited later")
            };
        }

        public virtual bool CanResolveUser => true;

        public virtual bool DefersResolvingUser => true;

        public virtual IdPFormFieldConfiguration[] UserFields { get; }

        public virtual bool CanResolveGroup => false;

        public virtual IdPFormFieldConfiguration[] GroupFields => Array.Empty<IdPFormFieldConfiguration>();

        public virtual Task<FSharpOption<IdPExtUser>> ResolveUserOptionAsync(string fullyQualifiedName, CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException();
        }

        public virtual Task<FSharpOption<IdPExtGroup>> ResolveGroupOptionAsync(string fullyQualifiedName, CancellationToken cancellationToken = default)
        {
            throw new NotSupportedException();
        }

        static string? GetUserId(JwtSecurityToken token)
        {
            return token.GetClaimOrThrow("sub");
        }

        static string? GetFullyQualifiedName(JwtSecurityToken token)
        {
            return token.GetClaimOrThrow("email");
        }

        /// <summary>
        /// A missing name claim gives an empty display name rather than null.
        /// </summary>
        static string GetDisplayName(JwtSecurityToken token)
        {
            return token.GetClaimOrNull("name") ?? "";
        }

        public virtual Task<IdPExtUserData> GetUserDataAsync(OpenIdUserTokens tokens, CancellationToken cancellationToken)
        {
            // The group list is always empty because this graph never reads group claims.
            return Task.FromResult(new IdPExtUserData(GetUserCore(tokens), Array.Empty<IdPExtGroup>()));
        }

        protected IdPExtUser GetUserCore(OpenIdUserTokens tokens)
        {
            // IdTokenJwt is filled by OpenIdClient.GetUserTokensAsync after the signature, issuer,
            // audience and lifetime checks; tokens built any other way must set it first.
            var token = tokens.IdTokenJwt;
            var sub = GetUserId(token);
            var qfn = GetFullyQualifiedName(token);
            var displayName = GetDisplayName(token);

            // The sub claim becomes the strict id, while the email claim serves as both the fully
            // qualified name and the deferred id, the same value the Email user field asks for.
            var id = StrictIdPObjectId.FromString(sub);
            var deferredId = DeferredIdPObjectId.FromString(qfn);

            return new IdPExtUser(
                _idPIdDefinition,
                id,
                displayName,
                qfn,
                deferredId
            );
        }

        /// <summary>
        /// Completes at once; the client side is checked separately by
        /// OpenIdIdP.TestConfigurationAsync.
        /// </summary>
        public Task TestClientConnectionAsync(CancellationToken cancellationToken)
        {
            // do nothing
            // we ensure from the get go that openid client works, and basic IdP provides no graph connection
            return Task.CompletedTask;
        }

        private readonly IdPIdDefinition _idPIdDefinition;
    }
}
