using System;
using System.Collections.Generic;
using System.Linq;
using FSharp.Data.Sql.Common;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Util;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.UserPermissions;
using Morph.Server.FSLogic.Models.UsersRepositoryDbRequests;

namespace Morph.Server.FSLogic.DbAccess.IdentitiesDb
{
    /// <summary>
    /// The roles of the identities store (main.Roles), each in a scope (a space). Every public method
    /// enters the shared lock's read side for the whole call; writes stay pending in the data context
    /// until the scope commits. Rows are signed on every write and mapped Illegal when their signature
    /// fails.
    /// </summary>
    [Serializable]
    public class RolesRepository : IRolesRepository
    {
        private const string Table = "main.Roles";

        internal ISyncReadWriteLock @lock;
        internal IDbSignatureKeyConfiguration dbSignatureKeyConfiguration;
        internal object context;
        internal RoleMapper mapper;

        public RolesRepository(ISyncReadWriteLock @lock, IDbSignatureKeyConfiguration dbSignatureKeyConfiguration, object context,
            ISpaceRolePermissionsConfigurationReader spaceRolePermissionsConfigurationReader)
        {
            this.@lock = @lock;
            this.dbSignatureKeyConfiguration = dbSignatureKeyConfiguration;
            this.context = context;
            this.mapper = new RoleMapper(spaceRolePermissionsConfigurationReader);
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

        private SqlEntity tryFind(RoleScope roleScope, RoleId id)
        {
            var key = id._id.ToString();
            return this.inScope(roleScope).FirstOrDefault(x => x.GetColumn<string>("RoleId") == key);
        }

        private RoleEntity[] map(byte[] signatureKey, IEnumerable<SqlEntity> rows) =>
            rows.Select(x => this.mapper.mapEntity(signatureKey, x)).ToArray();

        private static string normalizeName(string name) => (name ?? string.Empty).Trim().ToLowerInvariant();

        private static void setContent(SqlEntity row, RoleContent content)
        {
            row.SetColumn("RoleName", content.name);
            row.SetColumn("RoleNameNormalized", normalizeName(content.name));
            ((IColumnHolder)row).SetColumnOption("Notes", content.notes);
            row.SetColumn("RolePermissionsXml", SpaceRolePermissionsConfigurationSerializer.Serialize(content.permissions).ToString(System.Xml.Linq.SaveOptions.DisableFormatting));
        }

        /// <summary>Stamps the change and a new revision, signs the row as it stands and returns it mapped.</summary>
        private RoleEntity signAndMap(byte[] signatureKey, SqlEntity row)
        {
            row.SetColumn("DocumentRev", DocumentVersion.GenerateNew().AsString());
            row.SetColumn("LastUpdated", DateTimeUtil.ToUnixTimestampMilliseconds(DateTime.UtcNow));
            row.SetColumn("Signature", new RoleSignatureBuilder(signatureKey).FillFields(row).BuildSignature());
            return this.mapper.mapEntity(signatureKey, row);
        }

        public FSharpOption<RoleEntity> GetById(RoleScope roleScope, RoleId id) => this.read(signatureKey =>
        {
            var row = this.tryFind(roleScope, id);
            return row == null ? null : FSharpOption<RoleEntity>.Some(this.mapper.mapEntity(signatureKey, row));
        });

        public RoleEntity[] GetByIds(RoleScope roleScope, IEnumerable<RoleId> ids) => this.read(signatureKey =>
        {
            var keys = new HashSet<string>(ids.Select(x => x._id.ToString()));
            return this.map(signatureKey, this.inScope(roleScope).Where(x => keys.Contains(x.GetColumn<string>("RoleId"))));
        });

        /// <summary>The scope's system default role, or None when the scope has none.</summary>
        public FSharpOption<RoleEntity> GetDefaultRole(RoleScope roleScope) => this.read(signatureKey =>
        {
            var kind = RoleKind.SystemDefault.AsDbString();
            var row = this.inScope(roleScope).FirstOrDefault(x => x.GetColumn<string>("RoleKind") == kind);
            return row == null ? null : FSharpOption<RoleEntity>.Some(this.mapper.mapEntity(signatureKey, row));
        });

        public RoleEntity[] GetNonScopedByIds(IEnumerable<RoleId> roleIds) => this.read(signatureKey =>
        {
            var keys = new HashSet<string>(roleIds.Select(x => x._id.ToString()));
            return this.map(signatureKey, this.all().Where(x => keys.Contains(x.GetColumn<string>("RoleId"))));
        });

        public RoleEntity[] GetNonScopedByRoleKind(IEnumerable<RoleKind> roleKinds) => this.read(signatureKey =>
        {
            var kinds = new HashSet<string>(roleKinds.Select(x => x.AsDbString()));
            return this.map(signatureKey, this.all().Where(x => kinds.Contains(x.GetColumn<string>("RoleKind"))));
        });

        public RoleEntity[] GetAllByRoleScope(RoleScope roleScope) => this.read(signatureKey => this.map(signatureKey, this.inScope(roleScope)));

        public RoleEntity AddRole(AddRoleDbCommand command) => this.read(signatureKey =>
        {
            var entities = ((ISqlDataContext)this.context).CreateEntities(Table);
            var row = ((IWithDataContext)entities).DataContext.CreateEntity(Table);
            row._State = FSharp.Data.Sql.Common.EntityState.Created;
            ((IWithDataContext)entities).DataContext.SubmitChangedEntity(row);

            row.SetColumn("RoleId", command.roleId._id.ToString());
            row.SetColumn("RoleType", command.roleType.AsDbString());
            row.SetColumn("RoleKind", command.roleKind.AsDbString());
            row.SetColumn("Scope", command.roleScope.ScopeDbString());
            row.SetColumn("ResourceId", command.roleScope.ResourceIdDbString());
            setContent(row, command.content);
            // A second role of the same name in the scope fails on save.
            row.OnConflict = OnConflict.Throw;
            return this.signAndMap(signatureKey, row);
        });

        public FSharpOption<RoleEntity> Delete(RoleScope roleScope, RoleId id) => this.read(signatureKey =>
        {
            var row = this.tryFind(roleScope, id);
            if (row == null) return null;
            row.Delete();
            return FSharpOption<RoleEntity>.Some(this.mapper.mapEntity(signatureKey, row));
        });

        public int DeleteAll(RoleScope roleScope) => this.read(signatureKey =>
        {
            var rows = this.inScope(roleScope).ToArray();
            foreach (var row in rows) row.Delete();
            return rows.Length;
        });

        /// <summary>Changes the name, notes and permissions; a missing role or one changed outside the repository fails.</summary>
        public RoleEntity Update(UpdateRoleDbCommand request) => this.read(signatureKey =>
        {
            var row = this.tryFind(request.roleScope, request.roleId) ?? throw new Exception("Role not found");
            if (!new RoleSignatureBuilder(signatureKey).FillFields(row).IsSignatureValid(((IColumnHolder)row).GetColumn<string>("Signature")))
                throw new Exception("Role signature mismatch");
            setContent(row, request.content);
            return this.signAndMap(signatureKey, row);
        });
    }
}
