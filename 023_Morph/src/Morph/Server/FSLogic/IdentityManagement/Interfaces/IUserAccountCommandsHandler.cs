/*
 * Contract for user account commands: create returns a UserAccountEntity and delete returns a
 * bool. Patch returns an F# result that holds either the patched entity or an untyped error
 * object. Each method takes the initiator context, its own request type and a cancellation token,
 * and completes asynchronously.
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
    public interface IUserAccountCommandsHandler
    {
        Task<UserAccountEntity> CreateUserAsync(InitiatorContext initiatorContext, CreateUserAccount createAccountRequest, CancellationToken cancellationToken);

        Task<bool> DeleteUserAsync(InitiatorContext initiatorContext, DeleteUserAccountRequest deleteUserAccountRequest, CancellationToken cancellationToken);

        Task<FSharpResult<UserAccountEntity, object>> PatchUserAccountAsync(InitiatorContext initiatorContext, PatchUserAccount request, CancellationToken cancellationToken);
    }
}
