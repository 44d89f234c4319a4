using System.Collections.Generic;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.Users;

namespace AuthorizationStateMachines
{
    internal static partial class RoleAssignmentClosures
    {
        internal sealed partial class GroupedRoleIdSequence
        {
            public GroupedRoleIdSequence(UserRolesAndGroupRolesGroupedAssignments @this, IEnumerator<UserRolesAndGroupRolesGroupedAssignmentsItems> @enum,
                IEnumerator<RoleAssignmentsEntity> enum0, int state, RoleId current)
            {
                this.@this = @this;
                this.@enum = @enum;
                this.enum0 = enum0;
                this.state = state;
                this.current = current;
            }
        }
    }
}
