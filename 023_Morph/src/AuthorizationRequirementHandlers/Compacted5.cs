/*
 * Defines F# function values as FSharpFunc subclasses, grouped into static classes by the data
 * they handle: database rows, role and user identifiers, strings, licensing, webhook bindings and
 * authorization results. Each function does its work in Invoke, which callers reach through the
 * FSharpFunc base type. Functions that need outside data keep it in a public field, set either by
 * their constructor or directly by the code that creates them, and that field must be filled
 * before Invoke runs. Functions with no captured data expose one shared static Instance instead of
 * being constructed per use. EndpointNormalizingSequence is a resumable state machine that yields
 * a normalized form of each excluded endpoint id, one per step.
 */
namespace AuthorizationRequirementHandlers
{
    /// <summary>
    /// Functions that turn role-table rows into RoleEntity values and role identifiers into
    /// strings, each delegating the real work to RoleMapper or to the model types.
    /// </summary>
    internal static class RoleMappingFunctions
    {
        /// <summary>
        /// Maps one SqlEntity row to a RoleEntity using the key captured at construction, so a
        /// sequence of rows can be mapped with a single key.
        /// </summary>
        [System.Serializable()]
        internal sealed class RoleEntityMapperOne : Microsoft.FSharp.Core.FSharpFunc<FSharp.Data.Sql.Common.SqlEntity,Morph.Server.FSLogic.Models.RoleEntity>
        {
            /// <summary>
            /// Passed unchanged to every mapEntity call; one instance uses the same array for all
            /// rows it maps.
            /// </summary>
            public byte[] key;
            [System.Diagnostics.DebuggerNonUserCode()]
            internal RoleEntityMapperOne(byte[] key)
            {
                this.key = key;
            }
            /// <summary>
            /// Holds no state besides key, so calling it repeatedly on different rows gives
            /// independent results that depend only on key and the row.
            /// </summary>
            public override Morph.Server.FSLogic.Models.RoleEntity Invoke(FSharp.Data.Sql.Common.SqlEntity entity)
            {
                return Morph.Server.FSLogic.DbAccess.IdentitiesDb.RoleMapper.mapEntity(key, entity);
            }
        }
        /// <summary>
        /// Behaves exactly like RoleEntityMapperOne: captures a key and forwards each row with it
        /// to RoleMapper.mapEntity.
        /// </summary>
        [System.Serializable()]
        internal sealed class RoleEntityMapperTwo : Microsoft.FSharp.Core.FSharpFunc<FSharp.Data.Sql.Common.SqlEntity,Morph.Server.FSLogic.Models.RoleEntity>
        {
            public byte[] key;
            [System.Diagnostics.DebuggerNonUserCode()]
            internal RoleEntityMapperTwo(byte[] key)
            {
                this.key = key;
            }
            public override Morph.Server.FSLogic.Models.RoleEntity Invoke(FSharp.Data.Sql.Common.SqlEntity entity)
            {
                return Morph.Server.FSLogic.DbAccess.IdentitiesDb.RoleMapper.mapEntity(key, entity);
            }
        }
        /// <summary>
        /// Same shape as RoleEntityMapperOne: the captured key is forwarded with each row to
        /// RoleMapper.mapEntity.
        /// </summary>
        [System.Serializable()]
        internal sealed class RoleEntityMapperThree : Microsoft.FSharp.Core.FSharpFunc<FSharp.Data.Sql.Common.SqlEntity,Morph.Server.FSLogic.Models.RoleEntity>
        {
            public byte[] key;
            [System.Diagnostics.DebuggerNonUserCode()]
            internal RoleEntityMapperThree(byte[] key)
            {
                this.key = key;
            }
            public override Morph.Server.FSLogic.Models.RoleEntity Invoke(FSharp.Data.Sql.Common.SqlEntity entity)
            {
                return Morph.Server.FSLogic.DbAccess.IdentitiesDb.RoleMapper.mapEntity(key, entity);
            }
        }
        /// <summary>
        /// Same shape as RoleEntityMapperOne, with its own captured key forwarded to
        /// RoleMapper.mapEntity.
        /// </summary>
        [System.Serializable()]
        internal sealed class RoleEntityMapperFour : Microsoft.FSharp.Core.FSharpFunc<FSharp.Data.Sql.Common.SqlEntity,Morph.Server.FSLogic.Models.RoleEntity>
        {
            public byte[] key;
            [System.Diagnostics.DebuggerNonUserCode()]
            internal RoleEntityMapperFour(byte[] key)
            {
                this.key = key;
            }
            public override Morph.Server.FSLogic.Models.RoleEntity Invoke(FSharp.Data.Sql.Common.SqlEntity entity)
            {
                return Morph.Server.FSLogic.DbAccess.IdentitiesDb.RoleMapper.mapEntity(key, entity);
            }
        }
        /// <summary>
        /// Same shape as RoleEntityMapperOne, with its own captured key forwarded to
        /// RoleMapper.mapEntity.
        /// </summary>
        [System.Serializable()]
        internal sealed class RoleEntityMapperFive : Microsoft.FSharp.Core.FSharpFunc<FSharp.Data.Sql.Common.SqlEntity,Morph.Server.FSLogic.Models.RoleEntity>
        {
            public byte[] key;
            [System.Diagnostics.DebuggerNonUserCode()]
            internal RoleEntityMapperFive(byte[] key)
            {
                this.key = key;
            }
            public override Morph.Server.FSLogic.Models.RoleEntity Invoke(FSharp.Data.Sql.Common.SqlEntity entity)
            {
                return Morph.Server.FSLogic.DbAccess.IdentitiesDb.RoleMapper.mapEntity(key, entity);
            }
        }
        /// <summary>
        /// Entity-to-entity step that hands each row and the captured signatureKey to
        /// RoleMapper.failIfSignatureMismatch; its output takes the row's place in whatever
        /// pipeline applies it.
        /// </summary>
        [System.Serializable()]
        internal sealed class FailIfSignatureMismatchFunction : Microsoft.FSharp.Core.FSharpFunc<FSharp.Data.Sql.Common.SqlEntity,FSharp.Data.Sql.Common.SqlEntity>
        {
            /// <summary>
            /// Passed unchanged to every check; the same array is used for all rows this instance
            /// processes.
            /// </summary>
            public byte[] signatureKey;
            [System.Diagnostics.DebuggerNonUserCode()]
            internal FailIfSignatureMismatchFunction(byte[] signatureKey)
            {
                this.signatureKey = signatureKey;
            }
            /// <summary>
            /// Returns whatever failIfSignatureMismatch returns for the row, so any exception it
            /// raises ends the enumeration or mapping that called Invoke.
            /// </summary>
            public override FSharp.Data.Sql.Common.SqlEntity Invoke(FSharp.Data.Sql.Common.SqlEntity entity)
            {
                return Morph.Server.FSLogic.DbAccess.IdentitiesDb.RoleMapper.failIfSignatureMismatch(signatureKey, entity);
            }
        }
        /// <summary>
        /// Renders a RoleId as text by calling ToString on its _id value.
        /// </summary>
        [System.Serializable()]
        internal sealed class RoleIdToStringFunctionOne : Microsoft.FSharp.Core.FSharpFunc<Morph.Server.FSLogic.Models.RoleId,string>
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            internal RoleIdToStringFunctionOne()
            {
            }
            public override string Invoke(Morph.Server.FSLogic.Models.RoleId x)
            {
                // The cast to object means ToString is called on _id as an object, giving that
                // value's own ToString output; a null x would throw NullReferenceException before
                // that point.
                return ((object)x._id).ToString();
            }
            /// <summary>
            /// Keeps no state, so one shared instance serves every caller.
            /// </summary>
            internal static readonly RoleMappingFunctions.RoleIdToStringFunctionOne Instance = new RoleMappingFunctions.RoleIdToStringFunctionOne();
        }
        /// <summary>
        /// Behaves exactly like RoleIdToStringFunctionOne: ToString of the RoleId's _id.
        /// </summary>
        [System.Serializable()]
        internal sealed class RoleIdToStringFunctionTwo : Microsoft.FSharp.Core.FSharpFunc<Morph.Server.FSLogic.Models.RoleId,string>
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            internal RoleIdToStringFunctionTwo()
            {
            }
            public override string Invoke(Morph.Server.FSLogic.Models.RoleId x)
            {
                return ((object)x._id).ToString();
            }
            internal static readonly RoleMappingFunctions.RoleIdToStringFunctionTwo Instance = new RoleMappingFunctions.RoleIdToStringFunctionTwo();
        }
        /// <summary>
        /// Converts a RoleKind to the string form produced by its AsDbString method.
        /// </summary>
        [System.Serializable()]
        internal sealed class RoleKindToDbStringFunction : Microsoft.FSharp.Core.FSharpFunc<Morph.Server.FSLogic.Models.RoleKind,string>
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            internal RoleKindToDbStringFunction()
            {
            }
            public override string Invoke(Morph.Server.FSLogic.Models.RoleKind x)
            {
                // Output depends only on x, so the shared Instance can be reused across threads
                // and calls.
                return x.AsDbString();
            }
            internal static readonly RoleMappingFunctions.RoleKindToDbStringFunction Instance = new RoleMappingFunctions.RoleKindToDbStringFunction();
        }
    }
}

