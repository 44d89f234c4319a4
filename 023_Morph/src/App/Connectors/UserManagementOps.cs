/*
 * Structural comparison, equality and hashing for three user-management records and one tagged
 * union, written as static helpers that take the instance as @this plus an IComparer or
 * IEqualityComparer and a trailing Unit. Comparison walks fields in a fixed order and returns the
 * first non-zero result, with string fields compared ordinally. Hashing folds each field into an
 * accumulator that starts at 0 using num = -1640531527 + (h + (num << 6) + (num >> 2)). Equality
 * checks fields one by one and stops at the first mismatch. For the union, the case tag picks the
 * payload to compare or hash and also seeds the hash.
 */
using System.Collections;
using Microsoft.FSharp.Core;

namespace App.Connectors {

  internal static class UserManagementOps {

    /// <summary>
    /// Orders two UpgradeToStrictUserLogin values using F#'s GenericComparer, not a caller's
    /// comparer. A positive n is returned at once; otherwise hhh, hhi, hhj and hhk are compared in
    /// that order and the first non-zero result wins. hhg is not read here, unlike in
    /// CompareUpgradeWithComparer.
    /// </summary>
    internal static int CompareUpgradeToStrictUserLogin(Morph.Server.FSLogic.Models.UsersManagementModels.UpgradeToStrictUserLogin @this, Morph.Server.FSLogic.Models.UsersManagementModels.UpgradeToStrictUserLogin obj, int n, Unit unitVar) {
      if (n > 0) {
        return n;
      }
      IComparer genericComparer = LanguagePrimitives.GenericComparer;
      Morph.Server.FSLogic.Models.IdPId iDPId = @this.hhh;
      Morph.Server.FSLogic.Models.IdPId iDPId2 = obj.hhh;
      // The separate < 0 and > 0 returns act as one non-zero check; only 0 moves on to the next
      // field.
      int num2 = iDPId.CompareTo(iDPId2, genericComparer);
      if (num2 < 0) {
        return num2;
      }
      if (num2 > 0) {
        return num2;
      }
      genericComparer = LanguagePrimitives.GenericComparer;
      Morph.Server.FSLogic.Models.DeferredIdPObjectId deferredIdPObjectId = @this.hhi;
      Morph.Server.FSLogic.Models.DeferredIdPObjectId deferredIdPObjectId2 = obj.hhi;
      int num3 = deferredIdPObjectId.CompareTo(deferredIdPObjectId2, genericComparer);
      if (num3 < 0) {
        return num3;
      }
      if (num3 > 0) {
        return num3;
      }
      genericComparer = LanguagePrimitives.GenericComparer;
      string hhj = @this.hhj;
      string hhj2 = obj.hhj;
      // Ordinal comparison of UTF-16 code units, independent of culture and of genericComparer:
      // "B" (66) sorts before "a" (97), and a null string sorts before any non-null one.
      int num4 = string.CompareOrdinal(hhj, hhj2);
      if (num4 < 0) {
        return num4;
      }
      if (num4 > 0) {
        return num4;
      }
      genericComparer = LanguagePrimitives.GenericComparer;
      Morph.Server.FSLogic.Models.StrictIdPObjectId strictIdPObjectId = @this.hhk;
      Morph.Server.FSLogic.Models.StrictIdPObjectId strictIdPObjectId2 = obj.hhk;
      // The last field's result is returned as is, so 0 here means every compared field matched.
      return strictIdPObjectId.CompareTo(strictIdPObjectId2, genericComparer);
    }

