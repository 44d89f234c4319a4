/*
 * Declares paired enter and exit calls for read, upgradeable read, and write locking.
 */
namespace Morph.Server.FSLogic.Interfaces;

public interface ISyncReadWriteLock
{
    void EnterReadLock();

    void ExitReadLock();

    void EnterUpgradeableReadLock();

    void ExitUpgradeableReadLock();

    void EnterWriteLock();

    void ExitWriteLock();
}