namespace AuthorizationRequirementHandlers
{
    /// <summary>
    /// Functions used when collecting user and group ids, grouping role assignments, ordering them
    /// by date and parsing ids from text.
    /// </summary>
    internal static class UserIdentityFunctions
    {
        /// <summary>
        /// Adds each UserGroupId it receives to a set supplied by the creator, which lets a
        /// sequence of ids fill one set.
        /// </summary>
        [System.Serializable()]
        internal sealed class UserGroupIdAddToSetFunction : Microsoft.FSharp.Core.FSharpFunc<Morph.Server.FSLogic.Models.UserGroupId,bool>
        {
            /// <summary>
            /// Set owned by the creating code; Invoke changes it in place, so the creator sees
            /// every added id after the calls.
            /// </summary>
            public System.Collections.Generic.HashSet<Morph.Server.FSLogic.Models.UserGroupId> userGroupIds;
            [System.Diagnostics.DebuggerNonUserCode()]
            internal UserGroupIdAddToSetFunction(System.Collections.Generic.HashSet<Morph.Server.FSLogic.Models.UserGroupId> userGroupIds)
            {
                this.userGroupIds = userGroupIds;
            }
            public override bool Invoke(Morph.Server.FSLogic.Models.UserGroupId userGroupId)
            {
                // HashSet.Add returns true for a new id and false for one already present; passing
                // the same id twice gives true, then false, and the set still holds one copy.
                return userGroupIds.Add(userGroupId);
            }
        }
        /// <summary>
        /// Adds each UserId it receives to the creator's set, in the same way as
        /// UserGroupIdAddToSetFunction.
        /// </summary>
        [System.Serializable()]
        internal sealed class UserIdAddToSetFunction : Microsoft.FSharp.Core.FSharpFunc<Morph.Server.FSLogic.Models.UserId,bool>
        {
            public System.Collections.Generic.HashSet<Morph.Server.FSLogic.Models.UserId> userIds;
            [System.Diagnostics.DebuggerNonUserCode()]
            internal UserIdAddToSetFunction(System.Collections.Generic.HashSet<Morph.Server.FSLogic.Models.UserId> userIds)
            {
                this.userIds = userIds;
            }
            public override bool Invoke(Morph.Server.FSLogic.Models.UserId userId)
            {
                // Returns true only the first time a given UserId is added to this set; later
                // duplicates return false and leave the set unchanged.
                return userIds.Add(userId);
            }
        }
        /// <summary>
        /// Two-argument comparison of GroupedRoleAssignment values by their dvu date that puts the
        /// later date first.
        /// </summary>
        [System.Serializable()]
        internal sealed class GroupedRoleAssignmentDateComparer : Microsoft.FSharp.Core.OptimizedClosures.FSharpFunc<Morph.Server.FSLogic.Models.Users.GroupedRoleAssignment,Morph.Server.FSLogic.Models.Users.GroupedRoleAssignment,int>
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            internal GroupedRoleAssignmentDateComparer()
            {
            }
            public override int Invoke(Morph.Server.FSLogic.Models.Users.GroupedRoleAssignment a, Morph.Server.FSLogic.Models.Users.GroupedRoleAssignment b)
            {
                // If a.dvu is later than b.dvu, for example the 10th against the 5th, the result
                // is -1 and a sorts ahead; an earlier or equal a.dvu gives 1, so equal dates never
                // return 0.
                if(System.DateTime.Compare(a.dvu, b.dvu) > 0)
                {
                    return -1;
                }
                return 1;
            }
            /// <summary>
            /// Keeps no state, so one shared comparer is reused everywhere.
            /// </summary>
            internal static readonly UserIdentityFunctions.GroupedRoleAssignmentDateComparer Instance = new UserIdentityFunctions.GroupedRoleAssignmentDateComparer();
        }
        /// <summary>
        /// Turns one dictionary entry of a RoleIdentity and its assignment rows into a
        /// GroupedRoleAssignment tagged with a fixed scope.
        /// </summary>
        [System.Serializable()]
        internal sealed class GroupRoleAssignmentsFunction : Microsoft.FSharp.Core.FSharpFunc<System.Collections.Generic.KeyValuePair<Morph.Server.FSLogic.Models.RoleIdentity,System.Collections.Generic.List<Morph.Server.FSLogic.Models.Users.RoleAssignmentsEntity>>,Morph.Server.FSLogic.Models.Users.GroupedRoleAssignment>
        {
            /// <summary>
            /// Scope set at construction and written into every GroupedRoleAssignment this instance
            /// builds, whatever the entry's rows contain.
            /// </summary>
            public Morph.Server.FSLogic.Models.RoleScope expectedRoleScope;
            [System.Diagnostics.DebuggerNonUserCode()]
            internal GroupRoleAssignmentsFunction(Morph.Server.FSLogic.Models.RoleScope expectedRoleScope)
            {
                this.expectedRoleScope = expectedRoleScope;
            }
            public override Morph.Server.FSLogic.Models.Users.GroupedRoleAssignment Invoke(System.Collections.Generic.KeyValuePair<Morph.Server.FSLogic.Models.RoleIdentity,System.Collections.Generic.List<Morph.Server.FSLogic.Models.Users.RoleAssignmentsEntity>> x)
            {
                // ToArray copies the list, so later changes to it do not reach the result; the
                // date comes from the first row only, and an empty list makes x.Value[0] throw
                // ArgumentOutOfRangeException.
                return new Morph.Server.FSLogic.Models.Users.GroupedRoleAssignment(x.Key, expectedRoleScope, x.Value.ToArray(), x.Value[0].firstlyAssignedOn);
            }
        }
        /// <summary>
        /// Turns one dictionary entry of a RoleScope and its assignment rows into a
        /// UserRolesAndGroupRolesGroupedAssignmentsItems.
        /// </summary>
        [System.Serializable()]
        internal sealed class RoleAssignmentsToGroupedItemsFunction : Microsoft.FSharp.Core.FSharpFunc<System.Collections.Generic.KeyValuePair<Morph.Server.FSLogic.Models.RoleScope,System.Collections.Generic.List<Morph.Server.FSLogic.Models.Users.RoleAssignmentsEntity>>,Morph.Server.FSLogic.Models.Users.UserRolesAndGroupRolesGroupedAssignmentsItems>
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            internal RoleAssignmentsToGroupedItemsFunction()
            {
            }
            public override Morph.Server.FSLogic.Models.Users.UserRolesAndGroupRolesGroupedAssignmentsItems Invoke(System.Collections.Generic.KeyValuePair<Morph.Server.FSLogic.Models.RoleScope,System.Collections.Generic.List<Morph.Server.FSLogic.Models.Users.RoleAssignmentsEntity>> x)
            {
                // The key becomes the scope and the rows are copied into an array in list order;
                // an empty list gives an empty array rather than an error.
                return new Morph.Server.FSLogic.Models.Users.UserRolesAndGroupRolesGroupedAssignmentsItems(x.Key, x.Value.ToArray());
            }
            internal static readonly UserIdentityFunctions.RoleAssignmentsToGroupedItemsFunction Instance = new UserIdentityFunctions.RoleAssignmentsToGroupedItemsFunction();
        }
        /// <summary>
        /// Parses text into a UserId through UserId.FromString, so a string sequence can be mapped
        /// to ids.
        /// </summary>
        [System.Serializable()]
        internal sealed class UserIdFromStringFunction : Microsoft.FSharp.Core.FSharpFunc<string,Morph.Server.FSLogic.Models.UserId>
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            internal UserIdFromStringFunction()
            {
            }
            public override Morph.Server.FSLogic.Models.UserId Invoke(string text)
            {
                // Any exception FromString raises for bad text passes straight back to the caller
                // of Invoke.
                return Morph.Server.FSLogic.Models.UserId.FromString(text);
            }
            internal static readonly UserIdentityFunctions.UserIdFromStringFunction Instance = new UserIdentityFunctions.UserIdFromStringFunction();
        }
        /// <summary>
        /// Parses text into a UserGroupId through UserGroupId.FromString.
        /// </summary>
        [System.Serializable()]
        internal sealed class UserGroupIdFromStringFunction : Microsoft.FSharp.Core.FSharpFunc<string,Morph.Server.FSLogic.Models.UserGroupId>
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            internal UserGroupIdFromStringFunction()
            {
            }
            public override Morph.Server.FSLogic.Models.UserGroupId Invoke(string text)
            {
                return Morph.Server.FSLogic.Models.UserGroupId.FromString(text);
            }
            internal static readonly UserIdentityFunctions.UserGroupIdFromStringFunction Instance = new UserIdentityFunctions.UserGroupIdFromStringFunction();
        }
    }
}

