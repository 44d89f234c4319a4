/*
 * Okta identity provider whose user groups come straight from a claim in the ID token, with no
 * directory lookup. Both token-derived groups and groups resolved by name go through MapGroup, so
 * a group's name also serves as its ID and its display name.
 */
using Morph.Server.BusinessLogic.Services.IdP.OpenId;
using Morph.Server.FSLogic.Models;
using Microsoft.FSharp.Core;

using System;
using System.Linq;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Server.BusinessLogic.Services.IdP
{
    /// <summary>
    /// Okta IdP that takes the user's groups from the ID token group claim.
    /// </summary>
    public class OktaBasicIdPGraph : DefaultIdPGraph
    {
        /// <summary>
        /// The groups are read from claims of this type in the ID token.
        /// </summary>
        private const string GroupsClaim = "em_groups";

        private readonly IdPIdDefinition _idPDefinition;

        public OktaBasicIdPGraph(IdPIdDefinition idPDefinition) : base(idPDefinition)
        {
            // Admins enter the Okta group name as a single field, and that name becomes the
            // group's ID.
            GroupFields = new[] { 
                new IdPFormFieldConfiguration(ConfiguredProviderFormFieldId.GroupPrincipalName, "Okta group name", "Group name", "Must match an Okta group name exactly. Can't be edited later") 
            };
            
            _idPDefinition = idPDefinition;
        }

        public override Task<IdPExtUserData> GetUserDataAsync(OpenIdUserTokens tokens, CancellationToken cancellationToken)
        {
            // The call completes synchronously, and the cancellation token is not consulted.
            var user = GetUserCore(tokens);
            var groups = GetGroups(tokens);

            return Task.FromResult(new IdPExtUserData(user, groups));
        }

        private IdPExtGroup[] GetGroups(OpenIdUserTokens tokens)
        {
            // Empty claim values are dropped, and duplicates are removed by case-sensitive string
            // equality, so the claims "Sales", "Sales" and "" give one group.
            return tokens.IdTokenJwt.Claims.Where(claim => claim.Type == GroupsClaim && !string.IsNullOrEmpty(claim.Value))
                .Select(claim => claim.Value)
                .Distinct()
                .Select(MapGroup)
                .ToArray();
        }
        public override bool CanResolveGroup => true;
        public override IdPFormFieldConfiguration[] GroupFields { get; }

        public override Task<FSharpOption<IdPExtGroup>> ResolveGroupOptionAsync(
            string fullyQualifiedName,
            CancellationToken cancellationToken = default)
        {
            // Any name resolves to a group without checking Okta, so a misspelled name still
            // yields a group.
            return Task.FromResult(FSharpOption<IdPExtGroup>.Some(MapGroup(fullyQualifiedName) ));
        }
        private IdPExtGroup MapGroup(string group)
        {
            return new IdPExtGroup(
                _idPDefinition,
                StrictIdPObjectId.FromString(group),
                group,
                group);
        }
    }
}
