using System.Collections;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models.IdentitiesEntities;

namespace EntityComparison
{
    /// <summary>
    /// The field-by-field equality, ordering and hash of the identities records past the fields their
    /// own members compare (for an internal identity: every field; for a user account: every field
    /// from the user name on; the repeated ones change nothing).
    /// </summary>
    internal static class StructuralHelpers
    {
        private static object[] Fields(IntIdentityEntity x) => new object[]
        {
            x.userId, x.passwordHash, x.badLogonCount, x.lastPasswordSet, x.lastPasswordSetBy, x.accountLockoutTime,
            x.lastSignin, x.lastFailedSigninAttempt, x.state
        };

        private static object[] Rest(UserAccountEntityNativeRepresentation x) => new object[]
        {
            x.userName, x.email, x.emailNormalized, x.state, x.lastSignin, x.userNameNormalized, x.notes, x.rowVersion,
            x.documentRev, x.lastUpdated, x.searchLookup, x.signature, x.identityProviders, x.permissionsXml
        };

        private static int Compare(IComparer comp, object[] a, object[] b)
        {
            for (var i = 0; i < a.Length; i++)
            {
                var c = a[i] is string s && b[i] is string t ? string.CompareOrdinal(s, t) : comp.Compare(a[i], b[i]);
                if (c != 0) return c;
            }
            return 0;
        }

        private static bool Equal(IEqualityComparer comp, object[] a, object[] b, int from)
        {
            for (var i = from; i < a.Length; i++)
            {
                if (!comp.Equals(a[i], b[i])) return false;
            }
            return true;
        }

        private static int Hash(IEqualityComparer comp, object[] fields)
        {
            var hash = 0;
            foreach (var field in fields)
                hash = -1640531527 + (field == null ? 0 : comp.GetHashCode(field)) + ((hash << 6) + (hash >> 2));
            return hash;
        }

        internal static int CompareIntIdentity(IntIdentityEntity x, IntIdentityEntity y, object unused) =>
            Compare(LanguagePrimitives.GenericComparer, Fields(x), Fields(y));

        internal static int CompareIntIdentityWith(IComparer comp, IntIdentityEntity x, IntIdentityEntity y, object unused) =>
            Compare(comp, Fields(x), Fields(y));

        internal static int HashIntIdentity(IEqualityComparer comp, IntIdentityEntity x, object unused) => Hash(comp, Fields(x));

        internal static bool EqualsIntIdentityRestWith(IntIdentityEntity x, IntIdentityEntity y, IEqualityComparer comp, object unused) =>
            Equal(comp, Fields(x), Fields(y), 1);

        internal static bool EqualsIntIdentity(IntIdentityEntity x, IntIdentityEntity y, object unused) =>
            y != null && Equal(LanguagePrimitives.GenericEqualityERComparer, Fields(x), Fields(y), 0);

        internal static int CompareUserAccountRest(UserAccountEntityNativeRepresentation x, UserAccountEntityNativeRepresentation y, object unused) =>
            Compare(LanguagePrimitives.GenericComparer, Rest(x), Rest(y));

        internal static int CompareUserAccountRestWith(IComparer comp, UserAccountEntityNativeRepresentation x, UserAccountEntityNativeRepresentation y, object unused) =>
            Compare(comp, Rest(x), Rest(y));

        internal static int HashUserAccount(IEqualityComparer comp, UserAccountEntityNativeRepresentation x, object unused) =>
            Hash(comp, new object[] { x.id, x.fullName }) ^ Hash(comp, Rest(x));

        internal static bool EqualsUserAccountRestWith(UserAccountEntityNativeRepresentation x, UserAccountEntityNativeRepresentation y, IEqualityComparer comp, object unused) =>
            Equal(comp, Rest(x), Rest(y), 0);

        internal static bool EqualsUserAccountRest(UserAccountEntityNativeRepresentation x, UserAccountEntityNativeRepresentation y, object unused) =>
            Equal(LanguagePrimitives.GenericEqualityERComparer, Rest(x), Rest(y), 0);
    }
}
