/*
 * Builds a new main.UserGroups row for a group from an external identity provider and returns it
 * as a UserGroupEntity. Every column is filled from the request or from generated version ids and
 * timestamps. The code then calls UserGroupMapper.setSignature on the entity with the
 * user-identities signature key and maps the result with mapEntity using the same key. All of this
 * runs while the repository's read lock is held.
 */
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.UsersRepositoryDbRequests;
using Morph.CSContracts.Util;
using FSharp.Data.Sql;
using FSharp.Data.Sql.Common;
using System.Linq;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.DbAccess.IdentitiesDb
{
    public partial class UserGroupsRepository
    {
        public UserGroupEntity AddExtUserGroup(AddExtUserGroupDbRequest request)
        {
            this.@lock.EnterReadLock();
            try
            {
                byte[] signatureKey = dbSignatureKeyConfiguration.GetUserIdentitiesSignatureKey();

                IQueryable<SqlEntity> entities = ((ISqlDataContext)this.context).CreateEntities("main.UserGroups");
                SqlEntity sqlentity = ((IWithDataContext)entities).DataContext.CreateEntity("main.UserGroups");
                // Marking the entity Created and passing it to SubmitChangedEntity queues it as a
                // pending insert on the data context. The columns are then set on that same
                // object, and this method does not call a submit itself.
                sqlentity._State = EntityState.Created;
                ((IWithDataContext)entities).DataContext.SubmitChangedEntity(sqlentity);

                sqlentity.SetColumn("UserGroupId", request.UserGroupId._id.ToString());
                sqlentity.SetColumn("DisplayName", request.DisplayName);
                sqlentity.SetColumn("NameNormalized", this.normalizeName(request.DisplayName));
                sqlentity.SetColumn("IdpId", request.IdpId._id);
                ((IColumnHolder)sqlentity).SetColumnOption("ExtGroupPrincipalName", request.ExtGroupPrincipalName);
                sqlentity.SetColumn("ExtGroupObjectId", request.ExtGroupObjectId._value);
                // Every new group starts with State set to Enabled.
                sqlentity.SetColumn("State", "Enabled");
                ((IColumnHolder)sqlentity).SetColumnOption("Notes", request.Notes.Notes);
                // RowVersion and DocumentRev each get their own freshly generated version id, so
                // the two ids are generated independently.
                sqlentity.SetColumn("RowVersion", DocumentVersion.NewDocumentVersion(IdNotationGenerator.GenerateId(IdNotationConstants.document_version_id))._id.ToString());
                // LastUpdated and CreatedOn read UtcNow separately, so the two Unix-millisecond
                // values can differ slightly.
                sqlentity.SetColumn("LastUpdated", DateTimeUtil.ToUnixTimestampMilliseconds(System.DateTime.UtcNow));
                sqlentity.SetColumn("CreatedOn", DateTimeUtil.ToUnixTimestampMilliseconds(System.DateTime.UtcNow));
                ((IColumnHolder)sqlentity).SetColumnOption("LinkedByUserId", FSharpOption<string>.Some(request.LinkedBy._userId._id.ToString()));
                ((IColumnHolder)sqlentity).SetColumnOption("LinkedByUserName", FSharpOption<string>.Some(request.LinkedBy._login._value));
                sqlentity.SetColumn("SearchLookup", request.SearchLookup);
                sqlentity.SetColumn("DocumentRev", DocumentVersion.NewDocumentVersion(IdNotationGenerator.GenerateId(IdNotationConstants.document_version_id))._id.ToString());
                // With OnConflict.Throw, an insert that conflicts with an existing row raises an
                // error instead of updating that row.
                sqlentity.OnConflict = OnConflict.Throw;

                return UserGroupMapper.mapEntity(signatureKey, UserGroupMapper.setSignature(signatureKey, sqlentity));
            }
            finally
            {
                this.@lock.ExitReadLock();
            }
        }
    }
}
