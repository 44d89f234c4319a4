/*
 * A WPF control for browsing files and folders on a Morph server, picking one, and creating new
 * folders. Initialize stores the extension filter, subscribes to connection state changes,
 * connects, then attaches a server browser at the root; every later connection change repeats that
 * connect-then-browse sequence. Connect and Browse each cancel and replace the shared cancellation
 * source, so only the newest operation's token stays live. IsConnected decides whether the
 * browser, prompt and New Folder button are shown. Events from the inner file browser are
 * re-raised to the control's own subscribers.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.FileBrowser;
using Morph.CSContracts.Logging;
using Morph.DataDrivers.MorphServer;
using Morph.DataServices;
using Morph.Server.Sdk.Client;
using Morph.ServerLink;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.Publish
{
	internal partial class ServerFileSelectorSimple : UserControl
	{
		/// <summary>
		/// Null until Initialize runs; passed to every ServerFileBrowser to filter the listed
		/// files.
		/// </summary>
		private string[]? _allowedExtensions;
		/// <summary>
		/// Connect and Browse create a fresh source before calling GetConnectionAsync, which
		/// dereferences it with the null-forgiving operator.
		/// </summary>
		private CancellationTokenSource? _cts;
		
		public ServerFileSelectorSimple()
		{
			InitializeComponent();
			// IsConnected is still false here, so the browser, prompt and button start hidden.
			SetAvailabilityOfControls();
		}
		#region Public Members
		
		public async void Initialize(string[] allowedExtensions)
		{
			try
			{
				_allowedExtensions = allowedExtensions;
				SetAvailabilityOfControls();
				// From now on each connection state change triggers
				// serverLinkManager_StatusChanged, which reconnects and reloads the root.
				ServerLinkManager.AddConnectionStateChanged(new EventHandler(serverLinkManager_StatusChanged));
				ctlServerLink.Initialize();
				// Connect must finish first, because Browse returns false while IsConnected is
				// false.
				await Connect();
				// An empty path makes Browse attach the browser at the root instead of selecting a
				// path.
				await Browse(string.Empty);
			}
			catch (Exception ex)
			{
				Loggers.Ui.Error(ex, ex.Message);
				MessageDialogs.ShowException(ex, this);
			}
		}

		/// <summary>
		/// Cancels all ongoing asynchronous operations
		/// </summary>
		public void Cancel()
		{
			_cts?.Cancel();
		}
		#endregion

		#region Private methods
		
		/// <summary>
		/// Being async void, it must catch here; Connect itself reports failures through
		/// ConnectionFailure rather than by throwing.
		/// </summary>
		private async void serverLinkManager_StatusChanged(object? sender, EventArgs e)
		{
			// called when the server link status changes; reconnects and refreshes
			try
			{
				await Connect();
				await Browse(string.Empty);
			}
			catch (Exception ex)
			{
				Loggers.Ui.Warning(ex, ex.Message);
				MessageDialogs.ShowException(ex, this);
			}
		}

		
		private void ctlFileBrowser_SelectionChanged(object sender, EventArgs e)
		{
			SetAvailabilityOfControls();
			// The button state is updated before subscribers hear of the change, so they see
			// current availability.
			OnSelectionChanged(EventArgs.Empty);
		}

		private void ctlFileBrowser_ItemDoubleClick(object sender, ObjectEventArgs e)
		{
			OnItemDoubleClick(e);
		}

		private async void btnNewFolder_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				await CreateNewFolder();
			}
			catch (Exception ex)
			{
				Loggers.Ui.Warning(ex, ex.Message);
				MessageDialogs.ShowException(ex, this);
			}
		}

		/// <summary>
		/// Returns false when not connected or when listing fails; failures are shown to the user
		/// in a dialog instead of being thrown.
		/// </summary>
		private async Task<bool> Browse(string path)
		{
			try
			{
				if (!IsConnected) return false;

				// the cancellation token is only used in prolonged file operations
				_cts?.Cancel();
				_cts = new CancellationTokenSource();

				// The inner browser gets the same token, so a later Browse or Connect cancels its
				// long-running work.
				ctlFileBrowser.SetCancellationToken(_cts.Token);

				// get connection to morph server
				var connection = await GetConnectionAsync();

				// get dir listing
				var serverFolderNode = new ServerFileBrowser(connection, true, _allowedExtensions);
				// For example, "" attaches the root listing, while a non-empty path is looked up
				// and selected inside the new browser.
				if (string.IsNullOrEmpty(path))
					await ctlFileBrowser.AttachBrowserAsync(serverFolderNode);
				else
					await ctlFileBrowser.SelectPathAsync(serverFolderNode, path, false);

				SetAvailabilityOfControls();
				return true;
			}
			catch (Exception ex)
			{
				// do not throw exception, but simply inform user.
				SetAvailabilityOfControls();
				MessageDialogs.ShowError($"{Properties.Resources.ErrorWhileConnectingToServerFmt2}\n{ex.Message}", this);
				return false;
			}
		}

		private async Task Connect()
		{
			SetAvailabilityOfControls();
			// Cleared before the attempt so that any failure leaves the control in its
			// disconnected, hidden state.
			IsConnected = false;
			try
			{
				// establish connection to the morph server
				if (ServerLinkManager.GetConnectionState() == ConnectionState.Failed)
					await ServerLinkManager.ReconnectAsync(CancellationToken.None);
				_cts?.Cancel();
				_cts = new CancellationTokenSource();
				await GetConnectionAsync();
				// Reached only when GetConnectionAsync succeeds; a cancellation leaves IsConnected
				// false and raises no event.
				IsConnected = true;
				SetAvailabilityOfControls();
				OnConnectionSuccess(EventArgs.Empty);
			}
			catch (OperationCanceledException)
			{ }
			catch (Exception ex)
			{
				IsConnected = false;
				SetAvailabilityOfControls();
				OnConnectionFailure(new global::ExceptionEventArgs(ex));
			}
		}

		/// <summary>
		/// Establishes connection to the server
		/// </summary>
		public async Task<IServerConnection> GetConnectionAsync()
		{
			// Do not dispose the created connection
			return await ServerConnections.GetConnectionAsync(_cts!.Token);
		}

		private async Task CreateNewFolder()
		{
			// creates a new folder on the server
			try
			{
				// Nothing happens without a connection and a selected folder, which is the same
				// rule that enables the New Folder button.
				if (!IsConnected || ctlFileBrowser.GetSelectedFolder() == null) return;

				// ask the user for the name of the subfolder to create
				var result = string.Empty;
				if (!InputDialog.ShowDialog(ref result, Properties.Resources.enter_name_for_new_folder,
					    100, true, false, null, null, Window.GetWindow(this)))
					return;

				Mouse.OverrideCursor = Cursors.Wait;
				// The selection is read again after the modal dialog closes, and the new folder is
				// created under that folder.
				var parentFolderFullPath = ctlFileBrowser.GetSelectedFolder()!.FullPath;

				var connection = await GetConnectionAsync();

				// The name the user typed in the dialog becomes the new folder's name inside the
				// parent path.
				await connection.ApiClient.SpaceCreateFolderAsync(connection.ApiSession, connection.SpaceName, parentFolderFullPath, result, true,
					CancellationToken.None);

				// the changed selected directory will be the same (but refreshed)
				await ctlFileBrowser.ReloadSelectedAsync();

				// The wait cursor is cleared here on success and in the catch block on failure, so
				// it never stays set.
				Mouse.OverrideCursor = null;

				SetAvailabilityOfControls();
			}
			catch (Exception ex)
			{
				Mouse.OverrideCursor = null;
				SetAvailabilityOfControls();
				MessageDialogs.ShowError($"{Properties.Resources.ErrorWhileCreatingNewFolderFmt}\n{ex.Message}", this);
			}
		}

		public async Task RefreshSelectedItem()
		{
			// refreshes selected folder
			await ctlFileBrowser.ReloadSelectedAsync();
		}

		#endregion

		#region Public Properties

		public string Prompt
		{
			get { return tbPrompt.Text; }
			set { tbPrompt.Text = value; }
		}

		public FileBrowserItem? SelectedItem => ctlFileBrowser.GetSelectedItem();
		public File? SelectedFile => ctlFileBrowser.GetSelectedFile();
		public Folder? SelectedFolder => ctlFileBrowser.GetSelectedFolder();
		/// <summary>
		/// Assumes a browser has already been attached by a successful Browse.
		/// </summary>
		public string? PathSeparator => ctlFileBrowser.GetBrowser()!.PathSeparator;

		public void SelectPath(string path)
		{
			ctlFileBrowser.SelectItemByPath(path);
		}
		#endregion

		#region Public static properties

		/// <summary>
		/// Null when no server link is selected.
		/// </summary>
		public static string? ServerUrl => ServerLinkManager.GetSelectedServerLink()?.ServerUrl;
		#endregion

		#region Public Fields

		/// <summary>
		/// Written only by Connect; read by Browse, CreateNewFolder and SetAvailabilityOfControls.
		/// </summary>
		public bool IsConnected { get; private set; }

		#endregion

		#region Event Handling
		public event EventHandler? ConnectionSuccess;
		public event ErrorOccurredHandler? ConnectionFailure;
		public event EventHandler? SelectionChanged;
		public event ObjectEventHandler? ItemDoubleClick;
		public event EventHandler? OperationSuccess;
		public event ErrorEventHandler? OperationException;

		protected virtual void OnSelectionChanged(EventArgs e)
		{
			SelectionChanged?.Invoke(this, e);
		}
		protected virtual void OnItemDoubleClick(ObjectEventArgs e)
		{
			ItemDoubleClick?.Invoke(this, e);
		}
		protected virtual void OnConnectionSuccess(EventArgs e)
		{
			ConnectionSuccess?.Invoke(this, e);
		}
		protected virtual void OnConnectionFailure(global::ExceptionEventArgs e)
		{
			ConnectionFailure?.Invoke(this, e);
		}
		protected virtual void OnOperationSuccess(EventArgs e)
		{
			OperationSuccess?.Invoke(this, e);
		}
		protected virtual void OnOperationException(ExceptionEventArgs2 e)
		{
			OperationException?.Invoke(this, e);
		}
		protected virtual void OnOperationException(Exception ex, string? operation = null)
		{
			// Wraps the exception and the optional operation name so subscribers receive the same
			// argument type the inner browser sends.
			OnOperationException(new ExceptionEventArgs2(ex, operation));
		}
		private void ctlFileBrowser_OperationSuccess(object sender, EventArgs e)
		{
			OnOperationSuccess(e);
		}
		private void ctlFileBrowser_OperationException(object sender, ExceptionEventArgs2 e)
		{
			// The inner browser's error is logged here before it is forwarded to subscribers.
			Loggers.Ui.Error(e.GetException(), e.GetDetails());
			OnOperationException(e);
		}

		#endregion

		// shows/hides controls depending on the connection and enables buttons depending on whether a folder is selected
		private void SetAvailabilityOfControls()
		{
			WpfUtil.SetVisibility(IsConnected, ctlFileBrowser, tbPrompt, btnNewFolder);
			WpfUtil.EnableControls(IsConnected && ctlFileBrowser.GetSelectedFolder() != null, btnNewFolder);
		}
	}
}