namespace AuthorizationRequirementHandlers
{
    /// <summary>
    /// String helper functions.
    /// </summary>
    internal static class StringFunctions
    {
        /// <summary>
        /// Splits a string on commas with no trimming and no removal of empty parts.
        /// </summary>
        [System.Serializable()]
        internal sealed class CommaSplitFunction : Microsoft.FSharp.Core.FSharpFunc<string,string[]>
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            internal CommaSplitFunction()
            {
            }
            public override string[] Invoke(string x)
            {
                // "a,,b" gives three parts: "a", "" and "b"; "" gives one empty part; a string
                // with no comma comes back as a one-element array; a null x throws
                // NullReferenceException.
                return x.Split(new char[]
                    {
                        ','
                    });
            }
            internal static readonly StringFunctions.CommaSplitFunction Instance = new StringFunctions.CommaSplitFunction();
        }
    }
}

namespace AuthorizationRequirementHandlers
{
    /// <summary>
    /// Key projection for pairs whose key is an int.
    /// </summary>
    internal static class PairFunctions
    {
        /// <summary>
        /// Returns the int key of a KeyValuePair and drops the string value, for example 7 from (7,
        /// "x").
        /// </summary>
        [System.Serializable()]
        internal sealed class IntKeyFromPairFunctionOne : Microsoft.FSharp.Core.FSharpFunc<System.Collections.Generic.KeyValuePair<int,string>,int>
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            internal IntKeyFromPairFunctionOne()
            {
            }
            public override int Invoke(System.Collections.Generic.KeyValuePair<int,string> item)
            {
                return item.Key;
            }
            internal static readonly PairFunctions.IntKeyFromPairFunctionOne Instance = new PairFunctions.IntKeyFromPairFunctionOne();
        }
    }
}

