/*
 * Contract for recording sign-in outcomes: a wrong password arrives with its
 * IntIdPWrongPasswordEventData, and a succeeded sign-in with its IdPSucceededSigninData.
 * IdPSignInRegistrationService implements it by updating bad-password counts, lockout times and
 * last sign-in times, and it commits each call in its own database scope.
 */
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.UserSignIn;
using Morph.Server.FSLogic.Models.Users;
using Morph.Server.FSLogic.Models.UsersManagementModels;

using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Server.FSLogic.IdentityManagement.Interfaces
{
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    [global::Microsoft.FSharp.Core.Interface]
    public interface IIdPSignInRegistrationService
    {
        Task RegisterWrongPasswordAttemptAsync(InitiatorContext initiatorContext, IntIdPWrongPasswordEventData requestData, CancellationToken cancellationToken);
        Task RegisterIdPSucceededSignin(InitiatorContext initiatorContext, IdPSucceededSigninData requestData, CancellationToken cancellationToken);
    }
}
