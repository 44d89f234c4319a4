using System.Threading;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.FSLogic
{
    /// <summary>
    /// The read/write lock a database session shares among its scopes and repositories: readers run
    /// together, a commit takes the upgradeable and then the write side.
    /// </summary>
    public sealed class SyncReadWriteLock : ISyncReadWriteLock
    {
        private readonly ReaderWriterLockSlim inner = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        public void EnterReadLock() => this.inner.EnterReadLock();

        public void ExitReadLock() => this.inner.ExitReadLock();

        public void EnterUpgradeableReadLock() => this.inner.EnterUpgradeableReadLock();

        public void ExitUpgradeableReadLock() => this.inner.ExitUpgradeableReadLock();

        public void EnterWriteLock() => this.inner.EnterWriteLock();

        public void ExitWriteLock() => this.inner.ExitWriteLock();
    }
}
