using Morph.Wpf.Common.Utils;
using System;
using System.Linq;
using System.Threading;
using System.Windows;

namespace App
{
    /// <summary>
    ///     applcation class
    /// </summary>
    public sealed partial class SingleInstanceApp : Application
    {
        /// <summary>
        /// Non-null only while this process owns the named mutex; cleared on release so it is never
        /// released twice.
        /// </summary>
        private Mutex _Mutex;
        /// <summary>
        ///     lock used to protect _Mutex
        /// </summary>
        private readonly object _MutexLock = new object();

        /// <summary>
        ///     create a new instance of the app
        /// </summary>
        public SingleInstanceApp()
        {
        }

        /// <summary>
        ///     StartUp event handler
        /// </summary>
        /// <param name="e">event args</param>
        protected override async void OnStartup(StartupEventArgs e)
        {
            // A second copy returns here before the engine is started, so only the first copy ever
            // runs the engine.
            if (!this.CreateSingletonApp())
                return;

            base.OnStartup(e);

            AppHost.Initialize();
            // async void: an exception thrown while the engine starts is not observed by any
            // caller here.
            await AppHost.StartMorph(e.Args.Contains(LaunchFlags.SkipPowerShellCheck));
        }

        /// <summary>
        ///     Exit event handler
        /// </summary>
        /// <param name="e">event args</param>
        protected override void OnExit(ExitEventArgs e)
        {
            // Release happens before the engine shutdown is begun, so a new copy can start while
            // shutdown is still running.
            this.ReleaseSingletonApp();

            base.OnExit(e);

            // Not awaited; the process may end before the shutdown finishes.
            AppHost.ShutdownMorphAsync();
        }

        /// <summary>
        ///     create a singleton app. If already a running instance, the app will close after displaying a closing message.
        /// </summary>
        /// <returns>true iff this instance of the app should continue running</returns>
        private bool CreateSingletonApp()
        {
            const string mutexName = "Morph.Server.App";
            // initiallyOwned true: when mutexWasCreated is true this thread already owns the
            // mutex, and ReleaseSingletonApp relies on that.
            this._Mutex = new Mutex(true, mutexName, out var mutexWasCreated);
            if (!mutexWasCreated)
            {
                // The handle is dropped without release because this process never owned the
                // mutex.
                this._Mutex = null;

                // The message box is skipped under Docker, where no one could dismiss it.
                if (!StartupPolicy.IsDocker())
                    MessageBoxUtil.ErrorMessageBox(LogMessages.AppAlreadyRunning, null, null);

                // Exit code 100 marks the already-running case.
                Current.Shutdown(100);
                return false;
            }

            return true;
        }

        /// <summary>
        ///     Release the system mutex if possible
        /// </summary>
        private void ReleaseSingletonApp()
        {
            lock (this._MutexLock)
            {
                if (this._Mutex != null)
                {
                    this._Mutex.ReleaseMutex();
                    this._Mutex.Close();
                    this._Mutex = null;
                }
            }
        }
    }
}
