using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Morph.CSContracts.MutableStateProvider
{
    /// <summary>
    /// Serializes the access to one SQLite database file within the process: every lock on the same file
    /// (by its path, case-insensitive) waits for the one before it to be released.
    /// </summary>
    public sealed class SqliteLock
    {
        private static readonly ConcurrentDictionary<string, SemaphoreSlim> Locks =
            new ConcurrentDictionary<string, SemaphoreSlim>(StringComparer.OrdinalIgnoreCase);

        private readonly Func<string> _filename;

        public SqliteLock(Func<string> filename)
        {
            _filename = filename ?? throw new ArgumentNullException(nameof(filename));
        }

        /// <summary>
        /// Waits for the file's lock; disposing the result releases it.
        /// </summary>
        public async Task<IDisposable> LockAsync(CancellationToken token)
        {
            var semaphore = Locks.GetOrAdd(_filename(), _ => new SemaphoreSlim(1, 1));
            await semaphore.WaitAsync(token).ConfigureAwait(false);
            return new Releaser(semaphore);
        }

        private sealed class Releaser : IDisposable
        {
            private SemaphoreSlim? _semaphore;

            public Releaser(SemaphoreSlim semaphore) => _semaphore = semaphore;

            public void Dispose() => Interlocked.Exchange(ref _semaphore, null)?.Release();
        }
    }
}
