/*
 * Controls one Windows service by name, opening a fresh ServiceController for each query or
 * command and disposing it afterwards. A lock guards the kind of start or stop in progress and the
 * last error message, so only one of TryStartAsync or TryStopAsync runs at a time and
 * GetDisplayStatus can read both while a command runs on a worker thread. Exceptions from a
 * command reach the awaiting caller; SetError stores a message that GetDisplayStatus reports until
 * the next start or stop clears it.
 */
using System;
using System.Threading.Tasks;
using ServiceControllerType = System.ServiceProcess.ServiceController;

namespace Morph.Server.Monitor.Services
{
    internal sealed class WindowsServiceController
    {
        string serviceName;

        private readonly object _stateLock;
        private ServiceOperationKind? _operationInProgress;
        private string _errorMessage;

        public WindowsServiceController(string serviceName)
        {
            this.serviceName = serviceName;
            _stateLock = new object();
        }

        public bool TryFindService()
        {
            try
            {
                using (var sc = new ServiceControllerType(serviceName))
                {
                    // Reading Status throws when no service has this name, which the catch turns
                    // into false.
                    var _ = sc.Status;
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        public System.ServiceProcess.ServiceControllerStatus? GetStatus()
        {
            try
            {
                using (var sc = new ServiceControllerType(serviceName))
                {
                    return sc.Status;
                }
            }
            catch
            {
                return null;
            }
        }

        public bool IsRunning()
        {
            return GetStatus() == System.ServiceProcess.ServiceControllerStatus.Running;
        }

        /// <summary>
        /// Precedence: an operation in progress wins, then a running service, then a stored error,
        /// then not running, so an error set earlier is hidden while the service runs. The service
        /// itself is queried outside the lock.
        /// </summary>
        public ServiceStatus GetDisplayStatus()
        {
            ServiceOperationKind? op;
            string error;
            lock (_stateLock)
            {
                op = _operationInProgress;
                error = _errorMessage;
            }

            if (op == ServiceOperationKind.Start)
                return new ServiceStatus(ServiceDisplayStatus.Starting);

            if (op == ServiceOperationKind.Stop)
                return new ServiceStatus(ServiceDisplayStatus.Stopping);

            if (IsRunning())
                return new ServiceStatus(ServiceDisplayStatus.Running);

            if (error != null)
                return new ServiceStatus(ServiceDisplayStatus.Error, error);

            return new ServiceStatus(ServiceDisplayStatus.NotRunning);
        }

        public void SetError(string message)
        {
            lock (_stateLock)
            {
                _errorMessage = message;
            }
        }

        public async Task<bool> TryStartAsync()
        {
            lock (_stateLock)
            {
                // true means another start or stop was already running and nothing was done; false
                // means this call ran to completion.
                if (_operationInProgress.HasValue) return true;

                _operationInProgress = ServiceOperationKind.Start;
                // Clearing the error at each attempt drops a message left by an earlier failure.
                _errorMessage = null;
            }

            try
            {
                // Task.Run keeps the blocking wait of up to 20 seconds off the calling thread.
                await Task.Run(() =>
                {
                    using (var sc = new ServiceControllerType(serviceName))
                    {
                        // Any state other than Stopped, such as StartPending or Paused, returns
                        // without calling Start.
                        if (sc.Status != System.ServiceProcess.ServiceControllerStatus.Stopped)
                            return;

                        sc.Start();
                        // Throws a timeout exception if the service has not reached Running within
                        // 20 seconds; the flag is still cleared below.
                        sc.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Running, TimeSpan.FromSeconds(20));
                    }
                });
                return false;
            }
            finally
            {
                lock (_stateLock)
                {
                    _operationInProgress = null;
                }
            }
        }

        public async Task<bool> TryStopAsync()
        {
            lock (_stateLock)
            {
                if (_operationInProgress.HasValue) return true;

                _operationInProgress = ServiceOperationKind.Stop;
                _errorMessage = null;
            }
            try
            {
                await Task.Run(() =>
                {
                    using (var sc = new ServiceControllerType(serviceName))
                    {
                        // Only Stopped skips the command; other states, including StopPending,
                        // call Stop and wait up to 20 seconds.
                        if (sc.Status == System.ServiceProcess.ServiceControllerStatus.Stopped)
                            return;

                        sc.Stop();
                        sc.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(20));
                    }
                });
                return false;
            }
            finally
            {
                lock (_stateLock)
                {
                    _operationInProgress = null;
                }
            }
        }
    }
}
