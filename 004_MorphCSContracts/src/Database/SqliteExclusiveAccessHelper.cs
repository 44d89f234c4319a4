using Morph.CSContracts.Util;
using System;
using System.Diagnostics;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Threading;
using System.Text;
using Serilog;
using System.Security.Principal;

namespace Morph.CSContracts.Database
{
    /// <summary>
    /// A Windows-scoped named mutex helper that guarantees exclusive access to a given database for the object's lifetime.<br/>
    /// A creation and disposal is a blocking operation that uses a backoff-with-jitter when waiting for the mutex.<br/>
    /// </summary>
    public class SqliteExclusiveAccessHelper : IDisposable
    {
        private Boolean isAcquired = false;
        private readonly Mutex _mutex;
        private readonly int _initialThreadId;

        public SqliteExclusiveAccessHelper(string databaseIdentifier, TimeSpan timeout)
            : this(databaseIdentifier, timeout, 500, 2000) { }

        /// <summary>
        /// Blocks until the mutex is owned, or throws TimeoutException once the timeout has passed
        /// without it.
        /// </summary>
        public SqliteExclusiveAccessHelper(string databaseIdentifier, TimeSpan timeout, int backoffBaseTime, int backoffJitter)
        {
            _initialThreadId = Thread.CurrentThread.ManagedThreadId;
            var random = new Random();

            _mutex = CreateOrOpenMutex(HashDatabasePath(databaseIdentifier));

            try {
                var sw = Stopwatch.StartNew();

                do {
                    // Each wait lasts backoffBaseTime plus 0 to backoffJitter-1 ms, i.e. 500 to
                    // 2499 ms by default. The timeout is checked only after a wait, so at least
                    // one wait always happens and the total can overrun by up to one wait.
                    isAcquired = _mutex.WaitOne(backoffBaseTime + random.Next(backoffJitter));
                } while (!isAcquired && sw.Elapsed < timeout);

                if (!isAcquired) {
                    _mutex.Dispose();
                    throw new TimeoutException($"Failed to acquire exclusive access.");
                }
            } catch (AbandonedMutexException) {
                // Previous holder crashed or was killed: consider the lock acquired.
                isAcquired = true;
            }
        }

        private static Mutex CreateOrOpenMutex(string mutexName)
        {
            if (!OperatingSystem.IsWindows()) {
                return new Mutex(false, mutexName);
            }

            // Grants every account full control, so processes running under other users can open
            // the same named mutex.
            var rule = new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), MutexRights.FullControl, AccessControlType.Allow);
            var sec = new MutexSecurity();
            sec.AddAccessRule(rule);

            // Named Win32 mutex: serialises across processes. An owner may die while holding it, hence the AbandonedMutexException guard in the constructor.
            var mutex = MutexAcl.Create(false, mutexName, out _, sec);

            return mutex;
        }

        private static string HashDatabasePath(string path)
        {
            using (var sha = SHA256.Create()) {
                // Hashing turns any path into a fixed-form hex name with no path separators. A
                // null identifier is hashed as an empty string.
                var bytes = sha.ComputeHash(Encoding.UTF8.GetBytes(path ?? string.Empty));

                // The Local\ prefix scopes the name to the current Windows session namespace.
                return $"Local\\SqliteMutex-{StringUtil.ToHexString(bytes)}";
            }
        }

        public void Dispose()
        {
            if (!isAcquired) {
                return;
            }

            // The flag is cleared before release, so a second Dispose does nothing.
            isAcquired = false;
            _mutex.ReleaseMutex();
            _mutex.Dispose();
        }
    }
}