namespace AuthorizationRequirementHandlers
{
    internal static class CustomApiServerDbContinuations
    {
        [System.Serializable()]
        internal sealed class UnitAwaiterContinuationOne : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit,Ply.Ply<Microsoft.FSharp.Core.Unit>>
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public System.Runtime.CompilerServices.TaskAwaiter<Microsoft.FSharp.Core.Unit> Awaiter;
            [System.Diagnostics.DebuggerNonUserCode()]
            internal UnitAwaiterContinuationOne(System.Runtime.CompilerServices.TaskAwaiter<Microsoft.FSharp.Core.Unit> awaiter)
            {
                this.Awaiter = awaiter;
            }
        }
        [System.Serializable()]
        internal sealed class CustomApiServerDbScopeContinuation : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit,Ply.Ply<Microsoft.FSharp.Core.Unit>>
        {
            public Morph.Server.FSLogic.DbAccess.CustomApiServerDb.CustomApiServerDbScope @this;
        }
    }
}

namespace AuthorizationRequirementHandlers
{
    /// <summary>
    /// Row mapping for storage version records of the custom API server database.
    /// </summary>
    internal static class StorageVersionFunctions
    {
        [System.Serializable()]
        internal sealed class StorageVersionMapFunctionOne : Microsoft.FSharp.Core.FSharpFunc<FSharp.Data.Sql.Common.SqlEntity,Morph.Server.FSLogic.Models.StorageVersionDbEntity>
        {
            /// <summary>
            /// No constructor sets this field, so the creating code must assign the repository
            /// before Invoke; while it is null, Invoke throws NullReferenceException.
            /// </summary>
            public Morph.Server.FSLogic.DbAccess.CustomApiServerDb.StorageVersionsRepository @this;
            public override Morph.Server.FSLogic.Models.StorageVersionDbEntity Invoke(FSharp.Data.Sql.Common.SqlEntity sqldbEntity)
            {
                return this.@this.map(sqldbEntity);
            }
        }
    }
}

namespace AuthorizationRequirementHandlers
{
    /// <summary>
    /// Second key projection for int-keyed pairs.
    /// </summary>
    internal static class PairFunctionsTwo
    {
        [System.Serializable()]
        internal sealed class IntKeyFromPairFunctionTwo : Microsoft.FSharp.Core.FSharpFunc<System.Collections.Generic.KeyValuePair<int,string>,int>
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            internal IntKeyFromPairFunctionTwo()
            {
            }
            public override int Invoke(System.Collections.Generic.KeyValuePair<int,string> item)
            {
                return item.Key;
            }
            internal static readonly PairFunctionsTwo.IntKeyFromPairFunctionTwo Instance = new PairFunctionsTwo.IntKeyFromPairFunctionTwo();
        }
    }
}

