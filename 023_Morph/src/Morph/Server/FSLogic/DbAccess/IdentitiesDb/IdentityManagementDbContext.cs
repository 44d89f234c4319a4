using System.Data;
using System.Data.SQLite;
using Morph.Server.FSLogic.Interfaces;
using Morph.Server.FSLogic.Interfaces.AuthorizationInterfaces;
using Morph.Server.FSLogic.Models.UserPermissions;

namespace Morph.Server.FSLogic.DbAccess.IdentitiesDb
{
    /// <summary>
    /// The identities store of the server (config/identities.db under the system folder): each scope
    /// gets a data context of its own over the file, with the repositories of users, logins, groups,
    /// roles, internal identities and sessions on it, all sharing one lock.
    /// </summary>
    public sealed class IdentityManagementDbContext : IIdentityManagementDbContext
    {
        private readonly string sqlFilePath;
        private readonly IDbSignatureKeyConfiguration dbSignatureKeyConfiguration;
        private readonly ICryptoUtil cryptoUtil;
        private readonly ISpaceRolePermissionsConfigurationReader spaceRolePermissionsConfigurationReader;
        private readonly ISyncReadWriteLock @lock = new SyncReadWriteLock();

        public IdentityManagementDbContext(string sqlFilePath, IDbSignatureKeyConfiguration dbSignatureKeyConfiguration, ICryptoUtil cryptoUtil,
            ISpaceRolePermissionsConfigurationReader spaceRolePermissionsConfigurationReader)
        {
            this.sqlFilePath = sqlFilePath;
            this.dbSignatureKeyConfiguration = dbSignatureKeyConfiguration;
            this.cryptoUtil = cryptoUtil;
            this.spaceRolePermissionsConfigurationReader = spaceRolePermissionsConfigurationReader;
        }

        /// <summary>Creates the tables that the file does not hold yet.</summary>
        public void Init() => IdentitiesDbSchema.Create(this.sqlFilePath);

        public IDbConnection CreateConnection() => new SQLiteConnection("Data Source=" + this.sqlFilePath);

        public IIdentityManagementDbScope CreateScope()
        {
            var context = new IdentitiesDataContextResolver(this.sqlFilePath).GetDataContext();
            return new IdentityManagementDbScope
            {
                @lock = this.@lock,
                context = context,
                UserAccounts = new UserAccountsRepository(this.@lock, this.dbSignatureKeyConfiguration, context),
                UserIntIdentities = new UserIntIdentitiesRepository(this.@lock, this.dbSignatureKeyConfiguration, context),
                UserIntPasswordHistory = new UserIntPasswordHistoryRepository(this.@lock, context),
                UserLogins = new UserLoginsRepository(this.@lock, this.dbSignatureKeyConfiguration, context),
                UserGroups = new UserGroupsRepository(this.@lock, this.dbSignatureKeyConfiguration, context),
                Roles = new RolesRepository(this.@lock, this.dbSignatureKeyConfiguration, context, this.spaceRolePermissionsConfigurationReader),
                RoleAssignments = new RoleAssignmentsRepository(this.@lock, this.dbSignatureKeyConfiguration, context),
                UserSessions = new UserSessionsRepository(this.@lock, this.dbSignatureKeyConfiguration, this.cryptoUtil, context),
            };
        }

        public void EnterReadLock() => this.@lock.EnterReadLock();

        public void ExitReadLock() => this.@lock.ExitReadLock();
    }
}
