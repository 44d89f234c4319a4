using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using System;

namespace Morph.Server.FSLogic.Events
{
    /// <summary>
    /// Raised when a user's role assignments in a space are changed.
    /// </summary>
    [global::Microsoft.FSharp.Core.CompilationMapping(global::Microsoft.FSharp.Core.SourceConstructFlags.ObjectType)]
    [global::System.Serializable]
    public class UserRoleAssignmentChangedEvent : UserRoleAssignmentEventBase
    {
        /// <summary>
        /// Account whose assignments changed.
        /// </summary>
        internal UserAccountEntity userAccount;
        /// <summary>
        /// Assignments after the change.
        /// </summary>
        internal global::Morph.Server.FSLogic.Models.Users.GroupedRoleAssignment updatedAssignments;
        /// <summary>
        /// None when the user had no previous assignment, so the change created one.
        /// </summary>
        internal FSharpOption<global::Morph.Server.FSLogic.Models.Users.GroupedRoleAssignment> originalAssignments;

        /// <summary>
        /// A role assignment belongs to no task, file or other source of a space: the system.
        /// </summary>
        public override EventSourceType EventSource => EventSourceType.SystemDefault();
    }
}
