/*
 * Provides small F# function values over a space's effective permissions. They read the normalized
 * space name, the assigned roles and, for a keyed entry, the explicit-ACL flag; one maps a role
 * entity to its id and one adds role ids to a set. Their types line up, so roles taken from
 * SpaceEffectivePermissions can go through RoleEntityToId into RoleIdAdder. RoleIdPredicateDiscard
 * wraps such a function so it fits where one returning unit is needed. The stateless selectors
 * each keep one static instance, while the two role-id classes carry the set or function passed to
 * their constructor.
 */
using System;
using System.Diagnostics;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.UserPermissions;
using System.Collections.Generic;

namespace FunctionAdapters
{
    static class PermissionMapping
    {
        [Serializable]
        [CompilationMapping(SourceConstructFlags.Closure)]
        internal static class SpaceNameSelector
        {
            /// <summary>
            /// This is a plain static method rather than a function object, and it returns the
            /// stored field with no further normalizing here.
            /// </summary>
            internal static string Invoke(SpaceEffectivePermissions x)
            {
                return x.spaceNameNormalized;
            }
        }

        [Serializable]
        internal sealed class RoleIdAdder : FSharpFunc<RoleId, bool>
        {
            /// <summary>
            /// The set is the caller's own, held by reference, so ids added here are visible to
            /// whoever passed it in.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public HashSet<RoleId> objectArg;

            [DebuggerNonUserCode]
            internal RoleIdAdder(HashSet<RoleId> objectArg)
            {
                this.objectArg = objectArg;
            }

            public override bool Invoke(RoleId roleId)
            {
                // The result follows HashSet.Add: true for a new id and false for a duplicate. For
                // example, adding the same id twice gives true, then false, and leaves one entry.
                return objectArg.Add(roleId);
            }
        }

        [Serializable]
        internal sealed class RoleIdPredicateDiscard : FSharpFunc<RoleId, Unit>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<RoleId, bool> func1;

            [DebuggerNonUserCode]
            internal RoleIdPredicateDiscard(FSharpFunc<RoleId, bool> func1)
            {
                this.func1 = func1;
            }

            /// <summary>
            /// Runs the wrapped function only for its effect and drops its bool. The null returned
            /// is how F# represents unit, not a missing result.
            /// </summary>
            public override Unit Invoke(RoleId roleId)
            {
                func1.Invoke(roleId);
                return null;
            }
        }

        [Serializable]
        internal sealed class RoleEntityToId : FSharpFunc<RoleEntity, RoleId>
        {
            internal static readonly RoleEntityToId SelectRoleId;
            
            [DebuggerNonUserCode]
            internal RoleEntityToId()
            {
            }

            public override RoleId Invoke(RoleEntity x)
            {
                return x.id;
            }

            static RoleEntityToId()
            {
                SelectRoleId = new RoleEntityToId();
            }
        }

        [Serializable]
        internal sealed class AssignedRolesSelector : FSharpFunc<SpaceEffectivePermissions, RoleEntity[]>
        {
            internal static readonly AssignedRolesSelector SelectAssignedRoles;
            
            [DebuggerNonUserCode]
            internal AssignedRolesSelector()
            {
            }

            public override RoleEntity[] Invoke(SpaceEffectivePermissions x)
            {
                // Returns the array object itself, so a change made through the result also shows
                // in the permissions object.
                return x.assignedRoles;
            }

            static AssignedRolesSelector()
            {
                SelectAssignedRoles = new AssignedRolesSelector();
            }
        }

        [Serializable]
        internal sealed class ExplicitAclPresenceSelector : FSharpFunc<KeyValuePair<string, SpaceEffectivePermissions>, bool>
        {
            internal static readonly ExplicitAclPresenceSelector HasExplicitAcl;
            
            [DebuggerNonUserCode]
            internal ExplicitAclPresenceSelector()
            {
            }

            public override bool Invoke(KeyValuePair<string, SpaceEffectivePermissions> pair)
            {
                // Only the entry's value is read; the string key does not affect the flag.
                return pair.Value.explicitlyPresentInAcl;
            }

            static ExplicitAclPresenceSelector()
            {
                HasExplicitAcl = new ExplicitAclPresenceSelector();
            }
        }
    }
}
