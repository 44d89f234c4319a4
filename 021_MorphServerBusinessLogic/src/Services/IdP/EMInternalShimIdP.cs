/*
 * Exposes built-in password login as an identity-provider integration alongside external
 * providers. It always reports itself enabled, under a fixed definition with the well-known
 * internal id and type IntIdPPwd. It resolves neither users nor groups through this interface,
 * because both resolve methods throw NotSupportedException. It declares no user or group form
 * fields.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Primitives;
using Morph.Server.FSLogic.Interfaces.IdP;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Utils;

namespace Morph.Server.BusinessLogic.Services.IdP
{
    /// <summary>
    /// Internal-password authentication interface,
    /// introduced for uniformity.
    /// </summary>
    public class EMInternalShimIdP: IIdPIntegration, IIdPResolverDescription
    {
        /// <summary>
        /// Fixed definition pairing the well-known internal id with the IntIdPPwd type and a
        /// display name; returned unchanged by IdPIdDefinition.
        /// </summary>
        private IdPIdDefinition _definition = new IdPIdDefinition(
            WellKnownIdPId.IntIdPId,
            IdPType.IntIdPPwd,
            "TordaNix Server");

        public IdPIdDefinition IdPIdDefinition => _definition;
        public bool IsEnabled => true;
        public bool CanResolveUser => true;
        public bool CanResolveGroup => false;

        public Task<Microsoft.FSharp.Core.FSharpOption<IdPExtUser>> ResolveUserOptionAsync(string fullyQualifiedName, CancellationToken cancellationToken)
        {
            // we are not resolving users on par with Ext-providers
            throw new System.NotSupportedException();
        }

        public Task<Microsoft.FSharp.Core.FSharpOption<IdPExtGroup>> ResolveGroupOptionAsync(string fullyQualifiedName, CancellationToken cancellationToken)
        {
            throw new System.NotSupportedException();
        }
        
        /// <summary>
        /// Empty arrays, so no extra form fields are configured for this provider.
        /// </summary>
        public IdPFormFieldConfiguration[] GroupFields { get; } = new IdPFormFieldConfiguration[] {};
        public IdPFormFieldConfiguration[] UserFields { get; } = new IdPFormFieldConfiguration[] {};
        
    }
}
