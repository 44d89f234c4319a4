using System;
using System.Collections.Generic;
using System.Linq;
using FSharp.Data.Sql.Common;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Util;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.UsersRepositoryDbRequests;

namespace Morph.Server.FSLogic.DbAccess.IdentitiesDb
{
    /// <summary>
    /// The internal (password) identities of the identities store (main.UserIntIdentities, one row per
    /// user). Every public method enters the shared lock's read side for the whole call; writes stay
    /// pending in the data context until the scope commits. Rows are signed on every write and mapped
    /// Illegal when their signature fails; a row changed outside the repository is not updated.
    /// </summary>
    [Serializable]
    public class UserIntIdentitiesRepository : IUserIntIdentitiesRepository
    {
        private const string Table = "main.UserIntIdentities";

        internal ISyncReadWriteLock @lock;
        internal IDbSignatureKeyConfiguration dbSignatureKeyConfiguration;
        internal object context;

        public UserIntIdentitiesRepository(ISyncReadWriteLock @lock, IDbSignatureKeyConfiguration dbSignatureKeyConfiguration, object context)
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

        private SqlEntity tryFind(UserId userId)
        {
            var key = userId._id.ToString();
            return ((ISqlDataContext)this.context).CreateEntities(Table).AsEnumerable().FirstOrDefault(x => x.GetColumn<string>("UserId") == key);
        }

        private static SqlEntity failIfSignatureMismatch(byte[] signatureKey, SqlEntity row)
        {
            if (!new UserIntIdentitySignatureBuilder(signatureKey).FillFields(row).IsSignatureValid(((IColumnHolder)row).GetColumn<string>("Signature")))
                throw new Exception("User internal identity signature mismatch");
            return row;
        }

        private static IntIdentityEntity signAndMap(byte[] signatureKey, SqlEntity row)
        {
            row.SetColumn("DocumentRev", DocumentVersion.GenerateNew().AsString());
            row.SetColumn("Signature", new UserIntIdentitySignatureBuilder(signatureKey).FillFields(row).BuildSignature());
            return UserIntIdentityMapper.mapEntity(signatureKey, row);
        }

        private static FSharpOption<long> millis(FSharpOption<DateTime> value) =>
            value == null ? null : FSharpOption<long>.Some(DateTimeUtil.ToUnixTimestampMilliseconds(value.Value));

        /// <summary>Creates the identity or sets its new password; the sign-in counters start again.</summary>
        public IntIdentityEntity SetUserIntIdentity(SetUserIntIdentityDbRequest request) => this.read(signatureKey =>
        {
            var row = this.tryFind(request.Id);
            if (row == null)
            {
                var entities = ((ISqlDataContext)this.context).CreateEntities(Table);
                row = ((IWithDataContext)entities).DataContext.CreateEntity(Table);
                row._State = FSharp.Data.Sql.Common.EntityState.Created;
                ((IWithDataContext)entities).DataContext.SubmitChangedEntity(row);
                row.SetColumn("UserId", request.Id._id.ToString());
                row.OnConflict = OnConflict.Throw;
            }
            else
            {
                failIfSignatureMismatch(signatureKey, row);
            }

            var columns = (IColumnHolder)row;
            row.SetColumn("PasswordHash", request.PasswordHashBase64);
            row.SetColumn("BadLogonCount", 0L);
            columns.SetColumnOption("LastPasswordSet", FSharpOption<long>.Some(DateTimeUtil.ToUnixTimestampMilliseconds(request.At)));
            columns.SetColumnOption("LastPasswordSetByUserId", FSharpOption<string>.Some(request.By._userId._id.ToString()));
            columns.SetColumnOption("LastPasswordSetByUserName", FSharpOption<string>.Some(request.By._login._value));
            columns.SetColumnOption<long>("AccountLockoutTime", null);
            return signAndMap(signatureKey, row);
        });

        public FSharpOption<IntIdentityEntity> DeleteUserIntIdentity(DeleteUserIntIdentityDbRequest request) => this.read(signatureKey =>
        {
            var row = this.tryFind(request.userId);
            if (row == null) return null;
            row.Delete();
            return FSharpOption<IntIdentityEntity>.Some(UserIntIdentityMapper.mapEntity(signatureKey, row));
        });

        public FSharpOption<IntIdentityEntity> GetUserIntIdentity(UserId userId) => this.read(signatureKey =>
        {
            var row = this.tryFind(userId);
            return row == null ? null : FSharpOption<IntIdentityEntity>.Some(UserIntIdentityMapper.mapEntity(signatureKey, row));
        });

        public IntIdentityEntity[] GetUsersIntIdentity(UserId[] userIds) => this.read(signatureKey =>
        {
            var keys = new HashSet<string>(userIds.Select(x => x._id.ToString()));
            return ((ISqlDataContext)this.context).CreateEntities(Table).AsEnumerable()
                .Where(x => keys.Contains(x.GetColumn<string>("UserId")))
                .Select(x => UserIntIdentityMapper.mapEntity(signatureKey, x))
                .ToArray();
        });

        public void UpdateSigninCounters(UpdateSigninCountersDbRequest request) => this.read<Unit>(signatureKey =>
        {
            var row = failIfSignatureMismatch(signatureKey, this.tryFind(request.userId) ?? throw new Exception("User internal identity not found"));
            var columns = (IColumnHolder)row;
            row.SetColumn("BadLogonCount", (long)request.badLogonCount);
            columns.SetColumnOption("LastFailedSigninAttempt", millis(request.lastFailedSigninAttempt));
            columns.SetColumnOption("AccountLockoutTime", millis(request.accountLockoutTime));
            columns.SetColumnOption("LastSignin", millis(request.lastSignin));
            signAndMap(signatureKey, row);
            return null;
        });
    }
}
