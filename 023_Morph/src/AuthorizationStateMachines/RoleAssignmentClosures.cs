/*
 * Selects role assignments whose State equals EntityState.Verified, either one at a time through a
 * stateless filter or lazily across groups. GroupedRoleIdSequence walks each item of @this.Items
 * and, inside it, that item's RoleAssignments, yielding the RoleId of each verified assignment in
 * order. The walk can be suspended after each id, because it keeps its position in two enumerators
 * and an integer state. Enumerators are disposed as the walk leaves them, or by Close if
 * enumeration stops early.
 */
using System;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.UserPermissions;
using Morph.Server.FSLogic.Models.Users;

namespace AuthorizationStateMachines
{
    internal static partial class RoleAssignmentClosures
    {
        internal sealed class ActiveRoleAssignmentFilter : FSharpFunc<RoleAssignmentsEntity, bool>
        {
            internal ActiveRoleAssignmentFilter()
            {
            }

            public override bool Invoke(RoleAssignmentsEntity assignment)
            {
                EntityState state = assignment.State;
                // Only Verified passes; the value is compared with F# generic equality, and every
                // other state is filtered out.
                return state.Equals(EntityState.Verified, LanguagePrimitives.GenericEqualityComparer);
            }

            /// <summary>
            /// Holds no state, so one shared instance serves every caller.
            /// </summary>
            internal static readonly ActiveRoleAssignmentFilter Instance = new ActiveRoleAssignmentFilter();
        }

        internal sealed partial class GroupedRoleIdSequence : GeneratedSequenceBase<RoleId>
        {
            public UserRolesAndGroupRolesGroupedAssignments @this;
            public IEnumerator<UserRolesAndGroupRolesGroupedAssignmentsItems> @enum;
            /// <summary>
            /// Enumerator over the current group's RoleAssignments; it is open only while state is
            /// 2 or 3.
            /// </summary>
            public IEnumerator<RoleAssignmentsEntity> enum0;
            /// <summary>
            /// Resume point: 0 not started, 1 outer enumerator open with no inner one, 2 inner
            /// enumerator just opened, 3 just yielded from the inner enumerator, 4 finished.
            /// </summary>
            public int state;
            public RoleId current;

            /// <summary>
            /// Each call returns 1 with current set to the next verified RoleId, or 0 once
            /// everything is consumed. Example: groups [r1 Verified, r2 Pending] and [r3 Verified]
            /// give r1 on the first call, r3 on the second, then 0.
            /// </summary>
            public override int GenerateNext(ref IEnumerable<RoleId> next)
            {
                switch (state)
                {
                    case 0:
                        IEnumerable<UserRolesAndGroupRolesGroupedAssignmentsItems> groups = @this.Items;
                        @enum = groups.GetEnumerator();
                        state = 1;
                        break;
                    case 1:
                        // State 1 on entry is treated as exhausted, so the outer enumerator is
                        // disposed and the sequence ends.
                        return Finish();
                    case 2:
                        // Entering in state 2 drops the current group's enumerator and moves on to
                        // the next group.
                        CloseAssignments();
                        break;
                    case 4:
                        current = null;
                        return 0;
                }

                while (true)
                {
                    // State 3 has no switch case and lands here, resuming the inner enumerator
                    // just after the id yielded last time.
                    if (state == 2 || state == 3)
                    {
                        while (enum0.MoveNext())
                        {
                            RoleAssignmentsEntity assignment = enum0.Current;
                            if (assignment.State.Equals(EntityState.Verified, LanguagePrimitives.GenericEqualityComparer))
                            {
                                // State 3 marks that enum0 is still open, so the next call
                                // continues within the same group.
                                state = 3;
                                current = assignment.RoleId;
                                return 1;
                            }
                        }
                        // The group is exhausted, so its enumerator is disposed before the outer
                        // one advances.
                        CloseAssignments();
                    }

                    if (!@enum.MoveNext())
                    {
                        return Finish();
                    }

                    IEnumerable<RoleAssignmentsEntity> assignments = @enum.Current.RoleAssignments;
                    enum0 = assignments.GetEnumerator();
                    // A group with no assignments is closed on the next pass of the loop, and the
                    // following group is tried.
                    state = 2;
                }
            }

            private void CloseAssignments()
            {
                state = 1;
                enum0?.Dispose();
                enum0 = null;
            }

            private int Finish()
            {
                state = 4;
                @enum?.Dispose();
                @enum = null;
                current = null;
                return 0;
            }

            /// <summary>
            /// Disposes whichever enumerators are still open, inner first, and ends in state 4. If
            /// a Dispose throws, the loop runs again from the already updated state, and the
            /// exception is rethrown once cleanup finishes.
            /// </summary>
            public override void Close()
            {
                Exception error = null;
                while (state != 4)
                {
                    try
                    {
                        if (state == 2 || state == 3)
                        {
                            // The state moves before Dispose, so a Dispose that throws is not
                            // repeated on the next pass.
                            state = 1;
                            enum0?.Dispose();
                        }
                        if (state == 1)
                        {
                            state = 4;
                            @enum?.Dispose();
                        }
                        state = 4;
                        current = null;
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                }
                if (error != null)
                {
                    throw error;
                }
            }

            public override bool CheckClose
            {
                get
                {
                    // True only while enumerators may be open, meaning Close still has work to do.
                    return state != 0 && state != 4;
                }
            }

            public override RoleId LastGenerated
            {
                get
                {
                    return current;
                }
            }

            public override IEnumerator<RoleId> GetFreshEnumerator()
            {
                // A new instance over the same @this with state 0, so each enumeration runs its
                // own walk.
                return new GroupedRoleIdSequence(@this, null, null, 0, null);
            }
        }
    }
}