    /// <summary>
    /// Full lexicographic order over hhg, hhh, hhi, hhj and hhk, passing the caller's comp to each
    /// field's CompareTo. Example: if hhg compares equal and hhh gives -1, the result is -1 and hhi
    /// onward are never read.
    /// </summary>
    internal static int CompareUpgradeWithComparer(IComparer comp, Morph.Server.FSLogic.Models.UsersManagementModels.UpgradeToStrictUserLogin @this, Morph.Server.FSLogic.Models.UsersManagementModels.UpgradeToStrictUserLogin objTemp, Unit unitVar) {
      Morph.Server.FSLogic.Models.UserLoginId hhg = @this.hhg;
      Morph.Server.FSLogic.Models.UserLoginId hhg2 = objTemp.hhg;
      int num2 = hhg.CompareTo(hhg2, comp);
      if (num2 < 0) {
        return num2;
      }
      if (num2 > 0) {
        return num2;
      }
      Morph.Server.FSLogic.Models.IdPId hhh = @this.hhh;
      Morph.Server.FSLogic.Models.IdPId hhh2 = objTemp.hhh;
      int num3 = hhh.CompareTo(hhh2, comp);
      if (num3 < 0) {
        return num3;
      }
      if (num3 > 0) {
        return num3;
      }
      Morph.Server.FSLogic.Models.DeferredIdPObjectId hhi = @this.hhi;
      Morph.Server.FSLogic.Models.DeferredIdPObjectId hhi2 = objTemp.hhi;
      int num4 = hhi.CompareTo(hhi2, comp);
      if (num4 < 0) {
        return num4;
      }
      if (num4 > 0) {
        return num4;
      }
      string hhj = @this.hhj;
      string hhj2 = objTemp.hhj;
      // comp is not used for this string field; it is always ordinal, as in
      // CompareUpgradeToStrictUserLogin.
      int num5 = string.CompareOrdinal(hhj, hhj2);
      if (num5 < 0) {
        return num5;
      }
      if (num5 > 0) {
        return num5;
      }
      Morph.Server.FSLogic.Models.StrictIdPObjectId hhk = @this.hhk;
      Morph.Server.FSLogic.Models.StrictIdPObjectId hhk2 = objTemp.hhk;
      return hhk.CompareTo(hhk2, comp);
    }