namespace AuthorizationRequirementHandlers
{
    internal static class ConfigurationsDbContinuations
    {
        [System.Serializable()]
        internal sealed class UnitAwaiterContinuationTwo : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit,Ply.Ply<Microsoft.FSharp.Core.Unit>>
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public System.Runtime.CompilerServices.TaskAwaiter<Microsoft.FSharp.Core.Unit> Awaiter;
            [System.Diagnostics.DebuggerNonUserCode()]
            internal UnitAwaiterContinuationTwo(System.Runtime.CompilerServices.TaskAwaiter<Microsoft.FSharp.Core.Unit> awaiter)
            {
                this.Awaiter = awaiter;
            }
        }
        [System.Serializable()]
        internal sealed class ConfigurationsDbScopeContinuation : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit,Ply.Ply<Microsoft.FSharp.Core.Unit>>
        {
            public Morph.Server.FSLogic.DbAccess.ConfigurationsDb.ConfigurationsDbScope @this;
        }
    }
}

namespace AuthorizationRequirementHandlers
{
    /// <summary>
    /// Functions for licensing data: row mapping for advanced space license assignments and parsing
    /// of tag strings.
    /// </summary>
    internal static class LicensingFunctions
    {
        /// <summary>
        /// Maps each SqlEntity row to an AdvancedSpaceLicenseAssignmentEntity through the
        /// repository's mapEntity method.
        /// </summary>
        [System.Serializable()]
        internal sealed class AdvancedSpaceLicenseAssignmentMapFunction : Microsoft.FSharp.Core.FSharpFunc<FSharp.Data.Sql.Common.SqlEntity,Morph.Server.FSLogic.Models.DynamicLicensing.AdvancedSpaceLicenseAssignmentEntity>
        {
            /// <summary>
            /// Has to be assigned by the creating code before Invoke, since no constructor sets it.
            /// </summary>
            public Morph.Server.FSLogic.DbAccess.ConfigurationsDb.DynamicAdvancedSpaceLicenseAssignmentsRepository @this;
            public override Morph.Server.FSLogic.Models.DynamicLicensing.AdvancedSpaceLicenseAssignmentEntity Invoke(FSharp.Data.Sql.Common.SqlEntity sqldbEntity)
            {
                return this.@this.mapEntity(sqldbEntity);
            }
        }
        /// <summary>
        /// Turns one tags string into an array of tags by delegating to TagsHelper.parseTagsString.
        /// </summary>
        [System.Serializable()]
        internal sealed class TagsStringSplitFunction : Microsoft.FSharp.Core.FSharpFunc<string,string[]>
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            internal TagsStringSplitFunction()
            {
            }
            public override string[] Invoke(string tagsString)
            {
                // How the string is split and cleaned is decided entirely by parseTagsString; this
                // function adds no handling of its own.
                return Morph.Server.FSLogic.Helpers.TagsHelper.parseTagsString(tagsString);
            }
            internal static readonly LicensingFunctions.TagsStringSplitFunction Instance = new LicensingFunctions.TagsStringSplitFunction();
        }
    }
}

