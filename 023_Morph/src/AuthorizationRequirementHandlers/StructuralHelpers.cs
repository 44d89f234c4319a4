using System.Collections;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.IdentitiesEntities;

namespace AuthorizationRequirementHandlers
{
    /// <summary>
    /// The field-by-field equality, ordering and hash of a user group record past the fields its own
    /// members compare (every field from the normalized name on; the repeated ones change nothing).
    /// </summary>
    internal static class StructuralHelpers
    {
        private static object[] Remaining(UserGroupEntityNativeRepresentation g) => new object[]
        {
            g.nameNormalized, g.idpId, g.extGroupObjectId, g.extGroupPrincipalName, g.state, g.notes, g.rowVersion,
            g.lastUpdated, g.createdOn, g.linkedByUserId, g.linkedByUserName, g.signature, g.searchLookup, g.documentRev
        };

        internal static int CompareUserGroupRemainingFields(UserGroupEntityNativeRepresentation x, UserGroupEntityNativeRepresentation y, object unused) =>
            CompareUserGroupRemainingFieldsWithComparer(LanguagePrimitives.GenericComparer, x, y, unused);

        internal static int CompareUserGroupRemainingFieldsWithComparer(IComparer comp, UserGroupEntityNativeRepresentation x, UserGroupEntityNativeRepresentation y, object unused)
        {
            object[] a = Remaining(x), b = Remaining(y);
            for (var i = 0; i < a.Length; i++)
            {
                var c = a[i] is string s && b[i] is string t ? string.CompareOrdinal(s, t) : comp.Compare(a[i], b[i]);
                if (c != 0) return c;
            }
            return 0;
        }

        internal static bool EqualsUserGroupRemainingFields(UserGroupEntityNativeRepresentation x, UserGroupEntityNativeRepresentation y, object unused) =>
            EqualsUserGroupRemainingFieldsWithComparer(x, y, LanguagePrimitives.GenericEqualityERComparer, unused);

        internal static bool EqualsUserGroupRemainingFieldsWithComparer(UserGroupEntityNativeRepresentation x, UserGroupEntityNativeRepresentation y, IEqualityComparer comp, object unused)
        {
            object[] a = Remaining(x), b = Remaining(y);
            for (var i = 0; i < a.Length; i++)
            {
                if (!comp.Equals(a[i], b[i])) return false;
            }
            return true;
        }

        internal static int HashUserGroup(IEqualityComparer comp, UserGroupEntityNativeRepresentation g, object unused)
        {
            var hash = 0;
            foreach (var field in new object[] { g.userGroupId, g.displayName })
                hash = -1640531527 + (field == null ? 0 : comp.GetHashCode(field)) + ((hash << 6) + (hash >> 2));
            foreach (var field in Remaining(g))
                hash = -1640531527 + (field == null ? 0 : comp.GetHashCode(field)) + ((hash << 6) + (hash >> 2));
            return hash;
        }

        private static object[] Fields(RoleAssignmentsEntity r) => new object[]
        {
            r.roleAssignmentId, r.roleId, r.scope, r.assignmentKind, r.userId, r.groupId, r.firstlyAssignedOn, r.assignedOn, r.state
        };

        private static int CompareFields(IComparer comp, object[] a, object[] b)
        {
            for (var i = 0; i < a.Length; i++)
            {
                var c = a[i] is string s && b[i] is string t ? string.CompareOrdinal(s, t)
                    : a[i] is IComparable || a[i] == null || b[i] == null ? comp.Compare(a[i], b[i])
                    : string.CompareOrdinal(a[i].ToString(), b[i].ToString());
                if (c != 0) return c;
            }
            return 0;
        }

        internal static int CompareRoleAssignments(RoleAssignmentsEntity x, RoleAssignmentsEntity y, object unused) =>
            CompareFields(LanguagePrimitives.GenericComparer, Fields(x), Fields(y));

        internal static int CompareRoleAssignmentsWithComparer(IComparer comp, RoleAssignmentsEntity x, RoleAssignmentsEntity y, object unused) =>
            CompareFields(comp, Fields(x), Fields(y));

        internal static int HashRoleAssignments(IEqualityComparer comp, RoleAssignmentsEntity r, object unused)
        {
            var hash = 0;
            foreach (var field in Fields(r))
                hash = -1640531527 + (field == null ? 0 : comp.GetHashCode(field)) + ((hash << 6) + (hash >> 2));
            return hash;
        }

        internal static bool EqualsRoleAssignmentsRemainingFieldsWithComparer(RoleAssignmentsEntity x, RoleAssignmentsEntity y, IEqualityComparer comp, object unused)
        {
            object[] a = Fields(x), b = Fields(y);
            for (var i = 1; i < a.Length; i++)
            {
                if (!comp.Equals(a[i], b[i])) return false;
            }
            return true;
        }

        internal static bool EqualsRoleAssignments(RoleAssignmentsEntity x, RoleAssignmentsEntity y, object unused) =>
            y != null && x.roleAssignmentId.Equals(y.roleAssignmentId)
            && EqualsRoleAssignmentsRemainingFieldsWithComparer(x, y, LanguagePrimitives.GenericEqualityERComparer, unused);
    }
}
