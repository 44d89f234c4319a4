/*
 * Contract for user group commands, each taking the initiator context, its own request type and a
 * cancellation token. AddExtUserGroupAsync returns the UserGroupEntity and deleting one group
 * returns a bool. Patching returns an F# result with the patched entity or an untyped error
 * object, and MassDeleteUserGroups, driven by one DeleteUserGroupsByIdPRequest, returns an int.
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
    public interface IUserGroupCommandsHandler
    {
        Task<UserGroupEntity> AddExtUserGroupAsync(InitiatorContext initiatorContext, AddExtUserGroupRequest addExtUserGroupRequest, CancellationToken cancellationToken);

        Task<bool> DeleteUserGroupAsync(InitiatorContext initiatorContext, DeleteUserGroupRequest deleteUserGroupRequest, CancellationToken cancellationToken);

        Task<FSharpResult<UserGroupEntity, object>> PatchUserGroupAsync(InitiatorContext initiatorContext, PatchUserGroupRequest requestData, CancellationToken cancellationToken);

        Task<int> MassDeleteUserGroups(InitiatorContext initiatorContext, DeleteUserGroupsByIdPRequest request, CancellationToken cancellationToken);
    }
}
