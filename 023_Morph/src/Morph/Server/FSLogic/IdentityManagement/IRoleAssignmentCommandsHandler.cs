/*
 * Contract for changing the role assignments of users and user groups. Every method takes the
 * initiator context, a command of its own type and a cancellation token, and completes
 * asynchronously. The two set operations return the resulting GroupedRoleAssignment, while
 * enrollment and every delete return an int.
 */
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Events;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.UserIdentities;
using Morph.Server.FSLogic.Models.Users;
using Morph.Server.FSLogic.Models.UserSignIn;
using Morph.Server.FSLogic.Models.UsersManagementModels;

using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.Server.FSLogic.IdentityManagement
{
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    [global::Microsoft.FSharp.Core.Interface]
    public interface IRoleAssignmentCommandsHandler
    {
        /// <summary>
        /// Its GroupedRoleAssignment result has the same type that the role assignment changed
        /// events keep as their updated assignments.
        /// </summary>
        Task<GroupedRoleAssignment> SetUserRoleAssignmentAsync(InitiatorContext initiatorContext, SetUserRoleAssignment requestData, CancellationToken cancellationToken);

        /// <summary>
        /// Enrolls a user through one EnrollUserMultipleSpaces command that covers several spaces,
        /// and reports a single int rather than one result per space.
        /// </summary>
        Task<int> EnrollUserIntoMultipleSpacesAsync(InitiatorContext initiatorContext, EnrollUserMultipleSpaces command, CancellationToken cancellationToken);

        Task<GroupedRoleAssignment> SetUserGroupRoleAssignmentAsync(InitiatorContext initiatorContext, SetUserGroupRoleAssignment requestData, CancellationToken cancellationToken);

        Task<int> DeleteUserRoleAssignmentAsync(InitiatorContext initiatorContext, DeleteUserRoleAssignment requestData, CancellationToken cancellationToken);

        Task<int> DeleteUserGroupRoleAssignmentAsync(InitiatorContext initiatorContext, DeleteUserGroupRoleAssignment requestData, CancellationToken cancellationToken);

        /// <summary>
        /// Takes a DeleteEntireSpaceRoleAssignments command, which is scoped to a space rather than
        /// to one user or group.
        /// </summary>
        Task<int> DeleteEntireSpaceRoleAssignmentsAsync(InitiatorContext initiatorContext, DeleteEntireSpaceRoleAssignments requestData, CancellationToken cancellationToken);

        /// <summary>
        /// The user group delete that spans all spaces, as opposed to
        /// DeleteUserGroupRoleAssignmentAsync with its single-assignment command.
        /// </summary>
        Task<int> DeleteUserGroupAssignmentInAllSpacesAsync(InitiatorContext initiatorContext, DeleteUserGroupRoleAssignmentAllSpaces requestData, CancellationToken cancellationToken);
    }
}
