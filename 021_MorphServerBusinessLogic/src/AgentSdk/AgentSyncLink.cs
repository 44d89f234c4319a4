/*
 * Acquires a machine-wide named mutex in the Global namespace and stores it in mutexG. Init
 * creates it at most once under a lock. CreateGlobalMutex opens or creates the mutex and grants
 * everyone full control over it. It then waits up to five seconds for ownership, and throws
 * TimeoutException if another holder keeps it.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

namespace Morph.Server.BusinessLogic.AgentSdk
{
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public class AgentSyncLink
    {
        private volatile Mutex mutexG;

        private Mutex CreateGlobalMutex()
        {
            bool createdNew;
            var allowEveryoneRule = new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), MutexRights.FullControl, AccessControlType.Allow);
            var securitySettings = new MutexSecurity();
            securitySettings.AddAccessRule(allowEveryoneRule);
            var mutexShared = new Mutex(false, @"Global\799F3CAE", out createdNew);

            // The allow-everyone rule lets processes running under other accounts open the same
            // named mutex.
            mutexShared.SetAccessControl(securitySettings);
            try
            {
                //  можно захватить сразу после завершения работы других
                if (!mutexShared.WaitOne(5000, false))
                {
                    mutexShared.Dispose();
                    throw new TimeoutException("Timeout waiting for exclusive access");
                }
            }
            catch (AbandonedMutexException)
            {
                //  если по какой-то причине захватили...
            }


            return mutexShared;
        }

        private object _lock = new object();
        public void Init()
        {
            lock (_lock)
            {
                // Checking inside the lock means concurrent Init calls create only one mutex, and
                // later calls do nothing.
                if (mutexG == null)
                {
                    mutexG = CreateGlobalMutex();
                }
            }
        }
    }
}
