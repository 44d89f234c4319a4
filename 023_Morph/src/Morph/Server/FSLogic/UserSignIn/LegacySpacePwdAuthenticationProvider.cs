/*
 * Handles legacy space-and-password sign-in requests for the base provider by handing each request
 * to an asynchronous thunk and returning the thunk's result as a task.
 */
using System;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models.UserSignIn;
using Morph.Server.FSLogic.Models.UserSignIn.SignInRequests;

namespace Morph.Server.FSLogic.UserSignIn
{
    [System.Serializable]
    [Microsoft.FSharp.Core.Sealed]
    [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    public sealed partial class LegacySpacePwdAuthenticationProvider : UserAuthenticationProviderBase<Morph.Server.FSLogic.Models.UserSignIn.SignInRequests.LegacySpacePwdSignInRequest>
    {
        internal Morph.Server.FSLogic.Interfaces.IUserIdentityFactory userIdentityFactory;

        internal Morph.Server.FSLogic.Interfaces.ISpacesService spacesService;

        /// <summary>
        /// Only the request reaches the thunk; signinContext and cancellationToken are accepted to
        /// satisfy the override but are not forwarded.
        /// </summary>
        public override Task<UserSignInHandlerResult> HandleInternal(
            LegacySpacePwdSignInRequest signInRequest, SignInContext signinContext, System.Threading.CancellationToken cancellationToken)
        {
            // Ply's runAsTask runs the thunk, which holds this provider and the request, and
            // exposes its outcome as a Task.
            return Ply.TplPrimitives.runAsTask<UserSignInHandlerResult>(
                new AsyncBridge.SignInHandlerThunk(this, signInRequest));
        }
    }
}
