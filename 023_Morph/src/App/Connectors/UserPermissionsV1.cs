/*
 * Sets two static session defaults and supplies small F# function objects for permission mapping.
 * SessionDefaults assigns UserPersistableSession.thr one hour and gcw the value 11 in its static
 * constructor. That constructor runs once, before the first use of the class, for example reading
 * InitializationMarker. The PermissionMappers types read fields out of SpaceEffectivePermissions,
 * RoleEntity and dictionary entries, add role ids to a captured HashSet, or drop a bool result to
 * yield unit.
 */
using System;
using System.Collections.Generic;

namespace App.Connectors {
    internal static class SessionDefaults {
        [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
        internal static int InitializationMarker = 0;

        static SessionDefaults() {
            global::Morph.Server.FSLogic.Models.UserPersistableSession.thr = global::System.TimeSpan.FromHours(1.0);
            global::Morph.Server.FSLogic.Models.UserPersistableSession.gcw = 11;
        }
    }

    internal static class PermissionMappers
    {
        [Serializable]
        [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto, CharSet = global::System.Runtime.InteropServices.CharSet.Auto)]
        [global::System.Runtime.CompilerServices.SpecialName]
        [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
        internal static class SpaceNameSelector
        {
            /// <summary>
            /// This is a static method, not a function object. It returns the entry's
            /// spaceNameNormalized field as it stands.
            /// </summary>
            internal static string Invoke(global::Morph.Server.FSLogic.Models.UserPermissions.SpaceEffectivePermissions x)
            {
                return x.spaceNameNormalized;
            }
        }

        [Serializable]
        internal sealed class HashSetAdder : global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Server.FSLogic.Models.RoleId, bool> {
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public HashSet<global::Morph.Server.FSLogic.Models.RoleId> objectArg;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal HashSetAdder(HashSet<global::Morph.Server.FSLogic.Models.RoleId> objectArg) {
                this.objectArg = objectArg;
            }

            /// <summary>
            /// Returns HashSet.Add's result: true for a new role id, and false for a duplicate,
            /// which leaves the set unchanged. The set is the caller's own instance, so every call
            /// changes it.
            /// </summary>
            public override bool Invoke(global::Morph.Server.FSLogic.Models.RoleId item) {
                return objectArg.Add(item);
            }
        }

        [Serializable]
        internal sealed class DiscardResult : global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Server.FSLogic.Models.RoleId, global::Microsoft.FSharp.Core.Unit> {
            [global::System.Diagnostics.DebuggerBrowsableAttribute(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Server.FSLogic.Models.RoleId, bool> func1;

            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal DiscardResult(global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Server.FSLogic.Models.RoleId, bool> func1) {
                this.func1 = func1;
            }

            public override global::Microsoft.FSharp.Core.Unit Invoke(global::Morph.Server.FSLogic.Models.RoleId x) {
                // Runs the wrapped function for its side effect and then returns null, the F# unit
                // value. The bool is dropped, so the caller cannot tell a new id from a duplicate.
                bool a = func1.Invoke(x);
                return null;
            }
        }

        [Serializable]
        internal sealed class RoleEntityToId : global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Server.FSLogic.Models.IdentitiesEntities.RoleEntity, global::Morph.Server.FSLogic.Models.RoleId> {
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal RoleEntityToId() { }

            public override global::Morph.Server.FSLogic.Models.RoleId Invoke(global::Morph.Server.FSLogic.Models.IdentitiesEntities.RoleEntity x) {
                return x.fyb;
            }

            internal static readonly global::App.Connectors.PermissionMappers.RoleEntityToId Shared = new RoleEntityToId();
        }

        [Serializable]
        internal sealed class AssignedRolesSelector : global::Microsoft.FSharp.Core.FSharpFunc<global::Morph.Server.FSLogic.Models.UserPermissions.SpaceEffectivePermissions, global::Morph.Server.FSLogic.Models.IdentitiesEntities.RoleEntity[]> {
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal AssignedRolesSelector() { }

            public override global::Morph.Server.FSLogic.Models.IdentitiesEntities.RoleEntity[] Invoke(global::Morph.Server.FSLogic.Models.UserPermissions.SpaceEffectivePermissions x) {
                // Returns the entry's own array reference, so changes made through the result show
                // up in the entry.
                return x.assignedRoles;
            }

            internal static readonly global::App.Connectors.PermissionMappers.AssignedRolesSelector Shared = new AssignedRolesSelector();
        }

        [Serializable]
        internal sealed class ExplicitAclSelector : global::Microsoft.FSharp.Core.FSharpFunc<global::System.Collections.Generic.KeyValuePair<string, global::Morph.Server.FSLogic.Models.UserPermissions.SpaceEffectivePermissions>, bool> {
            [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
            internal ExplicitAclSelector() { }

            public override bool Invoke(global::System.Collections.Generic.KeyValuePair<string, global::Morph.Server.FSLogic.Models.UserPermissions.SpaceEffectivePermissions> x) {
                // Tests only the value's explicitlyPresentInAcl flag. The string key of the pair
                // plays no part.
                return x.Value.explicitlyPresentInAcl;
            }

            internal static readonly global::App.Connectors.PermissionMappers.ExplicitAclSelector Shared = new ExplicitAclSelector();
        }
    }
}
