/*
 * Wraps small pieces of behaviour as F# function objects (FSharpFunc subclasses) or plain
 * invokable holders, so C# can hand them to F#-style pipelines in the identity and space logic.
 * Each wrapper captures what it needs in public fields: a server version, a signing or validation
 * key, a mapper, a repository or a database context. Its Invoke method forwards to that captured
 * object. Wrappers with no constructor must have their fields assigned before Invoke is called.
 * RoleNotYetAssigned and AddRoleToResults are built around one caller-owned dictionary, so
 * filtering and collecting role assignments see the same state.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Xml.Linq;
using Dapper;
using Microsoft.FSharp.Core;
using Morph.Server.FSLogic.DbAccess.IdentitiesDb;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.Spaces;
using Morph.Server.FSLogic.Spaces;

namespace AuthorizationStateMachines;

/// <summary>
/// Both stampers rebuild RegistryValues from scratch and copy only Data from the input, so the
/// other two slots come from the stamper, not from the incoming values.
/// </summary>
internal static class RegistryValueStamps {
    internal sealed class StampTimeAndVersion : FSharpFunc<RegistryValues, RegistryValues> {
        public string serverVersion;

        internal StampTimeAndVersion(string serverVersion) {
            this.serverVersion = serverVersion;
        }

        /// <summary>
        /// Uses local time in the round-trip "o" format, which for a local DateTime includes the
        /// UTC offset. The version slot is overwritten with the captured serverVersion on every
        /// call.
        /// </summary>
        public override RegistryValues Invoke(RegistryValues values) {
            DateTime now = DateTime.Now;
            return new RegistryValues(FSharpOption<string>.Some(now.ToString("o")), FSharpOption<string>.Some(serverVersion), values.Data);
        }
    }

    internal sealed class StampVersionOnly : FSharpFunc<RegistryValues, RegistryValues> {
        public string serverVersion;

        internal StampVersionOnly(string serverVersion) {
            this.serverVersion = serverVersion;
        }

        /// <summary>
        /// Passing null for the time slot gives F# None, so any time already in the input is
        /// dropped rather than kept.
        /// </summary>
        public override RegistryValues Invoke(RegistryValues values) {
            return new RegistryValues(null, FSharpOption<string>.Some(serverVersion), values.Data);
        }
    }
}

internal static class CharFilters {
    /// <summary>
    /// A stateless predicate for F# char functions, true only for '.'; callers share the single
    /// Instance.
    /// </summary>
    internal sealed class IsDotChar : FSharpFunc<char, bool> {
        internal IsDotChar() {
        }

        public override bool Invoke(char z) {
            return z == '.';
        }

        internal static readonly IsDotChar Instance = new IsDotChar();
    }
}

internal static class SpaceAuthenticationMappers {
    /// <summary>
    /// There is no constructor, so reader and spaceName must be set before Invoke. Each XML element
    /// is parsed under the same captured space name.
    /// </summary>
    internal sealed class ParseSpaceAuthentication : FSharpFunc<XElement, SpaceAuthentication> {
        public ServerSpaceAccessConfigReader reader;
        public string spaceName;

        public override SpaceAuthentication Invoke(XElement configuredAuth) {
            return reader.InternalFromXml(spaceName, configuredAuth);
        }
    }
}

internal static class IdentityDbScopeHelpers {
    /// <summary>
    /// Projects a KeyValuePair to its int key, for use as an F# selector; the string value is
    /// ignored.
    /// </summary>
    internal sealed class KeyOfPairSelector : FSharpFunc<KeyValuePair<int, string>, int> {
        internal KeyOfPairSelector() {
        }

        public override int Invoke(KeyValuePair<int, string> item) {
            return item.Key;
        }

        internal static readonly KeyOfPairSelector Instance = new KeyOfPairSelector();
    }

    /// <summary>
    /// The action receives a scope built over the connection with a null transaction, so it runs
    /// outside any explicit transaction.
    /// </summary>
    internal sealed class ConnectionScopedQuery<T> {
        public IdentityManagementDbContext context;
        public Func<IIdentityManagementDbScope, T> action;

        internal T Invoke(SQLiteConnection connection) {
            return action(context.scopeFor(connection, null));
        }
    }

    /// <summary>
    /// Passes the caller's transaction into the scope, so the action's reads belong to that
    /// transaction's commit or rollback.
    /// </summary>
    internal sealed class TransactionScopedQuery<T> {
        public IdentityManagementDbContext context;
        public Func<IIdentityManagementDbScope, T> action;

        internal T Invoke(SQLiteConnection connection, SQLiteTransaction transaction) {
            return action(context.scopeFor(connection, transaction));
        }
    }

    internal sealed class TransactionScopedCommand {
        public IdentityManagementDbContext context;
        public Action<IIdentityManagementDbScope> action;

        /// <summary>
        /// The action's own result is discarded. Returning null yields the F# unit value the
        /// transactional runner expects.
        /// </summary>
        internal Unit Invoke(SQLiteConnection connection, SQLiteTransaction transaction) {
            action(context.scopeFor(connection, transaction));
            return null;
        }
    }

    internal sealed class ReadSchemaVersion {
        public IdentityManagementDbContext context;

        /// <summary>
        /// Opens a scope without a transaction and looks up the storage version entry named
        /// "Schema". The option comes straight from the repository.
        /// </summary>
        internal FSharpOption<StorageVersionDbEntity> Invoke(SQLiteConnection connection) {
            return context.scopeFor(connection, null).StorageVersionsRepository.GetByName("Schema");
        }
    }
}

internal static class UserIdentityMappers {
    /// <summary>
    /// Converts a user identity row to an entity with the captured key. It behaves exactly like
    /// UserIdentityMapper; only the field name differs.
    /// </summary>
    internal sealed class ValidatedUserIdentityMapper : FSharpFunc<UserIntIdentityRow, IntIdentityEntity> {
        public byte[] validationKey;

        internal ValidatedUserIdentityMapper(byte[] validationKey) {
            this.validationKey = validationKey;
        }

        public override IntIdentityEntity Invoke(UserIntIdentityRow identity) {
            return UserIntIdentityMapper.mapEntity(validationKey, identity);
        }
    }

    internal sealed class UserIdentityMapper : FSharpFunc<UserIntIdentityRow, IntIdentityEntity> {
        public byte[] key;

        internal UserIdentityMapper(byte[] key) {
            this.key = key;
        }

        public override IntIdentityEntity Invoke(UserIntIdentityRow identity) {
            return UserIntIdentityMapper.mapEntity(key, identity);
        }
    }
}

internal static class SessionMappers {
    internal sealed class TryMapSession : FSharpFunc<SessionRow, FSharpResult<UserSessionEntity, Tuple<string, Exception>>> {
        public UserSessionsRepository repository;

        /// <summary>
        /// Any exception from mapping becomes an Error tagged with the row's userSessionId. This
        /// lets one bad row be reported as a value instead of aborting the whole sequence.
        /// </summary>
        public override FSharpResult<UserSessionEntity, Tuple<string, Exception>> Invoke(SessionRow x) {
            try {
                return FSharpResult<UserSessionEntity, Tuple<string, Exception>>.NewOk(repository.mapper.mapEntity(x));
            } catch (Exception ex) {
                return FSharpResult<UserSessionEntity, Tuple<string, Exception>>.NewError(new Tuple<string, Exception>(x.userSessionId, ex));
            }
        }
    }

    internal sealed class SessionSignatureCheck : FSharpFunc<SessionRow, SessionRow> {
        public UserSessionEntityMapper mapper;

        internal SessionSignatureCheck(UserSessionEntityMapper mapper) {
            this.mapper = mapper;
        }

        /// <summary>
        /// Returns whatever failIfSignatureMismatch gives back for the row, so later pipeline steps
        /// receive the row only after the mapper's signature check.
        /// </summary>
        public override SessionRow Invoke(SessionRow userSession) {
            return mapper.failIfSignatureMismatch(userSession);
        }
    }
}

internal static class RoleAssignmentHelpers {
    /// <summary>
    /// Renders the group's wrapped _id as a string through the shared stateless Instance.
    /// </summary>
    internal sealed class GroupIdToString : FSharpFunc<UserGroupId, string> {
        internal GroupIdToString() {
        }

        public override string Invoke(UserGroupId x) {
            return x._id.ToString();
        }

        internal static readonly GroupIdToString Instance = new GroupIdToString();
    }

    internal sealed class InsertRoleAssignment : FSharpFunc<RoleId, RoleAssignmentRow> {
        private const string InsertSql = "INSERT INTO RoleAssignments (RoleAssignmentId, RoleId, Scope, ResourceId, AssignmentKind,\r\n                                                  UserId, GroupId, FirstlyAssignedOn, AssignedOn, Signature)\r\n                     VALUES (@RoleAssignmentId, @RoleId, @Scope, @ResourceId, @AssignmentKind,\r\n                             @UserId, @GroupId, @FirstlyAssignedOn, @AssignedOn, @Signature)";

        public RoleAssignmentsRepository repository;
        public UsersRepositoryDbRequests.SetRoleAssignmentsDbCommand command;
        public byte[] key;
        public RoleScope roleScope;
        public DateTime firstlyAssignedOn;

        /// <summary>
        /// The row is built first, from the command's assignee and AssignedOn plus the captured
        /// scope, first-assignment time and key. That same object is then inserted inside the
        /// repository's transaction and returned, so the caller gets exactly what was written.
        /// </summary>
        public override RoleAssignmentRow Invoke(RoleId roleId) {
            RoleAssignmentRow row = repository.assignedRow(command.Assignee, roleScope, firstlyAssignedOn, command.AssignedOn, key, roleId);
            repository.connection.Execute(InsertSql, row, repository.transaction);
            return row;
        }
    }

    /// <summary>
    /// Used as a filter before inserting: a role already in the shared dictionary is skipped. This
    /// prevents duplicate assignments for one role.
    /// </summary>
    internal sealed class RoleNotYetAssigned : FSharpFunc<RoleId, bool> {
        public Dictionary<RoleId, RoleAssignmentRow> resultRoles;

        internal RoleNotYetAssigned(Dictionary<RoleId, RoleAssignmentRow> resultRoles) {
            this.resultRoles = resultRoles;
        }

        public override bool Invoke(RoleId roleId) {
            return !resultRoles.ContainsKey(roleId);
        }
    }

    internal sealed class AddRoleToResults : FSharpFunc<RoleAssignmentRow, Unit> {
        public Dictionary<RoleId, RoleAssignmentRow> resultRoles;

        internal AddRoleToResults(Dictionary<RoleId, RoleAssignmentRow> resultRoles) {
            this.resultRoles = resultRoles;
        }

        /// <summary>
        /// The key is rebuilt from the row's roleId string. Dictionary.Add throws on a duplicate
        /// key, so the RoleNotYetAssigned filter must run before this for the same role.
        /// </summary>
        public override Unit Invoke(RoleAssignmentRow x) {
            resultRoles.Add(RoleId.FromString(x.roleId), x);
            return null;
        }
    }
}

internal static class RoleStringMappers {
    /// <summary>
    /// Both RoleId converters produce the same _id string. They are kept as separate singleton
    /// instances.
    /// </summary>
    internal sealed class RoleIdToString : FSharpFunc<RoleId, string> {
        internal RoleIdToString() {
        }

        public override string Invoke(RoleId x) {
            return x._id.ToString();
        }

        internal static readonly RoleIdToString Instance = new RoleIdToString();
    }

    internal sealed class RoleIdToKeyString : FSharpFunc<RoleId, string> {
        internal RoleIdToKeyString() {
        }

        public override string Invoke(RoleId x) {
            return x._id.ToString();
        }

        internal static readonly RoleIdToKeyString Instance = new RoleIdToKeyString();
    }

    /// <summary>
    /// Delegates to RoleKind.AsDbString, giving the form used when storing or querying role kinds.
    /// </summary>
    internal sealed class RoleKindToDbString : FSharpFunc<RoleKind, string> {
        internal RoleKindToDbString() {
        }

        public override string Invoke(RoleKind x) {
            return x.AsDbString();
        }

        internal static readonly RoleKindToDbString Instance = new RoleKindToDbString();
    }

    /// <summary>
    /// Maps a role row to an entity with the captured validation key.
    /// MapRoleEntityWithValidationAlt does the same with the same argument order.
    /// </summary>
    internal sealed class MapRoleEntityWithValidation : FSharpFunc<RoleRow, RoleEntity> {
        public RoleMapper mapper;
        public byte[] validationKey;

        internal MapRoleEntityWithValidation(RoleMapper mapper, byte[] validationKey) {
            this.mapper = mapper;
            this.validationKey = validationKey;
        }

        public override RoleEntity Invoke(RoleRow identity) {
            return mapper.mapEntity(validationKey, identity);
        }
    }

    internal sealed class MapRoleEntityWithValidationAlt : FSharpFunc<RoleRow, RoleEntity> {
        public RoleMapper mapper;
        public byte[] validationKey;

        internal MapRoleEntityWithValidationAlt(RoleMapper mapper, byte[] validationKey) {
            this.mapper = mapper;
            this.validationKey = validationKey;
        }

        public override RoleEntity Invoke(RoleRow identity) {
            return mapper.mapEntity(validationKey, identity);
        }
    }

    /// <summary>
    /// The four MapRoleEntityWithKey classes are identical apart from their names. Each takes the
    /// key first in its constructor and forwards it with the row to RoleMapper.mapEntity.
    /// </summary>
    internal sealed class MapRoleEntityWithKeyFirst : FSharpFunc<RoleRow, RoleEntity> {
        public byte[] key;
        public RoleMapper mapper;

        internal MapRoleEntityWithKeyFirst(byte[] key, RoleMapper mapper) {
            this.key = key;
            this.mapper = mapper;
        }

        public override RoleEntity Invoke(RoleRow identity) {
            return mapper.mapEntity(key, identity);
        }
    }

    internal sealed class MapRoleEntityWithKeySecond : FSharpFunc<RoleRow, RoleEntity> {
        public byte[] key;
        public RoleMapper mapper;

        internal MapRoleEntityWithKeySecond(byte[] key, RoleMapper mapper) {
            this.key = key;
            this.mapper = mapper;
        }

        public override RoleEntity Invoke(RoleRow identity) {
            return mapper.mapEntity(key, identity);
        }
    }

    internal sealed class MapRoleEntityWithKeyThird : FSharpFunc<RoleRow, RoleEntity> {
        public byte[] key;
        public RoleMapper mapper;

        internal MapRoleEntityWithKeyThird(byte[] key, RoleMapper mapper) {
            this.key = key;
            this.mapper = mapper;
        }

        public override RoleEntity Invoke(RoleRow identity) {
            return mapper.mapEntity(key, identity);
        }
    }

    internal sealed class MapRoleEntityWithKeyFourth : FSharpFunc<RoleRow, RoleEntity> {
        public byte[] key;
        public RoleMapper mapper;

        internal MapRoleEntityWithKeyFourth(byte[] key, RoleMapper mapper) {
            this.key = key;
            this.mapper = mapper;
        }

        public override RoleEntity Invoke(RoleRow identity) {
            return mapper.mapEntity(key, identity);
        }
    }

    internal sealed class RoleSignatureCheck : FSharpFunc<RoleRow, RoleRow> {
        public byte[] key;
        public RoleMapper mapper;

        internal RoleSignatureCheck(byte[] key, RoleMapper mapper) {
            this.key = key;
            this.mapper = mapper;
        }

        /// <summary>
        /// Forwards the captured key and the row to failIfSignatureMismatch and returns its result.
        /// This lets a role row's signature be checked inside a pipeline without mapping it.
        /// </summary>
        public override RoleRow Invoke(RoleRow identity) {
            return mapper.failIfSignatureMismatch(key, identity);
        }
    }
}
