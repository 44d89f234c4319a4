/*
 * Contract for role management commands, each taking the initiator context, a command of its own
 * type and a cancellation token. The create methods return the RoleEntity they produce,
 * RecreateMissingRolesAsync returns an array of them, and both deletes return a bool.
 * PatchRoleAsync returns an F# result, Ok with the patched RoleEntity or Error with an untyped
 * object, so callers must match on both cases.
 */
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.Users;
using Morph.Server.FSLogic.Models.UsersManagementModels;

using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Server.FSLogic.IdentityManagement
{
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    [global::Microsoft.FSharp.Core.Interface]
    public interface IRolesCommandsHandler
    {
        Task<RoleEntity> CreateRoleAsync(InitiatorContext initiatorContext, CreateRole request, CancellationToken cancellationToken);

        Task<bool> DeleteRoleAsync(InitiatorContext initiatorContext, DeleteRole request, CancellationToken cancellationToken);

        Task<bool> DeleteEntireSpaceRolesAsync(InitiatorContext initiatorContext, DeleteEntireSpaceRoles request, CancellationToken cancellationToken);

        Task<FSharpResult<RoleEntity, object>> PatchRoleAsync(InitiatorContext initiatorContext, PatchRole request, CancellationToken cancellationToken);

        Task<RoleEntity[]> RecreateMissingRolesAsync(InitiatorContext initiatorContext, RecreateMissingRoles request, CancellationToken cancellationToken);

        /// <summary>
        /// Default and anonymous roles each have their own command type, apart from the general
        /// CreateRole path.
        /// </summary>
        Task<RoleEntity> CreateADefaultRoleAsync(InitiatorContext initiatorContext, CreateADefaultRole command, CancellationToken cancellationToken);

        Task<RoleEntity> CreateAnAnonymousRoleAsync(InitiatorContext initiatorContext, CreateAnAnonymousRole command, CancellationToken cancellationToken);
    }
}
