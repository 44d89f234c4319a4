/*
 * Hosts the start screen. It switches between a start grid and a catalog view, and shows either
 * the boards panel or the computations panel depending on the tsViewMode selector. Named commands
 * go through CommandBindingManager, and their results are routed to the host MainControl. A single
 * dropped file is opened through the same host. Commands are registered on Loaded and disposed on
 * Unloaded, and changes in server link status re-query command availability. AppControl must be
 * set before any command, recent-file request or drop is handled, because those handlers
 * dereference it with the null-forgiving operator.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Morph.ServerLink;
using Morph.Wpf.Common;
using Morph.Wpf.Common.Utils;
using Morph.CSContracts;
using Morph.CSContracts.Boards;
using Morph.Interop;

namespace Morph.Explorer
{
	internal partial class StartScreenControl
	{
		#region Constants

		/// <summary>
		/// These names are the keys passed to AddCommand and are also matched in the CanExecute and
		/// Executed handlers, so a rename has to stay consistent across all three.
		/// </summary>
		public const string BrowseCatalogCommandName = "BrowseCatalog";
		public const string OpenFileCommandName = "OpenFile";
		public const string OpenFromServerCommandName = "OpenFromServer";
		public const string ViewModeCommandName = "ViewMode";

		#endregion

		#region Fields

		/// <summary>
		/// Holds the drag feedback adorner while a file drag is over the control and is null
		/// otherwise; AddDragDropAdorner checks it for null so that it never stacks a second
		/// adorner.
		/// </summary>
		private DragDropAdorner? _dragDropAdorner;

		public CommandBindingManager CommandManager = new CommandBindingManager();

		#endregion

		#region Initialization

		public StartScreenControl()
		{
			InitializeComponent();

			// Runs before any command exists, so here it only sets the initial panel visibility
			// from the selector's current index.
			SetAvailabilityOfControls();
			ShowStart();
			ShowComputationsCount();
		}

		#endregion

		#region Public properties

		public MainControl? AppControl { get; set; }

		#endregion

		#region Event handling

		private void control_Loaded(object sender, RoutedEventArgs e)
		{
			// Unsubscribing in control_Unloaded with a new EventHandler instance still works,
			// because delegates compare equal by target and method.
			ServerLinkManager.StatusChanged += new EventHandler(serverLinkManager_StatusChanged);

			InitializeCommands();
		}

		private void control_Unloaded(object sender, RoutedEventArgs e)
		{
			ServerLinkManager.StatusChanged -= new EventHandler(serverLinkManager_StatusChanged);

			// The same CommandManager instance is kept, so if the control is loaded again,
			// InitializeCommands calls Initialize on it once more.
			CommandManager.Dispose();
		}

		private void InitializeCommands()
		{
			CommandManager.Initialize();
			CommandManager.AddCommand(BrowseCatalogCommandName, btnCatalog, null);
			CommandManager.AddCommand(OpenFileCommandName, btnOpenFile, new KeyGesture(Key.O, ModifierKeys.Control));
			CommandManager.AddCommand(OpenFromServerCommandName, btnOpenFromServer, null);
			CommandManager.AddCommand(new NamedCommandItem(ViewModeCommandName, tsViewMode));

			// Window.GetWindow needs the control to be in a window's tree, which is why command
			// setup runs on Loaded rather than in the constructor.
			CommandManager.SetWnd(Window.GetWindow(this));
			CommandManager.CommandCanExecute = new CanExecuteHandler(commandManager_CommandCanExecute);
			CommandManager.CommandExecuted = new CommandExecutedHandler(commandManager_CommandExecuted);

			// Called only after both handlers are assigned, so the first UI update already
			// reflects commandManager_CommandCanExecute.
			UpdateCommands();
		}

		public void UpdateCommands()
		{
			CommandManager.UpdateUI();
		}

		private void commandManager_CommandCanExecute(object sender, CanExecuteArgs e)
		{
			// Only opening from the server depends on state: it is enabled only while the link
			// reports Connected, and every other command is always executable.
			if (e.CommandName == OpenFromServerCommandName)
			{
				e.CanExecute = ServerLinkManager.Status == ConnectionState.Connected;
				return;
			}

			e.CanExecute = true;
		}

		/// <summary>
		/// Because this is async void, the caller does not wait for OpenStartScreenFile, and any
		/// exception it throws is raised on the dispatcher instead of being returned.
		/// </summary>
		private async void commandManager_CommandExecuted(object sender, CommandExecutedArgs e)
		{
			switch (e.CommandName)
			{
				case BrowseCatalogCommandName:
					ShowCatalog();
					break;

				case OpenFileCommandName:
					await AppControl!.OpenStartScreenFile(string.Empty);
					break;

				case OpenFromServerCommandName:
					AppControl!.OpenFileFromServer(string.Empty);
					break;

				case ViewModeCommandName:
					// The view-mode command is bound to tsViewMode, so executing it re-applies
					// panel visibility for the newly selected index.
					SetAvailabilityOfControls();
					break;
			}
		}

		private void serverLinkManager_StatusChanged(object? sender, EventArgs e)
		{
			// Re-queries CanExecute so the open-from-server button follows connection changes.
			UpdateCommands();
		}

		private void ctlCatalog_GoBackRequest(object sender, EventArgs e)
		{
			GoBackFromCatalog();
		}

		private async void ctlRecentFiles_OpenRequest(object sender, StringEventArgs e)
		{
			await AppControl!.OpenStartScreenFile(e.Value);
		}

		private void ctlRecentFiles_OpenProjectInWorkflowEditorRequest(object sender, StringEventArgs e)
		{
			AppControl!.OpenProjectInWorkflowEditor(e.Value);
		}

		private void ctlRecentFiles_ImportDatasetInWorkflowEditorRequest(object sender, StringEventArgs e)
		{
			AppControl!.ImportDatasetInWorkflowEditor(e.Value);
		}

		private void ctlComputations_ComputationsCountChanged(object sender, ObjectEventArgs<int> e)
		{
			ShowComputationsCount();
		}

		#endregion

		#region Public methods

		private void ShowStart()
		{
			WpfUtil.SetVisibility(true, new UIElement[]
			{
				gridStart,
			});

			WpfUtil.SetVisibility(false, new UIElement[]
			{
				CatalogControl,
			});
		}

		private void ShowCatalog()
		{
			WpfUtil.SetVisibility(false, new UIElement[]
			{
				gridStart,
			});

			WpfUtil.SetVisibility(true, new UIElement[]
			{
				CatalogControl,
			});
		}

		public void GoBackFromCatalog()
		{
			ShowStart();
		}

		public void Initialize()
		{
			CatalogControl.Initialize(CatalogViewMode.All);
		}

		public void DiscardComputation(string computationId)
		{
			ctlComputations.DiscardComputation(computationId);
		}

		/// <summary>
		/// Async void, so callers return at the await; SetAvailabilityOfControls runs only after
		/// the boards have reloaded, so ctlBoards.RefreshLayout sees the new boards.
		/// </summary>
		public async void Refresh(bool clear)
		{
			CatalogControl.Refresh(clear);
			ctlComputations.Refresh();
			ShowComputationsCount();
			await ctlBoards.RefreshBoards();

			SetAvailabilityOfControls();
		}

		public void RefreshRecent()
		{
			ctlRecentFiles.Refresh();
		}

		public void RefreshComputations()
		{
			ctlComputations.Refresh();
			ShowComputationsCount();
			SetAvailabilityOfControls();
		}

		private void ShowComputationsCount()
		{
			// With 3 computations the caption becomes the default caption followed by " (3)"; with
			// 0 it stays the default alone.
			var tabCaption = Constants.DEFAULT_COMPUTATIONS_TAB_CAPTION;

			if (ctlComputations.ComputationsCount > 0)
			{
				tabCaption = $"{Constants.DEFAULT_COMPUTATIONS_TAB_CAPTION} ({ctlComputations.ComputationsCount})";
			}

			// Item 1 of tsViewMode is the one relabelled; because ViewMode casts item indexes
			// directly to ViewModeKind, the order of the items and the enum values must match.
			tsViewMode.SetItemText(1, tabCaption);
		}

		public async void RefreshBoards()
		{
			await ctlBoards.RefreshBoards();

			SetAvailabilityOfControls();
		}

		public void EnableCatalog(bool isEnabled)
		{
			WpfUtil.EnableControls(isEnabled, new UIElement[]
			{
				btnCatalog,
			});
		}

		public ViewModeKind ViewMode
		{
			get
			{
				return (ViewModeKind)tsViewMode.SelectedItemIndex;
			}

			set
			{
				tsViewMode.SelectedItemIndex = (int)value;
			}
		}

		/// <summary>
		/// Only Boards and Computations have panels here, so any other mode hides both;
		/// RefreshLayout runs whichever mode is selected.
		/// </summary>
		public void SetAvailabilityOfControls()
		{
			WpfUtil.SetVisibility(ViewMode == ViewModeKind.Boards, new UIElement[]
			{
				ctlBoards,
			});

			WpfUtil.SetVisibility(ViewMode == ViewModeKind.Computations, new UIElement[]
			{
				ctlComputations,
			});

			ctlBoards.RefreshLayout();
		}

		#endregion

		#region Event handling

		private async void ctlBoards_ViewBoardRequest(object sender, ObjectEventArgs<Board> e)
		{
			await BoardService.OpenBoard(e.Object.BoardCode);
		}

		public void AddDragDropAdorner(ImageSource? img, string text)
		{
			if (_dragDropAdorner == null)
			{
				// An adorner is created only when there is an image or non-empty text to show.
				if ((img != null) || !string.IsNullOrEmpty(text))
				{
					_dragDropAdorner = new DragDropAdorner(this, img, text, true);

					_dragDropAdorner.SetOpacity(0.9);

					var layer = AdornerLayer.GetAdornerLayer(this);

					layer.Add(_dragDropAdorner);
				}
			}
		}

		public void RemoveDragDropAdorner()
		{
			if (_dragDropAdorner != null)
			{
				var layer = AdornerLayer.GetAdornerLayer(this);

				layer.Remove(_dragDropAdorner);

				// Cleared so the next drag enter can create a fresh adorner.
				_dragDropAdorner = null;
			}
		}

		protected override void OnDragEnter(DragEventArgs e)
		{
			if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				MainControl.GetFileOrFolderNameToDrag((string[])e.Data.GetData(DataFormats.FileDrop), out string text, out ImageSource? img);

				AddDragDropAdorner(img, text);

				e.Handled = true;
			}
		}

		protected override void OnDragLeave(DragEventArgs e)
		{
			RemoveDragDropAdorner();

			e.Handled = true;
		}

		protected override void OnDragOver(DragEventArgs e)
		{
			// Starts as None, so anything other than a file drop that yields a non-empty name from
			// GetFileOrFolderNameToDrag shows the no-drop cursor.
			e.Effects = DragDropEffects.None;

			if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				MainControl.GetFileOrFolderNameToDrag((string[])e.Data.GetData(DataFormats.FileDrop), out string filename, out ImageSource? _);

				if (!string.IsNullOrEmpty(filename))
				{
					e.Effects = DragDropEffects.Copy;
				}
			}

			e.Handled = true;
		}

		protected override async void OnDrop(DragEventArgs e)
		{
			// The adorner is removed before the data is checked, so the feedback disappears even
			// when nothing is opened.
			RemoveDragDropAdorner();

			if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				var paths = (string[])e.Data.GetData(DataFormats.FileDrop);

				// A drop with zero or several paths is accepted but does nothing; only exactly one
				// path is opened.
				if ((paths != null) && (paths.Length == 1))
				{
					var path = paths[0];

					await AppControl!.OpenStartScreenFile(path);
				}
			}

			e.Handled = true;
		}

		#endregion
	}
}