namespace AuthorizationRequirementHandlers
{
    internal static partial class WebhookEndpointFunctions
    {
        /// <summary>
        /// Maps each SqlEntity row to a WebHookEndpointBindingEntity through the repository's
        /// mapWebHookEndpointMappingEntity method.
        /// </summary>
        [System.Serializable()]
        internal sealed class WebhookEndpointBindingMapFunctionOne : Microsoft.FSharp.Core.FSharpFunc<FSharp.Data.Sql.Common.SqlEntity,Morph.Server.FSLogic.Models.WebHookGateway.WebHookEndpointBindingEntity>
        {
            /// <summary>
            /// Has to be assigned by the creating code before Invoke, since no constructor sets it.
            /// </summary>
            public Morph.Server.FSLogic.DbAccess.ConfigurationsDb.WebhookEndpointBindingsRepository @this;
            public override Morph.Server.FSLogic.Models.WebHookGateway.WebHookEndpointBindingEntity Invoke(FSharp.Data.Sql.Common.SqlEntity x)
            {
                return this.@this.mapWebHookEndpointMappingEntity(x);
            }
        }
        /// <summary>
        /// Behaves exactly like WebhookEndpointBindingMapFunctionOne, with its own repository field
        /// that must be set before use.
        /// </summary>
        [System.Serializable()]
        internal sealed class WebhookEndpointBindingMapFunctionTwo : Microsoft.FSharp.Core.FSharpFunc<FSharp.Data.Sql.Common.SqlEntity,Morph.Server.FSLogic.Models.WebHookGateway.WebHookEndpointBindingEntity>
        {
            public Morph.Server.FSLogic.DbAccess.ConfigurationsDb.WebhookEndpointBindingsRepository @this;
            public override Morph.Server.FSLogic.Models.WebHookGateway.WebHookEndpointBindingEntity Invoke(FSharp.Data.Sql.Common.SqlEntity x)
            {
                return this.@this.mapWebHookEndpointMappingEntity(x);
            }
        }
        [System.Serializable()]
        internal sealed class IntAwaiterContinuationOne : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit,Ply.Ply<int>>
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public System.Runtime.CompilerServices.TaskAwaiter<int> Awaiter;
            [System.Diagnostics.DebuggerNonUserCode()]
            internal IntAwaiterContinuationOne(System.Runtime.CompilerServices.TaskAwaiter<int> awaiter)
            {
                this.Awaiter = awaiter;
            }
        }
        /// <summary>
        /// Wraps one endpoint id in a one-element sequence.
        /// </summary>
        [System.Serializable()]
        internal sealed class SingletonStringFunction : Microsoft.FSharp.Core.FSharpFunc<string,System.Collections.Generic.IEnumerable<string>>
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            internal SingletonStringFunction()
            {
            }
            public override System.Collections.Generic.IEnumerable<string> Invoke(string endpointId)
            {
                // Used with SeqModule.Collect in EndpointNormalizingSequence: collecting
                // one-element sequences flattens them back, so ids keep their original order and
                // count.
                return Microsoft.FSharp.Collections.SeqModule.Singleton<string>(endpointId);
            }
            internal static readonly WebhookEndpointFunctions.SingletonStringFunction Instance = new WebhookEndpointFunctions.SingletonStringFunction();
        }
        [System.Serializable()]
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet=System.Runtime.InteropServices.CharSet.Auto)]
        [System.Runtime.CompilerServices.SpecialName()]
        [Microsoft.FSharp.Core.CompilationMapping(Microsoft.FSharp.Core.SourceConstructFlags.Closure)]
        internal sealed partial class EndpointNormalizingSequence : Microsoft.FSharp.Core.CompilerServices.GeneratedSequenceBase<string>
        {
            /// <summary>
            /// Repository whose normalize method turns each endpoint id into the value the sequence
            /// yields; the sequence yields normalize(id) for each entry of exceptEndpointIds, in
            /// order.
            /// </summary>
            public Morph.Server.FSLogic.DbAccess.ConfigurationsDb.WebhookEndpointBindingsRepository @this;
            /// <summary>
            /// Source ids; ["a", "b"] yields normalize("a") then normalize("b"), and an empty array
            /// yields nothing.
            /// </summary>
            public string[] exceptEndpointIds;
            /// <summary>
            /// Enumerator over the source ids, created on the first GenerateNext call and disposed
            /// and cleared once the sequence ends or is closed.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public System.Collections.Generic.IEnumerator<string> @enum;
            /// <summary>
            /// Step state: 0 not started, 1 enumerator created with nothing yielded yet, 2 an item
            /// was just yielded, 3 finished.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public int pc;
            /// <summary>
            /// Last value yielded, returned by LastGenerated; cleared to null when the sequence
            /// ends.
            /// </summary>
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public string current;
            /// <summary>
            /// Advances one step: returns 1 after storing the next normalized id in current, or 0
            /// when the sequence is finished; the next parameter is never assigned.
            /// </summary>
            public override int GenerateNext(ref System.Collections.Generic.IEnumerable<string> next)
            {
                // A finished sequence stays finished: each further call returns 0 without touching
                // the enumerator.
                if(this.pc == 3)
                {
                    this.current = null;
                    return 0;
                }
                // Entering with pc 1 skips this block and goes straight to cleanup, which ends the
                // sequence.
                if(this.pc != 1)
                {
                    if(this.pc != 2)
                    {
                        // First call only: builds the enumerator from Collect over one-element
                        // sequences, which yields the source ids unchanged and in order.
                        this.@enum = Microsoft.FSharp.Collections.SeqModule.Collect<string,System.Collections.Generic.IEnumerable<string>,string>(WebhookEndpointFunctions.SingletonStringFunction.Instance, this.exceptEndpointIds).GetEnumerator();
                        this.pc = 1;
                    }
                    // For an empty exceptEndpointIds the first MoveNext is false, so the first
                    // call already ends in cleanup and returns 0.
                    if(this.@enum.MoveNext())
                    {
                        string endpointId = this.@enum.Current;
                        this.pc = 2;
                        // pc is set to 2 before normalize runs, so later calls resume with
                        // MoveNext even if normalize throws.
                        this.current = this.@this.normalize(endpointId);
                        return 1;
                    }
                }
                // Runs when the ids are used up or pc was 1: marks the sequence finished, disposes
                // the enumerator and clears both fields so no reference stays held.
                this.pc = 3;
                Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.Dispose<System.Collections.Generic.IEnumerator<string>>(this.@enum);
                this.@enum = null;
                this.pc = 3;
                this.current = null;
                return 0;
            }
            /// <summary>
            /// Stops an enumeration early by disposing the enumerator if one was created, then
            /// marks the state finished.
            /// </summary>
            public override void Close()
            {
                System.Exception ex = null;
                // The loop exits once pc is 3; any exception from disposal is kept and rethrown
                // only after the state is finished.
                while(this.pc != 3)
                {
                    try
                    {
                        // With pc 0 no enumerator exists yet, so nothing is disposed.
                        if(this.pc != 0)
                        {
                            // pc becomes 3 before Dispose, so the loop cannot run again even if
                            // Dispose throws.
                            this.pc = 3;
                            Microsoft.FSharp.Core.LanguagePrimitives.IntrinsicFunctions.Dispose<System.Collections.Generic.IEnumerator<string>>(this.@enum);
                        }
                        this.pc = 3;
                        this.current = null;
                    }
                    catch(System.Exception e)
                    {
                        // A RuntimeWrappedException, which wraps a thrown object that is not an
                        // Exception, is unwrapped to that object before being kept.
                        object wrapped = e is System.Runtime.CompilerServices.RuntimeWrappedException ? ((System.Runtime.CompilerServices.RuntimeWrappedException)e).WrappedException : e;
                        ex = (System.Exception)wrapped;
                    }
                }
                // Rethrows the saved exception after cleanup, so disposal errors still reach the
                // caller.
                if(ex != null)
                {
                    throw ex;
                }
            }
            /// <summary>
            /// Tells the base class whether Close has work to do: true only in states 1 and 2, when
            /// an enumerator may be open.
            /// </summary>
            public override bool CheckClose
            {
                get
                {
                    switch(this.pc)
                    {
                        case 0:
                        case 3:
                            return false;
                    }
                    return true;
                }
            }
            /// <summary>
            /// Value from the latest GenerateNext call that returned 1; null before the first item
            /// and after the end.
            /// </summary>
            public override string LastGenerated
            {
                [System.Diagnostics.DebuggerNonUserCode()]
                get
                {
                    return this.current;
                }
            }
            /// <summary>
            /// Each new enumeration gets its own object with the same repository and ids, starting
            /// at state 0, so several enumerations run independently from the first id.
            /// </summary>
            [System.Diagnostics.DebuggerNonUserCode()]
            public override System.Collections.Generic.IEnumerator<string> GetFreshEnumerator()
            {
                return new WebhookEndpointFunctions.EndpointNormalizingSequence(this.@this, this.exceptEndpointIds, null, 0, null);
            }
        }
        [System.Serializable()]
        internal sealed class IntAwaiterContinuationTwo : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit,Ply.Ply<int>>
        {
            [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
            public System.Runtime.CompilerServices.TaskAwaiter<int> Awaiter;
            [System.Diagnostics.DebuggerNonUserCode()]
            internal IntAwaiterContinuationTwo(System.Runtime.CompilerServices.TaskAwaiter<int> awaiter)
            {
                this.Awaiter = awaiter;
            }
        }
    }
}

