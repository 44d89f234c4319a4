using System;
using System.Collections.Generic;
using System.Linq;
using FSharp.Data.Sql.Common;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Util;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.Users;
using Morph.Server.FSLogic.Models.UsersRepositoryDbRequests;

namespace Morph.Server.FSLogic.DbAccess.IdentitiesDb
{
    /// <summary>
    /// The roles users and groups hold in each scope (main.RoleAssignments, one row per assignee and
    /// role). Every public method enters the shared lock's read side for the whole call; writes stay
    /// pending in the data context until the scope commits. Rows are signed when written and mapped
    /// Illegal when their signature fails.
    /// </summary>
    [Serializable]
    public class RoleAssignmentsRepository : IRoleAssignmentsRepository
    {
        private const string Table = "main.RoleAssignments";

        internal ISyncReadWriteLock @lock;
        internal IDbSignatureKeyConfiguration dbSignatureKeyConfiguration;
        internal object context;

        public RoleAssignmentsRepository(ISyncReadWriteLock @lock, IDbSignatureKeyConfiguration dbSignatureKeyConfiguration, object context)
        {
            this.@lock = @lock;
            this.dbSignatureKeyConfiguration = dbSignatureKeyConfiguration;
            this.context = context;
        }

        private T read<T>(Func<byte[], T> body)
        {
            this.@lock.EnterReadLock();
            try
            {
                return body(this.dbSignatureKeyConfiguration.GetUserIdentitiesSignatureKey());
            }
            finally
            {
                this.@lock.ExitReadLock();
            }
        }

        private IEnumerable<SqlEntity> all() => ((ISqlDataContext)this.context).CreateEntities(Table).AsEnumerable();

        private IEnumerable<SqlEntity> inScope(RoleScope roleScope)
        {
            var scope = roleScope.ScopeDbString();
            var resourceId = roleScope.ResourceIdDbString();
            return this.all().Where(x => x.GetColumn<string>("Scope") == scope && x.GetColumn<string>("ResourceId") == resourceId);
        }

        private static bool isOf(SqlEntity row, RoleIdentity identity) =>
            identity is RoleIdentity.User user
                ? row.GetColumn<string>("AssignmentKind") == "User" && row.GetColumn<string>("UserId") == user.Item._id.ToString()
                : row.GetColumn<string>("AssignmentKind") == "Group" && row.GetColumn<string>("GroupId") == ((RoleIdentity.Group)identity).Item._id.ToString();

        /// <summary>The assignments of one assignee in one scope, the earliest first; None when it holds none.</summary>
        private static FSharpOption<GroupedRoleAssignment> group(RoleIdentity identity, RoleScope roleScope, IEnumerable<RoleAssignmentsEntity> assignments)
        {
            var items = assignments.OrderBy(x => x.FirstlyAssignedOn).ToArray();
            return items.Length == 0 ? null : FSharpOption<GroupedRoleAssignment>.Some(new GroupedRoleAssignment(identity, roleScope, items, items[0].FirstlyAssignedOn));
        }

        private FSharpOption<GroupedRoleAssignment> byIdentity(byte[] signatureKey, RoleScope roleScope, RoleIdentity identity) =>
            group(identity, roleScope, this.inScope(roleScope).Where(x => isOf(x, identity)).Select(x => RoleAssignmentMapper.mapEntity(signatureKey, x)));

        public GroupedRoleAssignmentContainer GetAllByRoleScopeGrouped(RoleScope roleScope) => this.read(signatureKey =>
        {
            var assignments = this.inScope(roleScope).Select(x => RoleAssignmentMapper.mapEntity(signatureKey, x)).ToArray();
            var grouped = assignments.GroupBy(x => x.AssignmentKind).Select(g => group(g.Key, roleScope, g).Value).ToArray();
            return new GroupedRoleAssignmentContainer(grouped, new HashSet<RoleId>(assignments.Select(x => x.RoleId)));
        });

        public FSharpOption<GroupedRoleAssignment> GetUserRolesByRoleScope(RoleScope roleScope, UserId userId) =>
            this.read(signatureKey => this.byIdentity(signatureKey, roleScope, RoleIdentity.NewUser(userId)));

        public FSharpOption<GroupedRoleAssignment> GetUserGroupRolesByRoleScope(RoleScope roleScope, UserGroupId userGroupId) =>
            this.read(signatureKey => this.byIdentity(signatureKey, roleScope, RoleIdentity.NewGroup(userGroupId)));

