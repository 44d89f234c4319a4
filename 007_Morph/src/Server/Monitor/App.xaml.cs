/*
 * Keeps the Monitor WPF application to one running instance per machine through a named system
 * mutex, and sends every exception left unhandled on the UI thread to Global for reporting.
 * Startup first claims the mutex and only then calls Global.Start, which builds the main window.
 * Exit releases the mutex before Global.Exit saves the configuration.
 */
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using Morph.Wpf.Common.Utils;

namespace Morph.Server.Monitor
{
	public partial class App : Application
	{
		public App()
		{
			// Marking the exception handled in the handler below keeps the dispatcher running, so
			// the application survives after the error box is shown.
			DispatcherUnhandledException += application_DispatcherUnhandledException;
		}

		protected override void OnStartup(StartupEventArgs e)
		{
			// When another instance owns the mutex, Global.Start and the base startup are skipped,
			// because EnsureSingleInstance has already asked the application to shut down.
			if (!EnsureSingleInstance())
			{
				return;
			}

			Global.Start();
			base.OnStartup(e);
		}

		protected override void OnExit(ExitEventArgs e)
		{
			ReleaseSingleInstanceMutex();
			base.OnExit(e);
			Global.Exit();
		}

		private void application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
		{
			Global.HandleException(e.Exception);
			e.Handled = true;
		}

		private Mutex? _mutex;
		private readonly object _lock = new();

		private bool EnsureSingleInstance()
		{
			const string mutexName = "Global\\EE740AAE-B96F-4AA2-A322-F09BBE54088C";
			// The "Global\" prefix puts the mutex in the machine-wide namespace, so instances in
			// other sessions see the same object.
			_mutex = new Mutex(initiallyOwned: true, mutexName, out var createdNew);
			if (createdNew)
			{
				// Only the creator sets the rights. Granting the world SID synchronize,
				// take-ownership, read and modify lets processes under other accounts open this
				// mutex.
				var security = new MutexSecurity();
				var rule = new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), MutexRights.Synchronize | MutexRights.TakeOwnership | MutexRights.ReadPermissions | MutexRights.Modify, AccessControlType.Allow);
				security.AddAccessRule(rule);
				_mutex.SetAccessControl(security);
			}

			if (!createdNew)
			{
				// The reference is cleared so ReleaseSingleInstanceMutex does not release a mutex
				// this process never owned.
				_mutex = null;
				MessageBoxUtil.ErrorMessageBox("Another instance of Monitor is running.");
				Current.Shutdown();
				return false;
			}

			return true;
		}

		private void ReleaseSingleInstanceMutex()
		{
			// After the first release _mutex is null, so repeated calls do nothing.
			lock (_lock)
			{
				if (_mutex is not null)
				{
					_mutex.ReleaseMutex();
					_mutex.Close();
					_mutex = null;
				}
			}
		}
	}
}
