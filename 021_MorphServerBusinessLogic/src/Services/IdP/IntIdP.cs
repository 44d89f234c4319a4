using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Interfaces.IdP;
using Morph.Server.FSLogic.Models;
using System;

namespace Morph.Server.BusinessLogic.Services.IdP
{
    /// <summary>
    /// The built-in password provider resolves users but not groups, keeps long sessions, can't be
    /// deleted and adds no user or group form fields.
    /// </summary>
    public class IntIdP : ConfigurableIdPBase<BusinessLogic.Authentication.IntIdPSettings>
    {
        public IntIdP(BusinessLogic.Authentication.IntIdPSettings settings)
            : base(settings)
        {
        }

        public override bool CanResolveUser => true;

        public override bool CanResolveGroup => false;

        public override bool CanKeepLongSession => true;

        public override bool CanBeDeleted => false;

        public override IdPFormFieldConfiguration[] GroupFields => Array.Empty<IdPFormFieldConfiguration>();

        public override IdPFormFieldConfiguration[] UserFields => Array.Empty<IdPFormFieldConfiguration>();

        /// <summary>
        /// Users of the internal provider are not looked up like those of external providers
        /// (as EMInternalShimIdP, the other form of this provider, does), and groups never are.
        /// </summary>
        public override System.Threading.Tasks.Task<FSharpOption<IdPExtUser>> ResolveUserOptionAsync(string fullyQualifiedName, System.Threading.CancellationToken cancellationToken)
        {
            throw new NotSupportedException();
        }

        public override System.Threading.Tasks.Task<FSharpOption<IdPExtGroup>> ResolveGroupOptionAsync(string fullyQualifiedName, System.Threading.CancellationToken cancellationToken)
        {
            throw new NotSupportedException();
        }
    }
}
