using System;
using System.IO;
using System.Threading;

namespace Morph.DataDrivers.Hibc
{
    /// <summary>
    /// A lock on a file shared by writers: a file named after it with ".lock" added, held open for no
    /// one else, and deleted when the lock is released.
    /// </summary>
    public static class LockfileUtils
    {
        /// <summary>How long to wait for the lock in all, and how long between two attempts.</summary>
        public sealed class LockingArgs
        {
            public LockingArgs(TimeSpan timeout, TimeSpan retryInterval)
            {
                Timeout = timeout;
                RetryInterval = retryInterval;
            }

            public TimeSpan Timeout { get; }

            public TimeSpan RetryInterval { get; }
        }

        /// <summary>
        /// Takes the lock of the file, trying again while another writer holds it; fails with a
        /// TimeoutException when it is still held after the timeout. Disposing the result releases it.
        /// </summary>
        public static IDisposable TryAcquire(string filePath, CancellationToken token, LockingArgs args)
        {
            var lockPath = filePath + ".lock";
            var deadline = DateTime.UtcNow + args.Timeout;
            while (true)
            {
                token.ThrowIfCancellationRequested();
                try
                {
                    return new FileStream(lockPath, FileMode.CreateNew, FileAccess.Write, FileShare.None, 1,
                        FileOptions.DeleteOnClose);
                }
                catch (IOException) when (System.IO.File.Exists(lockPath))
                {
                    if (DateTime.UtcNow >= deadline)
                        throw new TimeoutException($"The file '{filePath}' is locked by another writer.");
                }

                token.WaitHandle.WaitOne(args.RetryInterval);
            }
        }
    }
}
