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
    }
}
