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
    }
}
