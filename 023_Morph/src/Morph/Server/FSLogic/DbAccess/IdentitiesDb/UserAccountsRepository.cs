using System;
using System.Collections.Generic;
using System.Linq;
using FSharp.Data.Sql.Common;
using Microsoft.FSharp.Core;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Models;
using Morph.Server.FSLogic.Models.IdentitiesEntities;
using Morph.Server.FSLogic.Models.UsersRepositoryDbRequests;

namespace Morph.Server.FSLogic.DbAccess.IdentitiesDb
{
    /// <summary>
    /// The user accounts of the identities store (main.UserAccounts). Every public method enters the
    /// shared lock's read side for the whole call; writes stay pending in the data context until the
    /// scope commits. Rows are signed on every write and mapped Illegal when their signature fails.
    /// </summary>
    [Serializable]
    public class UserAccountsRepository : IUserAccountsRepository
    {
        private const string Table = "main.UserAccounts";

        internal ISyncReadWriteLock @lock;
        internal IDbSignatureKeyConfiguration dbSignatureKeyConfiguration;
        internal object context;

        public UserAccountsRepository(ISyncReadWriteLock @lock, IDbSignatureKeyConfiguration dbSignatureKeyConfiguration, object context)
        {
            this.@lock = @lock;
            this.dbSignatureKeyConfiguration = dbSignatureKeyConfiguration;
            this.context = context;
        }

        private IQueryable<SqlEntity> rows() => ((ISqlDataContext)this.context).CreateEntities(Table);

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

        private static FSharpOption<string> normalizeEmail(FSharpOption<string> email) =>
            email == null ? null : FSharpOption<string>.Some(email.Value.Trim().ToLowerInvariant());

        private FSharpOption<SqlEntity> tryFindById(UserId id)
        {
            var key = id._id.ToString();
            var found = this.rows().FirstOrDefault(x => x.GetColumn<string>("Id") == key);
            return found == null ? null : FSharpOption<SqlEntity>.Some(found);
        }

        /// <summary>Finds the row to change; a missing row or one changed outside the repository fails.</summary>
        private SqlEntity findForUpdate(byte[] signatureKey, UserId id)
        {
            var found = this.tryFindById(id);
            if (found == null) throw new Exception("User account not found");
            var row = found.Value;
            if (!new UserAccountSignatureBuilder(signatureKey).FillFields(row).IsSignatureValid(((IColumnHolder)row).GetColumn<string>("Signature")))
                throw new Exception("User account signature mismatch");
            return row;
        }

        /// <summary>Stamps the change time, signs the row as it stands and returns it mapped.</summary>
        private static UserAccountEntity signAndMap(byte[] signatureKey, SqlEntity row)
        {
            row.SetColumn("LastUpdated", DateTimeUtil.ToUnixTimestampMilliseconds(DateTime.UtcNow));
            row.SetColumn("Signature", new UserAccountSignatureBuilder(signatureKey).FillFields(row).BuildSignature());
            return UserAccountEntityMapper.mapEntity(signatureKey, row);
        }

        private static void setContent(SqlEntity row, UserAccountContent content)
        {
            var columns = (IColumnHolder)row;
            row.SetColumn("UserName", content.UserName.AsString());
            row.SetColumn("UserNameNormalized", content.UserName.NormalizedValue);
            columns.SetColumnOption("FullName", content.FullName);
            columns.SetColumnOption("Email", content.Email);
            columns.SetColumnOption("EmailNormalized", normalizeEmail(content.Email));
            columns.SetColumnOption("Notes", content.Notes);
            row.SetColumn("State", content.State.AsDbString());
        }

        /// <summary>One page and whether more rows follow: one row beyond the page is read to tell.</summary>
        private static Tuple<UserAccountEntity[], bool> page(byte[] signatureKey, IEnumerable<SqlEntity> ordered, int skip, int take)
        {
            var result = ordered.Skip(skip).Take(take + 1).Select(x => UserAccountEntityMapper.mapEntity(signatureKey, x)).ToArray();
            return result.Length > take
                ? Tuple.Create(result.Take(take).ToArray(), true)
                : Tuple.Create(result, false);
        }

        private static IEnumerable<SqlEntity> orderByUserName(IEnumerable<SqlEntity> rows, SortOrder sortOrder) =>
            sortOrder == SortOrder.Descending
                ? rows.OrderByDescending(x => x.GetColumn<string>("UserNameNormalized"), StringComparer.Ordinal)
                : rows.OrderBy(x => x.GetColumn<string>("UserNameNormalized"), StringComparer.Ordinal);

        public UserAccountEntity CreateUser(CreateUserAccountDbRequest request) => this.read(signatureKey =>
        {
            var entities = this.rows();
            var row = ((IWithDataContext)entities).DataContext.CreateEntity(Table);
            row._State = EntityState.Created;
            ((IWithDataContext)entities).DataContext.SubmitChangedEntity(row);

            row.SetColumn("Id", request.userId._id.ToString());
            setContent(row, request.content);
            row.SetColumn("RowVersion", DocumentVersion.GenerateNew().AsString());
            row.SetColumn("DocumentRev", DocumentVersion.GenerateNew().AsString());
            row.SetColumn("SearchLookup", request.SearchLookup);
            row.SetColumn("PermissionsXml", request.permissions.ToDbString());
            // A second account with the same user name fails on save.
            row.OnConflict = OnConflict.Throw;
            return signAndMap(signatureKey, row);
        });