        /// <summary>Every assignment of the user (when given) and of its groups, grouped by scope.</summary>
        public UserRolesAndGroupRolesGroupedAssignments GetUserRolesAndGroupRolesGrouped(FSharpOption<UserId> userId, IEnumerable<UserGroupId> userGroupId) =>
            this.read(signatureKey =>
            {
                var user = userId == null ? null : userId.Value._id.ToString();
                var groups = new HashSet<string>(userGroupId.Select(x => x._id.ToString()));
                var items = this.all()
                    .Where(x => (user != null && x.GetColumn<string>("AssignmentKind") == "User" && x.GetColumn<string>("UserId") == user)
                        || (x.GetColumn<string>("AssignmentKind") == "Group" && groups.Contains(x.GetColumn<string>("GroupId"))))
                    .Select(x => RoleAssignmentMapper.mapEntity(signatureKey, x))
                    .GroupBy(x => x.Scope)
                    .Select(g => new UserRolesAndGroupRolesGroupedAssignmentsItems(g.Key, g.ToArray()))
                    .ToArray();
                return new UserRolesAndGroupRolesGroupedAssignments(items);
            });

        /// <summary>
        /// The assignee holds exactly the given roles in the scope afterwards: roles it no longer holds are
        /// removed, new ones added; every kept and added role counts from the assignee's first assignment.
        /// </summary>
        public GroupedRoleAssignment Set(SetRoleAssignmentsDbCommand command) => this.read(signatureKey =>
        {
            var existing = this.inScope(command.RoleScope).Where(x => isOf(x, command.Assignee)).ToArray();
            var firstlyAssignedOn = existing.Length == 0
                ? command.AssignedOn
                : DateTimeUtil.FromUnixTimestampMilliseconds(existing.Min(x => x.GetColumn<long>("FirstlyAssignedOn")));
            var wanted = new HashSet<string>(command.RoleIds.Select(x => x._id.ToString()));
            var result = new List<RoleAssignmentsEntity>();
            foreach (var row in existing)
            {
                if (wanted.Remove(row.GetColumn<string>("RoleId"))) result.Add(RoleAssignmentMapper.mapEntity(signatureKey, row));
                else row.Delete();
            }

            var entities = ((ISqlDataContext)this.context).CreateEntities(Table);
            foreach (var roleId in command.RoleIds.Select(x => x._id.ToString()).Where(wanted.Contains).Distinct())
            {
                var row = ((IWithDataContext)entities).DataContext.CreateEntity(Table);
                row._State = FSharp.Data.Sql.Common.EntityState.Created;
                ((IWithDataContext)entities).DataContext.SubmitChangedEntity(row);
                row.SetColumn("RoleAssignmentId", RoleAssignmentId.GenerateNew()._id.ToString());
                row.SetColumn("RoleId", roleId);
                row.SetColumn("Scope", command.RoleScope.ScopeDbString());
                row.SetColumn("ResourceId", command.RoleScope.ResourceIdDbString());
                row.SetColumn("AssignmentKind", command.Assignee.AsDbString());
                ((IColumnHolder)row).SetColumnOption("UserId", command.Assignee is RoleIdentity.User u ? FSharpOption<string>.Some(u.Item._id.ToString()) : null);
                ((IColumnHolder)row).SetColumnOption("GroupId", command.Assignee is RoleIdentity.Group g ? FSharpOption<string>.Some(g.Item._id.ToString()) : null);
                row.SetColumn("FirstlyAssignedOn", DateTimeUtil.ToUnixTimestampMilliseconds(firstlyAssignedOn));
                row.SetColumn("AssignedOn", DateTimeUtil.ToUnixTimestampMilliseconds(command.AssignedOn));
                row.SetColumn("Signature", new RoleAssignmentSignatureBuilder(signatureKey).FillFields(row).BuildSignature());
                result.Add(RoleAssignmentMapper.mapEntity(signatureKey, row));
            }

            return new GroupedRoleAssignment(command.Assignee, command.RoleScope, result.ToArray(), firstlyAssignedOn);
        });

        private int deleteWhere(Func<SqlEntity, bool> predicate, IEnumerable<SqlEntity> rows)
        {
            var found = rows.Where(predicate).ToArray();
            foreach (var row in found) row.Delete();
            return found.Length;
        }

        public int Delete(RoleScope roleScope, RoleIdentity roleIdentity) =>
            this.read(_ => this.deleteWhere(x => isOf(x, roleIdentity), this.inScope(roleScope)));

        public int DeleteAll(RoleScope roleScope) => this.read(_ => this.deleteWhere(_ => true, this.inScope(roleScope)));

        public int DeleteAssignments(UserId userId) =>
            this.read(_ => this.deleteWhere(x => isOf(x, RoleIdentity.NewUser(userId)), this.all()));

        public int DeleteAssignments(UserGroupId groupId) =>
            this.read(_ => this.deleteWhere(x => isOf(x, RoleIdentity.NewGroup(groupId)), this.all()));
    }
}
