/*
 * Contract for user login commands, each taking the initiator context, a command of its own type
 * and a cancellation token. Three paths yield a UserLoginEntity: adding a login directly, adding a
 * deferred login, and upgrading to a strict login through UpgradeToStrictUserLogin. Deleting one
 * login returns a bool, while DeleteUserLoginsByIdPAsync handles a whole DeleteUserLoginsByIdP
 * request and returns an int.
 */
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.UsersManagementModels;

using System.Threading;
using System.Threading.Tasks;

namespace Morph.Server.FSLogic.IdentityManagement.Interfaces
{
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    [global::Microsoft.FSharp.Core.Interface]
    public interface IUserLoginsCommandsHandler
    {
        Task<UserLoginEntity> AddUserLoginAsync(InitiatorContext initiatorContext, CreateUserLogin request, CancellationToken cancellationToken);

        Task<UserLoginEntity> AddDeferredUserLogin(InitiatorContext initiatorContext, CreateDeferredUserLogin command, CancellationToken cancellationToken);

        Task<UserLoginEntity> UpgradeToStrictUserLogin(InitiatorContext initiatorContext, UpgradeToStrictUserLogin command, CancellationToken cancellationToken);

        Task<bool> DeleteUserLoginAsync(InitiatorContext initiatorContext, DeleteUserLogin request, CancellationToken cancellationToken);

        Task<int> DeleteUserLoginsByIdPAsync(InitiatorContext initiatorContext, DeleteUserLoginsByIdP request, CancellationToken cancellationToken);
    }
}