        public IEnumerable<UserAccountEntity> GetAll() => this.read(signatureKey =>
            this.rows().AsEnumerable().Select(x => UserAccountEntityMapper.mapEntity(signatureKey, x)).ToArray());

        public FSharpOption<UserAccountEntity> GetById(UserId id) => this.read(signatureKey =>
        {
            var found = this.tryFindById(id);
            return found == null ? null : FSharpOption<UserAccountEntity>.Some(UserAccountEntityMapper.mapEntity(signatureKey, found.Value));
        });

        public UserAccountEntity[] GetByIds(IEnumerable<UserId> id) => this.read(signatureKey =>
        {
            var keys = new HashSet<string>(id.Select(x => x._id.ToString()));
            return this.rows().AsEnumerable().Where(x => keys.Contains(x.GetColumn<string>("Id")))
                .Select(x => UserAccountEntityMapper.mapEntity(signatureKey, x)).ToArray();
        });

        public Tuple<UserAccountEntity[], bool> GetManyByIdPId(IdPId idPId, OrderedSkipTakePaging<UsersLookupListOrderBy> paging) => this.read(signatureKey =>
        {
            var users = this.rows().AsEnumerable()
                .Where(x => UserAccountEntityMapper.mapIdentityProvidersList(((IColumnHolder)x).GetColumnOption<string>("IdentityProviders")).Any(p => p._id == idPId._id));
            return page(signatureKey, orderByUserName(users, paging.SortOrder), paging.Skip, paging.Take);
        });

        public FSharpOption<UserAccountEntity> GetByUserName(UserName userName) => this.read(signatureKey =>
        {
            var normalized = userName.NormalizedValue;
            var found = this.rows().FirstOrDefault(x => x.GetColumn<string>("UserNameNormalized") == normalized);
            return found == null ? null : FSharpOption<UserAccountEntity>.Some(UserAccountEntityMapper.mapEntity(signatureKey, found));
        });

        public void DropUser(DropUserAccountDbRequest request) => this.read<Unit>(signatureKey =>
        {
            var found = this.tryFindById(request.userId);
            if (found == null) throw new Exception("User account not found");
            found.Value.Delete();
            return null;
        });

        public UserAccountEntity UpdateUser(UpdateUserAccountDbRequest request) => this.read(signatureKey =>
        {
            var row = this.findForUpdate(signatureKey, request.userId);
            setContent(row, request.content);
            row.SetColumn("SearchLookup", request.searchLookup);
            return signAndMap(signatureKey, row);
        });

        public UserAccountEntity UpdateUserProviders(UpdateUserProvidersDbRequest request) => this.read(signatureKey =>
        {
            var row = this.findForUpdate(signatureKey, request.userId);
            ((IColumnHolder)row).SetColumnOption("IdentityProviders", UserAccountEntityMapper.joinIdentityProvidersList(request.providers));
            row.SetColumn("SearchLookup", request.searchLookup);
            return signAndMap(signatureKey, row);
        });

        public UserAccountEntity UpdateUserPermissions(UpdateUserPermissionsDbRequest request) => this.read(signatureKey =>
        {
            var row = this.findForUpdate(signatureKey, request.userId);
            row.SetColumn("PermissionsXml", request.permissions.ToDbString());
            return signAndMap(signatureKey, row);
        });

        public UserAccountEntity UpdateLastSignIn(UpdateUserLastSignInDbRequest request) => this.read(signatureKey =>
        {
            var row = this.findForUpdate(signatureKey, request.userId);
            ((IColumnHolder)row).SetColumnOption("LastSignin", FSharpOption<long>.Some(DateTimeUtil.ToUnixTimestampMilliseconds(request.lastSignIn)));
            return signAndMap(signatureKey, row);
        });

        /// <summary>Users whose name starts with the given one, by name.</summary>
        public Tuple<UserAccountEntity[], bool> AutoSuggest(FSharpOption<UserName> userName, int offset, int limit) => this.read(signatureKey =>
        {
            var users = this.rows().AsEnumerable();
            if (userName != null)
            {
                var prefix = userName.Value.NormalizedValue;
                users = users.Where(x => x.GetColumn<string>("UserNameNormalized").StartsWith(prefix, StringComparison.Ordinal));
            }
            return page(signatureKey, orderByUserName(users, SortOrder.Ascending), offset, limit);
        });

        /// <summary>
        /// Users whose search text holds every word of the query, the words made as the search text's (lower case, no
        /// diacritics), as the users dashboard's query matches them.
        /// </summary>
        public Tuple<UserAccountEntity[], bool> Lookup(FSharpOption<string> query, OrderedSkipTakePaging<UsersLookupListOrderBy> paging) => this.read(signatureKey =>
        {
            var users = this.rows().AsEnumerable();
            if (query != null)
            {
                var tokens = Morph.Server.BusinessLogic.Services.LookupStringComposerBase.BuildSearchTokens(query.Value);
                users = users.Where(x => tokens.All(t => (x.GetColumn<string>("SearchLookup") ?? string.Empty).Contains(t, StringComparison.OrdinalIgnoreCase)));
            }
            return page(signatureKey, orderByUserName(users, paging.SortOrder), paging.Skip, paging.Take);
        });

        public UsersMetrics GetMetrics() => this.read(_ => new UsersMetrics(this.rows().Count()));
    }
}
