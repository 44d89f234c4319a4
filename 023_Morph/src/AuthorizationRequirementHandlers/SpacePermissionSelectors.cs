/*
 * Gives F# code small function objects for reading and collecting parts of space effective
 * permissions. Their signatures chain. A filter keeps entries of a string-keyed permissions map
 * that are explicitly present in the ACL. One selector takes a permission's assigned roles and
 * another takes each role's id. Ids are then added to a captured HashSet, which keeps only one
 * copy of each. The stateless selectors and the filter are each shared through a static Instance
 * set in their static constructors. A separate static method returns a permission's normalized
 * space name.
 */
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using Morph.Server.FSLogic.Models.UserPermissions;

using System;
using System.Collections.Generic;

namespace AuthorizationRequirementHandlers {
  static class SpacePermissionSelectors {
    [System.Serializable]
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
    [System.Runtime.CompilerServices.SpecialName]
    [Microsoft.FSharp.Core.CompilationMappingAttribute(Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
    internal static class SpaceNameSelector {
      /// <summary>
      /// A plain static method rather than a function object, so callers invoke it directly to get
      /// the normalized space name.
      /// </summary>
      internal static string Invoke(Morph.Server.FSLogic.Models.UserPermissions.SpaceEffectivePermissions x) {
        return x.spaceNameNormalized;
      }
    }

    [System.Serializable]
    internal sealed class RoleIdAdder : FSharpFunc<Morph.Server.FSLogic.Models.RoleId, bool> {
      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      public HashSet<Morph.Server.FSLogic.Models.RoleId> roleIds;

      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal RoleIdAdder(HashSet<Morph.Server.FSLogic.Models.RoleId> roleIds) {
        this.roleIds = roleIds;
      }

      public override bool Invoke(Morph.Server.FSLogic.Models.RoleId roleId) {
        // HashSet.Add returns true when the id is new and false when an equal id is already
        // present. Adding the same id twice yields true, then false, and the set still holds one
        // entry.
        return roleIds.Add(roleId);
      }
    }

    [Serializable]
    internal sealed class RoleIdAddAction : FSharpFunc<Morph.Server.FSLogic.Models.RoleId, Unit> {
      [System.Diagnostics.DebuggerBrowsableAttribute(System.Diagnostics.DebuggerBrowsableState.Never)]
      public FSharpFunc<Morph.Server.FSLogic.Models.RoleId, bool> addRoleId;

      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal RoleIdAddAction(FSharpFunc<Morph.Server.FSLogic.Models.RoleId, bool> addRoleId) {
        this.addRoleId = addRoleId;
      }

      public override Unit Invoke(Morph.Server.FSLogic.Models.RoleId x) {
        // The added/duplicate flag is dropped so the adder can be used where a unit-returning
        // action is expected. Duplicates are therefore ignored without notice.
        bool added = this.addRoleId.Invoke(x);
        return null;
      }
    }

    [Serializable]
    internal sealed class RoleIdSelector : FSharpFunc<Morph.Server.FSLogic.Models.RoleEntity, Morph.Server.FSLogic.Models.RoleId> {
      internal static readonly SpacePermissionSelectors.RoleIdSelector Instance;

      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal RoleIdSelector() {
      }

      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      public override Morph.Server.FSLogic.Models.RoleId Invoke(Morph.Server.FSLogic.Models.RoleEntity x) {
        // Maps a role entity to its id as stored in the dap field.
        return x.dap;
      }

      static RoleIdSelector() {
        SpacePermissionSelectors.RoleIdSelector.Instance = new SpacePermissionSelectors.RoleIdSelector();
      }
    }

    [Serializable]
    internal sealed class AssignedRolesSelector : FSharpFunc<SpaceEffectivePermissions, Morph.Server.FSLogic.Models.RoleEntity[]> {
      internal static readonly SpacePermissionSelectors.AssignedRolesSelector Instance;

      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal AssignedRolesSelector() {
      }

      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      public override Morph.Server.FSLogic.Models.RoleEntity[] Invoke(SpaceEffectivePermissions x) {
        return x.assignedRoles;
      }

      static AssignedRolesSelector() {
        SpacePermissionSelectors.AssignedRolesSelector.Instance = new SpacePermissionSelectors.AssignedRolesSelector();
      }
    }

    [Serializable]
    internal sealed class ExplicitAclEntryFilter : FSharpFunc<KeyValuePair<string, SpaceEffectivePermissions>, bool> {
      internal static readonly SpacePermissionSelectors.ExplicitAclEntryFilter Instance;

      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      internal ExplicitAclEntryFilter() {
      }

      [System.Diagnostics.DebuggerNonUserCodeAttribute]
      public override bool Invoke(KeyValuePair<string, SpaceEffectivePermissions> x) {
        // Decides on the value alone and ignores the key. Only permissions marked as explicitly
        // present in the ACL pass.
        return x.Value.explicitlyPresentInAcl;
      }

      static ExplicitAclEntryFilter() {
        SpacePermissionSelectors.ExplicitAclEntryFilter.Instance = new SpacePermissionSelectors.ExplicitAclEntryFilter();
      }
    }
  }
}
