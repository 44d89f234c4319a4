/*
 * Identity provider for the rescue login as a local Windows administrator. It looks up accounts in
 * the local machine's account store by name and returns them as external users; group lookup is
 * not supported. The definition and form fields are fixed, and the provider always reports itself
 * as enabled.
 */
using System;
using System.DirectoryServices.AccountManagement;
using System.Runtime.Versioning;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.Server.FSLogic.Interfaces.IdP;
using Morph.Server.FSLogic.Models;

namespace Morph.Server.BusinessLogic.Services.IdP
{
    [SupportedOSPlatform("windows")]
    public class RescueLoginAuthenticationIdP : IIdPIntegration
    {
        private readonly IdPIdDefinition _definition = new IdPIdDefinition(
            WellKnownIdPId.RescueLogin,
            IdPType.RescueLogin,
            "Local Windows Administrator (via Monitor)");

        public bool IsEnabled => true;

        public bool CanResolveUser => true;

        public bool CanResolveGroup => false;

        public bool DefersResolvingUser => false;

        public bool AllowOnSigninScreen { get; }

        public IdPIdDefinition IdPIdDefinition => _definition;

        public IdPFormFieldConfiguration[] GroupFields { get; } = new IdPFormFieldConfiguration[] { };

        public IdPFormFieldConfiguration[] UserFields { get; } = new []
        {
            new IdPFormFieldConfiguration(ConfiguredProviderFormFieldId.UserPrincipalName, "Local Windows User name", "USER NAME",
                "The user must have an admin privilege to sign in."),
        };

        public FSharpOption<string> SigninScreenVisibleName { get; } = FSharpOption<string>.None;

        public bool AllowOnUserLogins { get; } = true;

        public Task<FSharpOption<IdPExtUser>> ResolveUserOptionAsync(string fullyQualifiedName, System.Threading.CancellationToken cancellationToken)
        {
            // A new machine context is opened for every lookup and is disposed, together with any
            // found principal, before returning.
            using (var ctx = BuildCurrentPrincipalContext())
            {
                // FindByIdentity accepts several identity forms, such as a SAM account name or a
                // SID string, and returns null when nothing matches.
                using var user = UserPrincipal.FindByIdentity(ctx, fullyQualifiedName);
                if (user != null)
                {
                    // return user as-is
                    var sid = TranslateSIDtoQFN(user.Sid);
                    return Task.FromResult(OptionExt.SomeIfNotNull(
                        new IdPExtUser(
                            _definition,
                            StrictIdPObjectId.FromString(user.Sid.Value),
                            user.Name,
                            //seems to be sAMAccountName. see https://stackoverflow.com/a/39826353
                            sid,
                            //same as QFN. See https://stackoverflow.com/a/17629813
                            DeferredIdPObjectId.FromStringAsOption(sid)
                        )));
                }
            }

            // An unknown name yields None rather than an exception.
            return Task.FromResult(FSharpOption<IdPExtUser>.None);
        }

        public Task<FSharpOption<IdPExtGroup>> ResolveGroupOptionAsync(string fullyQualifiedName, CancellationToken cancellationToken)
        {
            throw new NotSupportedException();
        }

        PrincipalContext BuildCurrentPrincipalContext()
        {
            return new PrincipalContext(ContextType.Machine);
        }

        /// <summary>
        /// Converts a SID to its DOMAIN\name form. If translation fails, for example for an
        /// orphaned SID, the SID string in "S-1-5-21-..." form is returned instead, so a found user
        /// always gets some fully qualified name.
        /// </summary>
        protected string TranslateSIDtoQFN(SecurityIdentifier sid)
        {
            if (sid == null)
            {
                throw new ArgumentNullException("sid");
            }

            try
            {
                return sid.Translate(typeof(NTAccount)).ToString();
            }
            catch (System.Exception)
            {
                return sid.Value;
            }
        }
    }
}