namespace AuthorizationRequirementHandlers
{
    /// <summary>
    /// Functions for dynamic license assignment rows: mapping to entities and deletion.
    /// </summary>
    internal static class DynamicLicenseFunctions
    {
        /// <summary>
        /// Maps each SqlEntity row to a DynamicLicenseAssignmentDbEntity through the repository's
        /// mapDynamicLicenseAssignmentDbEntity method.
        /// </summary>
        [System.Serializable()]
        internal sealed class DynamicLicenseAssignmentMapFunctionOne : Microsoft.FSharp.Core.FSharpFunc<FSharp.Data.Sql.Common.SqlEntity,Morph.Server.FSLogic.Models.DynamicLicensing.DynamicLicenseAssignmentDbEntity>
        {
            /// <summary>
            /// Has to be assigned by the creating code before Invoke, since no constructor sets it.
            /// </summary>
            public Morph.Server.FSLogic.DbAccess.ConfigurationsDb.DynamicLicenseAssignmentsRepository @this;
            public override Morph.Server.FSLogic.Models.DynamicLicensing.DynamicLicenseAssignmentDbEntity Invoke(FSharp.Data.Sql.Common.SqlEntity sqldbEntity)
            {
                return this.@this.mapDynamicLicenseAssignmentDbEntity(sqldbEntity);
            }
        }
        /// <summary>
        /// Behaves exactly like DynamicLicenseAssignmentMapFunctionOne, with its own repository
        /// field that must be set before use.
        /// </summary>
        [System.Serializable()]
        internal sealed class DynamicLicenseAssignmentMapFunctionTwo : Microsoft.FSharp.Core.FSharpFunc<FSharp.Data.Sql.Common.SqlEntity,Morph.Server.FSLogic.Models.DynamicLicensing.DynamicLicenseAssignmentDbEntity>
        {
            public Morph.Server.FSLogic.DbAccess.ConfigurationsDb.DynamicLicenseAssignmentsRepository @this;
            public override Morph.Server.FSLogic.Models.DynamicLicensing.DynamicLicenseAssignmentDbEntity Invoke(FSharp.Data.Sql.Common.SqlEntity sqldbEntity)
            {
                return this.@this.mapDynamicLicenseAssignmentDbEntity(sqldbEntity);
            }
        }
        /// <summary>
        /// Behaves exactly like DynamicLicenseAssignmentMapFunctionOne, with its own repository
        /// field that must be set before use.
        /// </summary>
        [System.Serializable()]
        internal sealed class DynamicLicenseAssignmentMapFunctionThree : Microsoft.FSharp.Core.FSharpFunc<FSharp.Data.Sql.Common.SqlEntity,Morph.Server.FSLogic.Models.DynamicLicensing.DynamicLicenseAssignmentDbEntity>
        {
            public Morph.Server.FSLogic.DbAccess.ConfigurationsDb.DynamicLicenseAssignmentsRepository @this;
            public override Morph.Server.FSLogic.Models.DynamicLicensing.DynamicLicenseAssignmentDbEntity Invoke(FSharp.Data.Sql.Common.SqlEntity sqldbEntity)
            {
                return this.@this.mapDynamicLicenseAssignmentDbEntity(sqldbEntity);
            }
        }
        /// <summary>
        /// Calls Delete on each SqlEntity it receives, which lets a whole sequence of rows be
        /// deleted with one iteration.
        /// </summary>
        [System.Serializable()]
        internal sealed class DeleteEntityFunction : Microsoft.FSharp.Core.FSharpFunc<FSharp.Data.Sql.Common.SqlEntity,Microsoft.FSharp.Core.Unit>
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            internal DeleteEntityFunction()
            {
            }
            public override Microsoft.FSharp.Core.Unit Invoke(FSharp.Data.Sql.Common.SqlEntity item)
            {
                item.Delete();
                // null is how F# represents the unit value, so returning it means the function
                // produces no result.
                return null;
            }
            internal static readonly DynamicLicenseFunctions.DeleteEntityFunction Instance = new DynamicLicenseFunctions.DeleteEntityFunction();
        }
    }
}

