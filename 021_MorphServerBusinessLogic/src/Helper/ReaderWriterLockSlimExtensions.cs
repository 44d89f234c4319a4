using System;
using System.Threading;

namespace Morph.Server.BusinessLogic.Helper
{
    /// <summary>
    /// Takes a read or write lock of a <see cref="ReaderWriterLockSlim"/> for a <c>using</c> scope:
    /// the lock is held until the returned handle is disposed.
    /// </summary>
    public static class ReaderWriterLockSlimExtensions
    {
        public static IDisposable UseReadLock(this ReaderWriterLockSlim readerWriterLock)
        {
            readerWriterLock.EnterReadLock();
            return new LockRelease(readerWriterLock.ExitReadLock);
        }

        public static IDisposable UseWriteLock(this ReaderWriterLockSlim readerWriterLock)
        {
            readerWriterLock.EnterWriteLock();
            return new LockRelease(readerWriterLock.ExitWriteLock);
        }

        private sealed class LockRelease(Action release) : IDisposable
        {
            private Action? _release = release;

            public void Dispose() => Interlocked.Exchange(ref _release, null)?.Invoke();
        }
    }
}
