/*
 * Contract with one command that sets a user's permissions from a SetUserPermissionsRequest; it
 * takes the initiator context and a cancellation token and returns a UserAccountEntity.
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
    public interface IUserPermissionsCommandsHandler
    {
        Task<UserAccountEntity> SetUserPermissionsAsync(InitiatorContext initiatorContext, SetUserPermissionsRequest request, CancellationToken cancellationToken);
    }
}