namespace AuthorizationRequirementHandlers
{
    /// <summary>
    /// Row mapping for storage version records of the configurations database.
    /// </summary>
    internal static class StorageVersionFunctionsTwo
    {
        /// <summary>
        /// Maps each SqlEntity row to a StorageVersionDbEntity through the map method of the
        /// configurations storage versions repository.
        /// </summary>
        [System.Serializable()]
        internal sealed class StorageVersionMapFunctionTwo : Microsoft.FSharp.Core.FSharpFunc<FSharp.Data.Sql.Common.SqlEntity,Morph.Server.FSLogic.Models.StorageVersionDbEntity>
        {
            /// <summary>
            /// Has to be assigned by the creating code before Invoke, since no constructor sets it.
            /// </summary>
            public Morph.Server.FSLogic.DbAccess.ConfigurationsDb.ConfigurationsStorageVersionsRepository @this;
            public override Morph.Server.FSLogic.Models.StorageVersionDbEntity Invoke(FSharp.Data.Sql.Common.SqlEntity sqldbEntity)
            {
                return this.@this.map(sqldbEntity);
            }
        }
    }
}

namespace AuthorizationRequirementHandlers
{
    /// <summary>
    /// Builds failure results for authorization requirements.
    /// </summary>
    internal static class AuthorizationFunctions
    {
        /// <summary>
        /// Pairs each requirement with a failure reason that carries the message captured at
        /// construction.
        /// </summary>
        [System.Serializable()]
        internal sealed class AuthorizationFailureTupleFunction : Microsoft.FSharp.Core.FSharpFunc<Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement,System.Tuple<Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement,Morph.Server.FSLogic.Models.AuthorizationModels.AuthorizationFailureReason>>
        {
            /// <summary>
            /// Same text for every requirement this instance handles; each call wraps it in a new
            /// AuthorizationFailureReason.
            /// </summary>
            public string message;
            [System.Diagnostics.DebuggerNonUserCode()]
            internal AuthorizationFailureTupleFunction(string message)
            {
                this.message = message;
            }
            public override System.Tuple<Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement,Morph.Server.FSLogic.Models.AuthorizationModels.AuthorizationFailureReason> Invoke(Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement x)
            {
                // Returns the given requirement unchanged as the first item and a new reason
                // object as the second, so no two results share a reason instance.
                return new System.Tuple<Morph.Server.FSLogic.Models.AuthorizationModels.IAuthorizationRequirement, Morph.Server.FSLogic.Models.AuthorizationModels.AuthorizationFailureReason>(x, new Morph.Server.FSLogic.Models.AuthorizationModels.AuthorizationFailureReason(message));
            }
        }
    }
}

namespace AuthorizationRequirementHandlers
{
    /// <summary>
    /// Pairs error response formatters with the type each one supports.
    /// </summary>
    internal static class ErrorFormatterFunctions
    {
        /// <summary>
        /// Turns a formatter into a (SupportedType, formatter) tuple, reading SupportedType once
        /// per call.
        /// </summary>
        [System.Serializable()]
        internal sealed class ErrorFormatterTypeTupleFunctionOne : Microsoft.FSharp.Core.FSharpFunc<Morph.Server.FSLogic.Models.CustomApiServer.ErrorResponseFormatters.IErrorFormatter,System.Tuple<System.Type,Morph.Server.FSLogic.Models.CustomApiServer.ErrorResponseFormatters.IErrorFormatter>>
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            internal ErrorFormatterTypeTupleFunctionOne()
            {
            }
            public override System.Tuple<System.Type, Morph.Server.FSLogic.Models.CustomApiServer.ErrorResponseFormatters.IErrorFormatter> Invoke(Morph.Server.FSLogic.Models.CustomApiServer.ErrorResponseFormatters.IErrorFormatter x)
            {
                // Nothing here checks for duplicates: two formatters with the same SupportedType
                // give two tuples with equal first items, and the consumer decides which wins.
                return new System.Tuple<System.Type, Morph.Server.FSLogic.Models.CustomApiServer.ErrorResponseFormatters.IErrorFormatter>(x.SupportedType, x);
            }
            /// <summary>
            /// Keeps no state, so one shared instance serves every caller.
            /// </summary>
            internal static readonly ErrorFormatterFunctions.ErrorFormatterTypeTupleFunctionOne Instance = new ErrorFormatterFunctions.ErrorFormatterTypeTupleFunctionOne();
        }
        /// <summary>
        /// Behaves exactly like ErrorFormatterTypeTupleFunctionOne: returns (SupportedType,
        /// formatter) for each formatter.
        /// </summary>
        [System.Serializable()]
        internal sealed class ErrorFormatterTypeTupleFunctionTwo : Microsoft.FSharp.Core.FSharpFunc<Morph.Server.FSLogic.Models.CustomApiServer.ErrorResponseFormatters.IErrorFormatter,System.Tuple<System.Type,Morph.Server.FSLogic.Models.CustomApiServer.ErrorResponseFormatters.IErrorFormatter>>
        {
            [System.Diagnostics.DebuggerNonUserCode()]
            internal ErrorFormatterTypeTupleFunctionTwo()
            {
            }
            public override System.Tuple<System.Type, Morph.Server.FSLogic.Models.CustomApiServer.ErrorResponseFormatters.IErrorFormatter> Invoke(Morph.Server.FSLogic.Models.CustomApiServer.ErrorResponseFormatters.IErrorFormatter x)
            {
                return new System.Tuple<System.Type, Morph.Server.FSLogic.Models.CustomApiServer.ErrorResponseFormatters.IErrorFormatter>(x.SupportedType, x);
            }
            internal static readonly ErrorFormatterFunctions.ErrorFormatterTypeTupleFunctionTwo Instance = new ErrorFormatterFunctions.ErrorFormatterTypeTupleFunctionTwo();
        }
    }
}
