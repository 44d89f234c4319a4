/*
 * Groups the identity repositories (accounts, logins, groups, roles, role assignments, sessions,
 * storage versions, user identities and password history) behind one unit of work over a single
 * data context. Callers reach the repositories through the public properties or through the
 * interface, and stage changes. They then call Commit to submit the context's pending changes
 * under the lock's write side, or Rollback or Dispose to discard them. Both property sets return
 * the same fields, so either view hands out the same repository objects.
 */
using System.Threading.Tasks;
using FSharp.Data.Sql.Common;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.FSLogic.DbAccess.IdentitiesDb {

    [global::System.Serializable]
    public class IdentityManagementDbScope : IIdentityManagementDbScope, global::System.IDisposable {

    /// <summary>
    /// Commit and CommitAsync enter its upgradeable read side and then its write side around each
    /// submit. Nothing in this class assigns it, so it has to be set before the first commit.
    /// </summary>
    internal ISyncReadWriteLock @lock;

    /// <summary>
    /// Typed as object and cast to ISqlDataContext on each use, so a value of another type makes
    /// Commit, Rollback and Dispose throw an InvalidCastException. Commit, Rollback and Dispose all
    /// act on the changes pending on this one context.
    /// </summary>
    internal object context;

    internal IConfigurationsStorageVersionsRepository ConfigurationStorageVersions;

    public IConfigurationsStorageVersionsRepository StorageVersionsRepository {

        [global::System.Diagnostics.DebuggerNonUserCode()]
        get {
            return this.ConfigurationStorageVersions;
        }
    }

    internal IUserAccountsRepository UserAccounts;

    public IUserAccountsRepository UsersRepository {

        [global::System.Diagnostics.DebuggerNonUserCode()]
        get {
            return this.UserAccounts;
        }
    }

    internal IUserIntIdentitiesRepository UserIntIdentities;

    public IUserIntIdentitiesRepository EMLocalIdentitiesRepository {

        [global::System.Diagnostics.DebuggerNonUserCode()]
        get {
            return this.UserIntIdentities;
        }
    }

    internal IUserIntPasswordHistoryRepository UserIntPasswordHistory;

    public IUserIntPasswordHistoryRepository EMLocalPasswordHistoryRepository {

        [global::System.Diagnostics.DebuggerNonUserCode()]
        get {
            return this.UserIntPasswordHistory;
        }
    }

    internal IUserLoginsRepository UserLogins;

    public IUserLoginsRepository UserLoginsRepository {

        [global::System.Diagnostics.DebuggerNonUserCode()]
        get {
            return this.UserLogins;
        }
    }

    internal IUserGroupsRepository UserGroups;

    public IUserGroupsRepository UserGroupsRepository {

        [global::System.Diagnostics.DebuggerNonUserCode()]
        get {
            return this.UserGroups;
        }
    }

    internal IRolesRepository Roles;

    public IRolesRepository RolesRepository {

        [global::System.Diagnostics.DebuggerNonUserCode()]
        get {
            return this.Roles;
        }
    }

    internal IRoleAssignmentsRepository RoleAssignments;

    public IRoleAssignmentsRepository RoleAssignmentsRepository {

        [global::System.Diagnostics.DebuggerNonUserCode()]
        get {
            return this.RoleAssignments;
        }
    }

    internal IUserSessionsRepository UserSessions;

    public IUserSessionsRepository UserSessionsRepository {

        [global::System.Diagnostics.DebuggerNonUserCode()]
        get {
            return this.UserSessions;
        }
    }

    /// <summary>
    /// The nested try/finally blocks release the write lock before the upgradeable one. They
    /// release the upgradeable one even when EnterWriteLock or SubmitPendingChanges throws, and an
    /// exception from submitting still reaches the caller after both exits.
    /// </summary>
    public void Commit() {
            this.@lock.EnterUpgradeableReadLock();
        try {
            this.@lock.EnterWriteLock();
            try {
                ((ISqlDataContext)this.context).SubmitPendingChanges();
            }
            finally {
                this.@lock.ExitWriteLock();
            }
        }
        finally {
            this.@lock.ExitUpgradeableReadLock();
        }
    }

    /// <summary>
    /// Runs the same locked submit synchronously on the calling thread and returns an already
    /// completed task. Awaiting it therefore never yields, and an exception from submitting is
    /// thrown by the call itself rather than carried in the task.
    /// </summary>
    public Task CommitAsync() {
            this.@lock.EnterUpgradeableReadLock();
        try {
            this.@lock.EnterWriteLock();
            try {
                ((ISqlDataContext)this.context).SubmitPendingChanges();
            }
            finally {
                this.@lock.ExitWriteLock();
            }
        }
        finally {
            this.@lock.ExitUpgradeableReadLock();
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// Discards staged changes without taking the lock, unlike Commit.
    /// </summary>
    public void Rollback() {
            ((ISqlDataContext)this.context).ClearPendingChanges();
    }

    /// <summary>
    /// Disposing also clears pending changes, so a scope disposed before Commit loses its staged
    /// work. As an explicit implementation it is reached only through IDisposable, for example by a
    /// using block.
    /// </summary>
    void global::System.IDisposable.Dispose() {
            ((ISqlDataContext)this.context).ClearPendingChanges();
    }

    /// <summary>
    /// These explicit properties return the same fields as the public ones. The interface names
    /// UserIntIdentitiesRepository and UserIntPasswordHistoryRepository map to the fields behind
    /// EMLocalIdentitiesRepository and EMLocalPasswordHistoryRepository.
    /// </summary>
    IConfigurationsStorageVersionsRepository IIdentityManagementDbScope.StorageVersionsRepository {

        get {
            return this.ConfigurationStorageVersions;
        }
    }

    IUserIntIdentitiesRepository IIdentityManagementDbScope.UserIntIdentitiesRepository {

        get {
            return this.UserIntIdentities;
        }
    }

    IUserIntPasswordHistoryRepository IIdentityManagementDbScope.UserIntPasswordHistoryRepository {

        get {
            return this.UserIntPasswordHistory;
        }
    }

    IUserAccountsRepository IIdentityManagementDbScope.UsersRepository {

        get {
            return this.UserAccounts;
        }
    }

    IUserLoginsRepository IIdentityManagementDbScope.UserLoginsRepository {
        get {
            return this.UserLogins;
        }
    }

    IUserGroupsRepository IIdentityManagementDbScope.UserGroupsRepository {

        get {
            return this.UserGroups;
        }
    }

    IRolesRepository IIdentityManagementDbScope.RolesRepository {

        get {
            return this.Roles;
        }
    }

    IRoleAssignmentsRepository IIdentityManagementDbScope.RoleAssignmentsRepository {

        get {
            return this.RoleAssignments;
        }
    }

    IUserSessionsRepository IIdentityManagementDbScope.UserSessionsRepository {

        get {
            return this.UserSessions;
        }
    }

    /// <summary>
    /// Forwards to the public Commit, so interface callers get the same locking and release order.
    /// </summary>
    void IDbScope.Commit() {
            IdentityManagementDbScope scope = this;
        scope.Commit();
    }

    Task IDbScope.CommitAsync() {
            IdentityManagementDbScope scope = this;
        return scope.CommitAsync();
    }

    /// <summary>
    /// Repeats the body of Rollback instead of calling it, so a change to one has to be made in
    /// both.
    /// </summary>
    void IDbScope.Rollback() {
            ((ISqlDataContext)this.context).ClearPendingChanges();
    }

    }
}
