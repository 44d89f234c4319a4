using System;
using System.Linq;
using FSharp.Data.Sql.Common;
using Microsoft.FSharp.Core;
using Morph.CSContracts.Util;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.UsersRepositoryDbRequests;

namespace Morph.Server.FSLogic.DbAccess.IdentitiesDb
{
    /// <summary>
    /// The kept user sessions of the identities store (main.UserSessions, one row per session). Rows
    /// are signed with the identities signature key on every write; the session data column is
    /// encrypted with the internal identities crypt key. Writes stay pending in the data context
    /// until the scope commits.
    /// </summary>
    [Serializable]
    public class UserSessionsRepository : IUserSessionsRepository
    {
        private const string Table = "main.UserSessions";

        internal ISyncReadWriteLock @lock;
        internal IDbSignatureKeyConfiguration dbSignatureKeyConfiguration;
        internal ICryptoUtil cryptoUtil;
        internal object context;

        public UserSessionsRepository(ISyncReadWriteLock @lock, IDbSignatureKeyConfiguration dbSignatureKeyConfiguration, ICryptoUtil cryptoUtil, object context)
        {
            this.@lock = @lock;
            this.dbSignatureKeyConfiguration = dbSignatureKeyConfiguration;
            this.cryptoUtil = cryptoUtil;
            this.context = context;
        }

        private UserSessionEntityMapper Mapper() =>
            new UserSessionEntityMapper(this.dbSignatureKeyConfiguration.GetUserIdentitiesSignatureKey(), this.dbSignatureKeyConfiguration.GetInternalIdPHashCryptKey(), this.cryptoUtil);

        private T read<T>(Func<T> body)
        {
            this.@lock.EnterReadLock();
            try
            {
                return body();
            }
            finally
            {
                this.@lock.ExitReadLock();
            }
        }

        private SqlEntity[] rows() => ((ISqlDataContext)this.context).CreateEntities(Table).AsEnumerable().ToArray();

        private SqlEntity tryFind(UserSessionId userSessionId)
        {
            var key = userSessionId._id;
            return rows().FirstOrDefault(x => x.GetColumn<string>("UserSessionId") == key);
        }

        private UserSessionEntity signAndMap(SqlEntity row)
        {
            row.SetColumn("LastUpdated", DateTimeUtil.ToUnixTimestampMilliseconds(DateTime.UtcNow));
            row.SetColumn("Signature", new UserSessionSignatureBuilder(this.dbSignatureKeyConfiguration.GetUserIdentitiesSignatureKey()).FillFields(row).BuildSignature());
            return Mapper().mapEntity(row);
        }

        private SqlEntity failIfSignatureMismatch(SqlEntity row)
        {
            if (!new UserSessionSignatureBuilder(this.dbSignatureKeyConfiguration.GetUserIdentitiesSignatureKey()).FillFields(row).IsSignatureValid(((IColumnHolder)row).GetColumn<string>("Signature")))
                throw new Exception("User session signature mismatch");
            return row;
        }

        /// <summary>The sessions in creation order; a row that cannot be read comes back as its id and error.</summary>
        public FSharpResult<UserSessionEntity, Tuple<string, Exception>>[] ReadBulkSafe(int skip, int take) => this.read(() =>
        {
            var mapper = Mapper();
            return rows().OrderBy(x => x.GetColumn<long>("CreatedOn")).Skip(skip).Take(take).Select(x =>
            {
                try
                {
                    return FSharpResult<UserSessionEntity, Tuple<string, Exception>>.NewOk(mapper.mapEntity(x));
                }
                catch (Exception ex)
                {
                    return FSharpResult<UserSessionEntity, Tuple<string, Exception>>.NewError(Tuple.Create(x.GetColumn<string>("UserSessionId"), ex));
                }
            }).ToArray();
        });

        public FSharpOption<UserSessionEntity> Delete(UserSessionId userSessionId) => this.read(() =>
        {
            var row = this.tryFind(userSessionId);
            if (row == null) return null;
            var entity = Mapper().mapEntity(row);
            row.Delete();
            return FSharpOption<UserSessionEntity>.Some(entity);
        });

        public UserSessionEntity Create(CreateSessionDbCommand command) => this.read(() =>
        {
            var entities = ((ISqlDataContext)this.context).CreateEntities(Table);
            var row = ((IWithDataContext)entities).DataContext.CreateEntity(Table);
            row._State = EntityState.Created;
            ((IWithDataContext)entities).DataContext.SubmitChangedEntity(row);
            row.OnConflict = OnConflict.Throw;
            var columns = (IColumnHolder)row;
            row.SetColumn("UserSessionId", command.UserSessionId._id);
            row.SetColumn("UserId", command.UserId._id);
            columns.SetColumnOption("UserLoginId", command.UserLoginId == null ? null : FSharpOption<string>.Some(command.UserLoginId.Value.AsString()));
            row.SetColumn("IdpId", command.IdPId.AsString());
            row.SetColumn("CreatedOn", DateTimeUtil.ToUnixTimestampMilliseconds(command.CreatedOn));
            columns.SetColumnOption<long>("LastRenewal", null);
            row.SetColumn("ValidTill", DateTimeUtil.ToUnixTimestampMilliseconds(command.ValidTill));
            row.SetColumn("SessionDataXml", this.cryptoUtil.EncryptAes256StringSalted(command.SessionData.ToDbString(), this.dbSignatureKeyConfiguration.GetInternalIdPHashCryptKey()));
            row.SetColumn("State", SessionState.Active.AsDbString());
            columns.SetColumnOption<string>("CloseReason", null);
            columns.SetColumnOption<string>("LastRenewalIp", null);
            return this.signAndMap(row);
        });

        public UserSessionEntity Renew(RenewSessionDbCommand command) => this.read(() =>
        {
            var row = failIfSignatureMismatch(this.tryFind(command.UserSessionId) ?? throw new Exception("User session not found"));
            var columns = (IColumnHolder)row;
            columns.SetColumnOption("LastRenewal", FSharpOption<long>.Some(DateTimeUtil.ToUnixTimestampMilliseconds(command.RenewedOn)));
            row.SetColumn("ValidTill", DateTimeUtil.ToUnixTimestampMilliseconds(command.ValidTill));
            columns.SetColumnOption("LastRenewalIp", command.IpAddress == null ? null : FSharpOption<string>.Some(command.IpAddress.ToString()));
            return this.signAndMap(row);
        });

        public FSharpOption<UserSessionEntity> Close(CloseSessionsDbCommand command) => this.read(() =>
        {
            var row = this.tryFind(command.UserSessionId);
            if (row == null) return null;
            failIfSignatureMismatch(row);
            row.SetColumn("State", SessionState.Closed.AsDbString());
            ((IColumnHolder)row).SetColumnOption("CloseReason", FSharpOption<string>.Some(command.CloseReason));
            return FSharpOption<UserSessionEntity>.Some(this.signAndMap(row));
        });

        public int Cleanup(CleanupSessionsDbCommand command) => this.read(() =>
        {
            var before = DateTimeUtil.ToUnixTimestampMilliseconds(command.ValidTillBefore);
            var removed = rows().Where(x => x.GetColumn<string>("State") == SessionState.Closed.AsDbString() || x.GetColumn<long>("ValidTill") < before).ToArray();
            foreach (var row in removed)
            {
                row.Delete();
            }

            return removed.Length;
        });
    }
}