    /// <summary>
    /// Folds eight fields from hia back to hht, the reverse of the order
    /// EqualGetOrCreateUserAccountWithLogin checks them. Starting at num = 0, a first field hash of
    /// 5 gives -1640531527 + (5 + 0 + 0) = -1640531522, which feeds the next step. In C#'s default
    /// unchecked context the sums wrap on overflow instead of throwing, and &gt;&gt; on a negative
    /// num keeps the sign bit.
    /// </summary>
    internal static int HashGetOrCreateUserAccountWithLogin(IEqualityComparer comp, Morph.Server.FSLogic.Models.UsersManagementModels.GetOrCreateUserAccountWithLogin @this, Unit unitVar) {
      int num = 0;
      num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Morph.Server.FSLogic.Models.UserPermissions.ServerWideUserPermission[]>(comp, @this.hia) + ((num << 6) + (num >> 2)));
      // The bool adds 1 for true and 0 for false.
      num = -1640531527 + ((@this.hhz ? 1 : 0) + ((num << 6) + (num >> 2)));
      num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<string>>(comp, @this.hhy) + ((num << 6) + (num >> 2)));
      num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<Morph.Server.FSLogic.Models.DeferredIdPObjectId>>(comp, @this.hhx) + ((num << 6) + (num >> 2)));
      num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<Morph.Server.FSLogic.Models.StrictIdPObjectId>>(comp, @this.hhw) + ((num << 6) + (num >> 2)));
      // A null string adds 0; a non-null one uses string.GetHashCode, which does not consult comp.
      num = -1640531527 + ((@this.hhv == null ? 0 : @this.hhv.GetHashCode()) + ((num << 6) + (num >> 2)));
      num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, @this.hhu) + ((num << 6) + (num >> 2)));
      num = -1640531527 + (@this.hht.GetHashCode(comp) + ((num << 6) + (num >> 2)));
      return num;
    }

    /// <summary>
    /// Checks hht, hhu, hhv, hhw, hhx, hhy, hhz and hia in that order, returning false at the first
    /// mismatch and true only if all match. obj is not null-checked, so a null obj throws
    /// NullReferenceException at obj.hht.
    /// </summary>
    internal static bool EqualGetOrCreateUserAccountWithLogin(Morph.Server.FSLogic.Models.UsersManagementModels.GetOrCreateUserAccountWithLogin @this, Morph.Server.FSLogic.Models.UsersManagementModels.GetOrCreateUserAccountWithLogin obj, IEqualityComparer comp, Unit unitVar) {
      Morph.Server.FSLogic.Models.UserAccountContent hht = @this.hht;
      Morph.Server.FSLogic.Models.UserAccountContent hht2 = obj.hht;
      if (hht.Equals(hht2, comp)) {
        if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, @this.hhu, obj.hhu)) {
          // Static string.Equals compares ordinally and treats two nulls as equal.
          if (string.Equals(@this.hhv, obj.hhv)) {
            if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, @this.hhw, obj.hhw)) {
              if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, @this.hhx, obj.hhx)) {
                if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comp, @this.hhy, obj.hhy)) {
                  if (@this.hhz == obj.hhz) {
                    // F#'s generic equality compares arrays element by element, so two distinct
                    // arrays holding equal permissions in the same order match.
                    return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Morph.Server.FSLogic.Models.UserPermissions.ServerWideUserPermission[]>(comp, @this.hia, obj.hia);
                  }
                  return false;
                }
                return false;
              }
              return false;
            }
            return false;
          }
          return false;
        }
        return false;
      }
      return false;
    }

    /// <summary>
    /// Same mixing step over seven fields, folded from hin back to hih. hik and hii hash themselves
    /// with comp, and hij is a string that adds 0 when null.
    /// </summary>
    internal static int HashCreateUserAccountWithDeferredLogin(IEqualityComparer comp, Morph.Server.FSLogic.Models.UsersManagementModels.CreateUserAccountWithDeferredLogin @this, Unit unitVar) {
      int num = 0;
      num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Morph.Server.FSLogic.Models.UserPermissions.ServerWideUserPermission[]>(comp, @this.hin) + ((num << 6) + (num >> 2)));
      num = -1640531527 + ((@this.him ? 1 : 0) + ((num << 6) + (num >> 2)));
      num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<FSharpOption<string>>(comp, @this.hil) + ((num << 6) + (num >> 2)));
      num = -1640531527 + (@this.hik.GetHashCode(comp) + ((num << 6) + (num >> 2)));
      num = -1640531527 + ((@this.hij == null ? 0 : @this.hij.GetHashCode()) + ((num << 6) + (num >> 2)));
      num = -1640531527 + (@this.hii.GetHashCode(comp) + ((num << 6) + (num >> 2)));
      num = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comp, @this.hih) + ((num << 6) + (num >> 2)));
      return num;
    }

    /// <summary>
    /// Seeds num with the case tag, then runs one mixing step with that case's payload. The seed
    /// term (num &lt;&lt; 6) + (num &gt;&gt; 2) is 0, 64, 128, 192 and 257 for tags 0 to 4 (tag 4:
    /// 256 + 1), so equal payloads under different cases hash differently.
    /// </summary>
    internal static int HashRoleAssignmentsResultLineIdentity(IEqualityComparer comp, Morph.Server.FSLogic.Models.UsersManagementModels.RoleAssignmentsResultLineIdentity @this, Unit unitVar) {
      int num = 0;
      switch (@this.Tag) {
        case 0: // Morph.Server.FSLogic.Models.UsersManagementModels.RoleAssignmentsResultLineIdentity.SystemAccount
        // Any tag outside 1–4 lands in the SystemAccount branch, whose cast succeeds only if the
        // instance really is that case.
        default: {
          var x = (Morph.Server.FSLogic.Models.UsersManagementModels.RoleAssignmentsResultLineIdentity.SystemAccount)@this;
          num = 0;
          return -1640531527 + (x.item.GetHashCode(comp) + ((num << 6) + (num >> 2)));
        }
        case 1: { // Morph.Server.FSLogic.Models.UsersManagementModels.RoleAssignmentsResultLineIdentity.User
          var x = (Morph.Server.FSLogic.Models.UsersManagementModels.RoleAssignmentsResultLineIdentity.User)@this;
          num = 1;
          return -1640531527 + (x.item.GetHashCode(comp) + ((num << 6) + (num >> 2)));
        }
        case 2: { // Morph.Server.FSLogic.Models.UsersManagementModels.RoleAssignmentsResultLineIdentity.UserGroup
          var x = (Morph.Server.FSLogic.Models.UsersManagementModels.RoleAssignmentsResultLineIdentity.UserGroup)@this;
          num = 2;
          return -1640531527 + (x.item.GetHashCode(comp) + ((num << 6) + (num >> 2)));
        }
        case 3: { // Morph.Server.FSLogic.Models.UsersManagementModels.RoleAssignmentsResultLineIdentity.MissingUser
          var x = (Morph.Server.FSLogic.Models.UsersManagementModels.RoleAssignmentsResultLineIdentity.MissingUser)@this;
          num = 3;
          // MissingUser and MissingUserGroup hash their id fields rather than an item field.
          return -1640531527 + (x._userId.GetHashCode(comp) + ((num << 6) + (num >> 2)));
        }
        case 4: { // Morph.Server.FSLogic.Models.UsersManagementModels.RoleAssignmentsResultLineIdentity.MissingUserGroup
          var x = (Morph.Server.FSLogic.Models.UsersManagementModels.RoleAssignmentsResultLineIdentity.MissingUserGroup)@this;
          num = 4;
          return -1640531527 + (x._userGroupId.GetHashCode(comp) + ((num << 6) + (num >> 2)));
        }
      }
    }

    /// <summary>
    /// Tags must match first, so different cases are never equal even when their payloads are; then
    /// the case's single payload is compared with comp. A null obj throws NullReferenceException at
    /// obj._tag.
    /// </summary>
    internal static bool EqualRoleAssignmentsResultLineIdentity(Morph.Server.FSLogic.Models.UsersManagementModels.RoleAssignmentsResultLineIdentity @this, Morph.Server.FSLogic.Models.UsersManagementModels.RoleAssignmentsResultLineIdentity obj, IEqualityComparer comp, Unit unitVar) {
      int num = @this._tag;
      int num2 = obj._tag;
      if (num == num2) {
        switch (@this.Tag) {
          case 0: // Morph.Server.FSLogic.Models.UsersManagementModels.RoleAssignmentsResultLineIdentity.SystemAccount
          default: {
            var x = (Morph.Server.FSLogic.Models.UsersManagementModels.RoleAssignmentsResultLineIdentity.SystemAccount)@this;
            var y = (Morph.Server.FSLogic.Models.UsersManagementModels.RoleAssignmentsResultLineIdentity.SystemAccount)obj;
            return x.item.Equals(y.item, comp);
          }
          case 1: { // Morph.Server.FSLogic.Models.UsersManagementModels.RoleAssignmentsResultLineIdentity.User
            var x = (Morph.Server.FSLogic.Models.UsersManagementModels.RoleAssignmentsResultLineIdentity.User)@this;
            var y = (Morph.Server.FSLogic.Models.UsersManagementModels.RoleAssignmentsResultLineIdentity.User)obj;
            return x.item.Equals(y.item, comp);
          }
          case 2: { // Morph.Server.FSLogic.Models.UsersManagementModels.RoleAssignmentsResultLineIdentity.UserGroup
            var x = (Morph.Server.FSLogic.Models.UsersManagementModels.RoleAssignmentsResultLineIdentity.UserGroup)@this;
            var y = (Morph.Server.FSLogic.Models.UsersManagementModels.RoleAssignmentsResultLineIdentity.UserGroup)obj;
            return x.item.Equals(y.item, comp);
          }
          case 3: { // Morph.Server.FSLogic.Models.UsersManagementModels.RoleAssignmentsResultLineIdentity.MissingUser
            var x = (Morph.Server.FSLogic.Models.UsersManagementModels.RoleAssignmentsResultLineIdentity.MissingUser)@this;
            var y = (Morph.Server.FSLogic.Models.UsersManagementModels.RoleAssignmentsResultLineIdentity.MissingUser)obj;
            return x._userId.Equals(y._userId, comp);
          }
          case 4: { // Morph.Server.FSLogic.Models.UsersManagementModels.RoleAssignmentsResultLineIdentity.MissingUserGroup
            var x = (Morph.Server.FSLogic.Models.UsersManagementModels.RoleAssignmentsResultLineIdentity.MissingUserGroup)@this;
            var y = (Morph.Server.FSLogic.Models.UsersManagementModels.RoleAssignmentsResultLineIdentity.MissingUserGroup)obj;
            return x._userGroupId.Equals(y._userGroupId, comp);
          }
        }
      }
      // Reached only when the two tags differ.
      return false;
    }
  }
}
