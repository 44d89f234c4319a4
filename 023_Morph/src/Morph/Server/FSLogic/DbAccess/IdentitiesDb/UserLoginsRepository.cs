/*
 * Stores and reads user login links in the main.UserLogins table through an FSharp.Data.Sql data
 * context, and turns each row into a UserLoginEntity with a signature key. Every public method
 * enters the shared read lock, builds a query or changes a tracked row, maps or materialises the
 * result inside the lock, and exits the lock in a finally block. Write methods create, edit or
 * mark rows in the data context, and no method here calls SubmitUpdates on it. The private helpers
 * tryFindById and findAllWithUserId are called only from inside locked methods.
 */
using System;
using System.Linq;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using FSharp.Data.Sql.Common;

using App.Connectors;

using Morph.Server.FSLogic.Models.IdentitiesEntities;

using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.UsersRepositoryDbRequests;

using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.FSLogic.DbAccess.IdentitiesDb
{
    [global::System.Serializable]
    public partial class UserLoginsRepository : IUserLoginsRepository
    {
        /// <summary>
        /// Shared lock around every public method. Each method enters its read side and releases it
        /// in finally, and this includes the methods that change rows.
        /// </summary>
        internal ISyncReadWriteLock @lock;
        /// <summary>
        /// Supplies the signature key. Each method fetches the key per call and passes it to the
        /// mapping helper, which maps rows, signs them or checks their signature.
        /// </summary>
        internal IDbSignatureKeyConfiguration dbSignatureKeyConfiguration;
        /// <summary>
        /// Held as object and cast to ISqlDataContext at each use. Every query and every new row
        /// goes through this context.
        /// </summary>
        internal object context;

        public UserLoginEntity[] GetUserLogins(UserId userId)
        {
            // The lock is taken before the query is built and held until the array is filled,
            // because the query from findAllWithUserId is lazy.
            this.@lock.EnterReadLock();

            UserLoginEntity[] result;
            try
            {
                var signatureKey = dbSignatureKeyConfiguration.GetUserIdentitiesSignatureKey();
                var found = findAllWithUserId(userId);
                // ArrayModule.OfSeq enumerates the lazy query here, so the database read happens
                // under the lock. Returning the mapped sequence instead would run the read after
                // ExitReadLock. Each row is mapped with the key read just above.
                result = ArrayModule.OfSeq(SeqModule.Map(FuncConvert.FromFunc<SqlEntity, UserLoginEntity>(item => UserLoginEntityMappingHelper.mapEntity(signatureKey, item)), found));
            }
            finally
            {
                this.@lock.ExitReadLock();
            }

            return result;
        }

        /// <summary>
        /// Fetches logins for many users in one query, using the |=| (IN) operator over the ids as
        /// strings. There is no orderby, so the rows come in whatever order the database returns
        /// them.
        /// </summary>
        public UserLoginEntity[] GetUsersLogins(UserId[] userIds) {
            this.@lock.EnterReadLock();

            UserLoginEntity[] result;
            try {
                var signatureKey = dbSignatureKeyConfiguration.GetUserIdentitiesSignatureKey();
                
                // The null check is inside try, so when it throws the finally block still releases
                // the lock.
                if (userIds == null) {
                    throw new ArgumentNullException("array");
                }
                
                // Ids are turned into the same string form that the UserId column holds, which is
                // the UserId's _id via ToString, as in findAllWithUserId.
                var ids = new string[userIds.Length];
                for (var i = 0; i < ids.Length; ++i){
                    ids[i] = userIds[i]._id.ToString();
                }
                 
                var found =
                    from item in ((ISqlDataContext)context).CreateEntities("main.UserLogins")
                    where global::FSharp.Data.Sql.Operators.op_BarEqualsBar(((IColumnHolder)item).GetColumn<string>("UserId"), ids)
                    select item;

                // OfSeq runs the IN query and maps every row while the lock is still held.
                result = ArrayModule.OfSeq(SeqModule.Map(FuncConvert.FromFunc<SqlEntity, UserLoginEntity>(item => UserLoginEntityMappingHelper.mapEntity(signatureKey, item)), found));
            }
            finally {
                this.@lock.ExitReadLock();
            }
            
            return result;
        }

        /// <summary>
        /// Finds the logins of one identity provider by object id. A strict-id match is preferred,
        /// and a deferred-id match is the fallback.
        /// </summary>
        public UserLoginEntity[] QueryUserLogins(QueryUserLoginsDbRequest request)
        {
            this.@lock.EnterReadLock();

            UserLoginEntity[] result;
            try
            {
                // Despite its name, idAsString holds the IdP id, not a user id. It is passed to
                // both helper queries.
                var idAsString = request.idPId._id;

                var byStrictId = request.strictObjectId;
                var byDeferredId = request.deferredObjectId;

                System.Linq.IQueryable<SqlEntity> results;


                // At least one of the two ids must be set. With both null, the final else throws
                // before any query runs.
                if (byStrictId != null)
                {

                    var strictObjectId = byStrictId.Value;
                    var found =
                        ComparisonHelpers.UserLoginQueries.QueryByStrictObjectId(
                            this,
                            idAsString,
                            strictObjectId
                            );

                    // The fallback applies only when the strict query is empty and a deferred id
                    // exists. Example: strict id with no rows plus a deferred id gives found2.
                    // Strict id with rows gives found, even if a deferred id is also set. Strict
                    // id with no rows and no deferred id gives the empty found.
                    if (SeqModule.IsEmpty(found) && byDeferredId != null)
                    {

                        var deferredObjectId = byDeferredId.Value;
                        var found2 =
                            ComparisonHelpers.UserLoginQueries.QueryByDeferredObjectId(
                                this,
                                request,
                                idAsString,
                                deferredObjectId
                                );

                        results = found2;

                    }
                    else 
                        results = found;
                }
                else if (byDeferredId != null)
                {
                    // With no strict id, the deferred query alone decides the result.
                    var deferredObjectId = byDeferredId.Value;

                    var found =
                        ComparisonHelpers.UserLoginQueries.QueryByDeferredObjectId(
                            this,
                            request,
                            idAsString,
                            deferredObjectId
                            );

                    results = found;
                    

                }
                else throw new Exception("strictObjectId and deferredObjectId are both empty");

                // The key is fetched after the query is chosen, and mapping plus OfSeq then run
                // that query inside the lock.
                var signatureKey = dbSignatureKeyConfiguration.GetUserIdentitiesSignatureKey();
                result = ArrayModule.OfSeq(SeqModule.Map(FuncConvert.FromFunc<SqlEntity, UserLoginEntity>(item => UserLoginEntityMappingHelper.mapEntity(signatureKey, item)), results));
            }
            finally
            {
                this.@lock.ExitReadLock();
            }

            return result;
        }

        /// <summary>
        /// Lists every login of one identity provider, ordered by UserId and then UserLoginId, so
        /// the logins of one user sit together.
        /// </summary>
        public UserLoginEntity[] QueryUserLoginsByIdP(IdPId idPId) {
            this.@lock.EnterReadLock();

            UserLoginEntity[] result;
            try {
                var idPIdAsString = idPId._id;

                // IdPId's _id is already a string, so it is compared to the IdpId column without
                // ToString.
                var found =
                    from item in ((ISqlDataContext)context).CreateEntities("main.UserLogins")
                    where ((IColumnHolder)item).GetColumn<string>("IdpId") == idPIdAsString
                    orderby ((IColumnHolder)item).GetColumn<string>("UserId"), ((IColumnHolder)item).GetColumn<string>("UserLoginId")
                    select item;

                var signatureKey = dbSignatureKeyConfiguration.GetUserIdentitiesSignatureKey();
                result = ArrayModule.OfSeq(SeqModule.Map(FuncConvert.FromFunc<SqlEntity, UserLoginEntity>(item => UserLoginEntityMappingHelper.mapEntity(signatureKey, item)), found));
            }
            finally {
                this.@lock.ExitReadLock();
            }
            
            return result;
        }

        /// <summary>
        /// Creates a new login row from the request and returns it signed and mapped.
        /// </summary>
        public UserLoginEntity AddUserLogin(AddUserLoginDbRequest request)
        {
            this.@lock.EnterReadLock();

            UserLoginEntity result;
            try
            {
                var payload = request.dbDoc;
                var login = payload._login;
                var userId = payload._userId;

                // CreateEntities is used only to reach the underlying DataContext. The new row is
                // marked Created and registered with SubmitChangedEntity before any column is set,
                // so the SetColumn calls below change the already tracked entity.
                var entity = (global::FSharp.Data.Sql.Common.IWithDataContext)((ISqlDataContext)this.context).CreateEntities("main.UserLogins");
                var newEntity = entity.DataContext.CreateEntity("main.UserLogins");
                newEntity._State = EntityState.Created;
                entity.DataContext.SubmitChangedEntity(newEntity);

                var newItem = newEntity;

                // UserId comes from request.createdByUserId, while LinkedByUserId and
                // LinkedByUserName come from the payload's user id and login.
                newItem.SetColumn("UserId", request.createdByUserId._id.ToString());
                newItem.SetColumn("UserLoginId", request.createdUserLoginId._id.ToString());
                newItem.SetColumn("IdpId", request.idPId._id);

                // Each new row gets a freshly generated RowVersion id and a LastUpdated value in
                // Unix milliseconds taken from UTC now.
                newItem.SetColumn("RowVersion", DocumentVersion.NewDocumentVersion(IdNotationGenerator.GenerateId(IdNotationConstants.document_version_id))._id.ToString());
                newItem.SetColumn("LastUpdated", Morph.CSContracts.Util.DateTimeUtil.ToUnixTimestampMilliseconds(System.DateTime.UtcNow));

                ((IColumnHolder)newItem).SetColumnOption("LinkedByUserId", FSharpOption<string>.Some(userId._id.ToString()));
                ((IColumnHolder)newItem).SetColumnOption("LinkedByUserName", FSharpOption<string>.Some(login._value));
                newItem.SetColumn("UserPrincipalName", request.userPrincipalName);

                var strictObjectId = request.strictObjectId;
                var deferredObjectId = request.deferredObjectId;

                // A strict id wins: UserObjectId holds it and LinkType is Strict, and a deferred
                // id, if present, is also kept in its own two columns. With only a deferred id,
                // UserObjectId holds that id and LinkType is Deferred. With neither id, the method
                // throws.
                if (strictObjectId != null)
                {
                    var strictId = strictObjectId.Value;
                    var strictIdValue = strictId._value;

                    newItem.SetColumn("UserObjectId", strictIdValue);
                    newItem.SetColumn("LinkType", "Strict");

                    if (deferredObjectId != null)
                    {
                        // The normalized copy is lower-cased with the invariant culture and then
                        // trimmed, so " AbC " is stored as "abc" beside the original " AbC ".
                        var deferredIdValue = deferredObjectId.Value._value;
                        ((IColumnHolder)newItem).SetColumnOption("DeferredLinkObjectId", FSharpOption<string>.Some(deferredIdValue));
                        ((IColumnHolder)newItem).SetColumnOption("DeferredLinkObjectIdNormalized", FSharpOption<string>.Some(deferredIdValue.ToLowerInvariant().Trim()));
                    }
                }
                else if (deferredObjectId != null)
                {
                    // In the deferred-only path, the same deferred value fills both UserObjectId
                    // and the two deferred columns.
                    var deferredId = deferredObjectId.Value;
                    var deferredIdValue = deferredId._value;

                    newItem.SetColumn("UserObjectId", deferredIdValue);
                    var deferredIdValueOpt = FSharpOption<string>.Some(deferredIdValue);
                    ((IColumnHolder)newItem).SetColumnOption("DeferredLinkObjectId", deferredIdValueOpt);
                    ((IColumnHolder)newItem).SetColumnOption("DeferredLinkObjectIdNormalized", FSharpOption<string>.Some(deferredIdValue.ToLowerInvariant().Trim()));
                    newItem.SetColumn("LinkType", "Deferred");
                }
                else
                {
                    throw new Exception("both UserObjectId and DeferredObjectId are empty");
                }

                ((IColumnHolder)newItem).SetColumnOption("Notes", request.notes);
            
                var signatureKey = dbSignatureKeyConfiguration.GetUserIdentitiesSignatureKey();
                
                // A conflicting insert is set to throw.
                newItem.OnConflict = OnConflict.Throw;

                // setSignature runs after every column is set and returns the row, which mapEntity
                // then turns into the result.
                result = UserLoginEntityMappingHelper.mapEntity(signatureKey, UserLoginEntityMappingHelper.setSignature(signatureKey, newItem));
            }
            finally
            {
                this.@lock.ExitReadLock();
            }

            return result;
        }
        /// <summary>
        /// Marks the login that matches both ids as deleted and returns its values. The result is
        /// None (null) when no row matches.
        /// </summary>
        public FSharpOption<UserLoginEntity> DeleteUserLogin(DeleteUserLoginDbRequest request) {
            this.@lock.EnterReadLock();

            FSharpOption<UserLoginEntity> result;
            try
            {
                var stored = tryFindById(request.userId, request.loginId);
                if (stored != null)
                {
                    var item = stored.Value;
                    var signatureKey = dbSignatureKeyConfiguration.GetUserIdentitiesSignatureKey();
                    
                    // Delete only marks the tracked row, and the entity object keeps its column
                    // values, so mapEntity after it still yields the login's data.
                    item.Delete();

                    var update = UserLoginEntityMappingHelper.mapEntity(signatureKey, item);

                    result = FSharpOption<UserLoginEntity>.Some(update);
                }
                else
                {
                    result = null;
                }
            }
            finally
            {
                this.@lock.ExitReadLock();
            }

            return result;
        }

        /// <summary>
        /// Marks every login of the user as deleted and returns how many were marked. A user with
        /// no logins gives 0.
        /// </summary>
        public int DeleteAllUserLogins(UserId userId)
        {
            this.@lock.EnterReadLock();

            int result;
            try
            {
                var idAsString = userId._id.ToString();

                var found =
                    from item in ((ISqlDataContext)context).CreateEntities("main.UserLogins")
                    where ((IColumnHolder)item).GetColumn<string>("UserId") == idAsString
                    select item;

                // Materialising first means the query has finished before the loop marks rows
                // deleted.
                var items = ArrayModule.OfSeq(found);
                if (items == null)
                {
                    throw new ArgumentNullException("array");
                }
                else
                {
                    var resultItems = new global::FSharp.Data.Sql.Common.SqlEntity[items.Length];
                    var i = 0;
                    for (; i < items.Length; ++i)
                    {
                        var item = items[i];
                        
                        item.Delete();
                        resultItems[i] = item;
                    }
                    result = resultItems.Length;
                }

            }
            finally
            {
                this.@lock.ExitReadLock();
            }

            return result;
        }
        /// <summary>
        /// Records a sign-in time on an existing login after checking its stored signature, then
        /// signs the changed row again.
        /// </summary>
        public UserLoginEntity UpdateLastSignIn(UpdateUserLoginLastSignInDbRequest request) {
            this.@lock.EnterReadLock();

            UserLoginEntity result;
            try
            {
                var signatureKey = dbSignatureKeyConfiguration.GetUserIdentitiesSignatureKey();
                // OptionModule.Map applies failIfSignatureMismatch only when a row was found. None
                // stays None and leads to the exception in the else branch.
                var found = OptionModule.Map(FuncConvert.FromFunc<SqlEntity, SqlEntity>(item => UserLoginEntityMappingHelper.failIfSignatureMismatch(signatureKey, item)), tryFindById(request.userId, request.loginId));
                if (found != null)
                {
                    var item = found.Value;
                    // LastUpdated is set to now and LastSignin takes the request's time, both in
                    // Unix milliseconds. RowVersion is left unchanged here, unlike in
                    // UpgradeToStrictLogin.
                    item.SetColumn("LastUpdated", Morph.CSContracts.Util.DateTimeUtil.ToUnixTimestampMilliseconds(System.DateTime.UtcNow));
                    var lastSignInInt64 = Morph.CSContracts.Util.DateTimeUtil.ToUnixTimestampMilliseconds(request.lastSignIn);
                    ((IColumnHolder)item).SetColumnOption("LastSignin", FSharpOption<Int64>.Some(lastSignInInt64));
                    // The signature is recomputed over the edited row before mapping.
                    result = UserLoginEntityMappingHelper.mapEntity(signatureKey, UserLoginEntityMappingHelper.setSignature(signatureKey, item));
                }
                else
                {
                    throw new Exception($"Unable to find user login {request.loginId._id} for user {request.userId._id}");
                }
            }
            finally
            {
                this.@lock.ExitReadLock();
            }

            return result;
        }

        /// <summary>
        /// Turns a deferred login into a strict one by writing the command's user object id, after
        /// checking the row's signature and that the row belongs to the given identity provider.
        /// </summary>
        public UserLoginEntity UpgradeToStrictLogin(UpgradeUserLoginToStrictDbCommand dbCommand) {
            this.@lock.EnterReadLock();

            UserLoginEntity result;
            try
            {
                var signatureKey = dbSignatureKeyConfiguration.GetUserIdentitiesSignatureKey();
                var found = OptionModule.Map(FuncConvert.FromFunc<SqlEntity, SqlEntity>(item => UserLoginEntityMappingHelper.failIfSignatureMismatch(signatureKey, item)), tryFindById(dbCommand.userId, dbCommand.loginId));
                if (found != null)
                {
                    var item = found.Value;
                    var idpId = ((IColumnHolder)item).GetColumn<string>("IdpId");
                    // A login of another identity provider gets the same message as a missing row.
                    if (string.Equals(idpId, dbCommand.idPId._id))
                    {
                        // RowVersion, LastUpdated and UserPrincipalName are set on the tracked row
                        // before the link type is checked.
                        item.SetColumn("RowVersion", Morph.Server.FSLogic.Models.DocumentVersion.NewDocumentVersion(IdNotationGenerator.GenerateId(IdNotationConstants.document_version_id))._id.ToString());
                        item.SetColumn("LastUpdated", Morph.CSContracts.Util.DateTimeUtil.ToUnixTimestampMilliseconds(System.DateTime.UtcNow));
                        item.SetColumn("UserPrincipalName", dbCommand.userPrincipalName);
                        
                        var linkType = ((IColumnHolder)item).GetColumn<string>("LinkType");
                        // Only rows whose LinkType is exactly "Deferred" are upgraded. A Strict
                        // row, or a row with any other value, throws.
                        if (string.Equals(linkType, "Deferred"))
                        {
                            item.SetColumn("UserObjectId", dbCommand.userObjectId._value);
                            item.SetColumn("LinkType", "Strict");
                        }
                        else
                        {
                            var errMsg = $"Unable to update user login {dbCommand.loginId._id} for user {dbCommand.userId._id} due to userLogin is already strict";
                            throw new Exception(errMsg);
                        }

                        item.OnConflict = OnConflict.Throw;
                        // Setting OnConflict before signing matches AddUserLogin, and the
                        // re-signed row is then mapped into the result.
                        result = UserLoginEntityMappingHelper.mapEntity(signatureKey, UserLoginEntityMappingHelper.setSignature(signatureKey, item));
                    }
                    else
                    {
                        throw new Exception($"Unable to find user login {dbCommand.loginId._id} for user {dbCommand.userId._id} with IdPId {dbCommand.idPId._id}");
                    }
                }
                else
                {
                    throw new Exception($"Unable to find user login {dbCommand.loginId._id} for user {dbCommand.userId._id} with IdPId {dbCommand.idPId._id}");
                }
            }
            finally
            {
                this.@lock.ExitReadLock();
            }

            return result;
        }

        /// <summary>
        /// SingleOrDefault over options returns the row wrapped in Some, or null (None) when
        /// nothing matches. It throws when more than one row has the same UserLoginId and UserId.
        /// </summary>
        internal FSharpOption<global::FSharp.Data.Sql.Common.SqlEntity> tryFindById(UserId userId, UserLoginId loginId)
        {
            var loginIdAsString = loginId._id.ToString();
            var userIdAsString = userId._id.ToString();

            return (
                from item in ((ISqlDataContext)this.context).CreateEntities("main.UserLogins")
                where ((IColumnHolder)item).GetColumn<string>("UserLoginId") == loginIdAsString
                    && ((IColumnHolder)item).GetColumn<string>("UserId") == userIdAsString
                select FSharpOption<SqlEntity>.Some(item)
                ).SingleOrDefault();
        }

        /// <summary>
        /// Returns an unexecuted query ordered by UserPrincipalName and then UserLoginId. The
        /// caller must enumerate it while holding the lock.
        /// </summary>
        internal IQueryable<SqlEntity> findAllWithUserId(UserId id)
        {
            var idAsString = id._id.ToString();

            return
                from item in ((ISqlDataContext)this.context).CreateEntities("main.UserLogins")
                where ((IColumnHolder)item).GetColumn<string>("UserId") == idAsString
                orderby ((IColumnHolder)item).GetColumn<string>("UserPrincipalName"), ((IColumnHolder)item).GetColumn<string>("UserLoginId")
                select item;
        }
    }
}
