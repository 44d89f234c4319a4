namespace Morph.Server.FSLogic.Interfaces;

/// <summary>
/// Gives the read/write lock of a store by its key (a database file): every context over one store shares
/// one lock.
/// </summary>
public interface ISyncReadWriteLockFactory
{
    ISyncReadWriteLock GetLock(string key);
}
