/*
 * Keeps the WPF application to one running instance per session by taking a named mutex before
 * startup and releasing it on exit. A second launch shows an error and shuts down with
 * ExitCodeAnotherInstance. Otherwise startup initializes and starts the global state, passing
 * whether the minimized switch was given.
 */
using Morph.CSContracts.Util;
using System.Linq;
using System.Threading;
using System.Windows;

namespace Morph.Launcher
{
	public partial class App : Application
	{
		private const string CommandLineArgMinimized = "/minimized";
		public const int ExitCodeAnotherInstance = 100;

		private readonly object _lock = new object( );
		Mutex _mutex;

		protected override void OnStartup( StartupEventArgs e )
		{
			if( !EnsureSingleInstance( ) )
				return;

			base.OnStartup( e );
			Global.Initialize( );
			Global.Start( e.Args.Contains( CommandLineArgMinimized ) );
		}

		protected override void OnExit( ExitEventArgs e )
		{
			ReleaseSingleInstanceMutex( );
			base.OnExit( e );
			Global.Exit( );
		}

		private bool EnsureSingleInstance( )
		{
			bool createdNew;
			const string mutexName = "Local\\24B3C452-C2A8-424B-BF36-C1D189CA4D39";
			// Asks for initial ownership; createdNew comes back false when the name already exists
			// in this session, since the Local prefix scopes it to the session.
			_mutex = new Mutex( true, mutexName, out createdNew );
			if( !createdNew )
			{
				// Cleared so the release in OnExit, which Shutdown still triggers, skips a mutex
				// this instance never owned.
				_mutex = null;
				MessageBoxUtil.ErrorMessageBox( "Another instance of TordaNix Launcher is running." );
				Current.Shutdown( ExitCodeAnotherInstance );
				return false;
			}
			return true;
		}

		private void ReleaseSingleInstanceMutex( )
		{
			// The lock makes the null check and the clearing one step, so the release and close
			// run at most once.
			lock( _lock )
			{
				if( _mutex != null )
				{
					_mutex.ReleaseMutex( );
					_mutex.Close( );
					_mutex = null;
				}
			}
		}
	}
}
