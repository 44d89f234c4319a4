using System.Data;
using System.Threading;
using Morph.Scheduler;

#nullable disable
namespace Morph.Server.FSLogic.Interfaces;

/// <summary>
/// Database provider
/// </summary>
public interface IIdentityManagementDbContext
{
    /// <summary>
    /// Opens an identity scope; changes in it are kept only after Commit or CommitAsync.
    /// </summary>
    IIdentityManagementDbScope CreateScope();

    /// <summary>
    /// Initializes container by ensuring all required tables exist
    /// </summary>
    void Init();

    /// <summary>
    /// Creates a new instance of <see cref="IDbConnection"/>
    /// </summary>
    IDbConnection CreateConnection();


    /// <inheritdoc cref="LockPool.EnterReadLockAsync(System.Threading.CancellationToken)" />
    void EnterReadLock();
    /// <inheritdoc cref="LockPool.ExitReadLock()" />
    void ExitReadLock();
}
