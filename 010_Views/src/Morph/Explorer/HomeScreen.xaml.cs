/*
 * Drives the explorer home screen: a start grid whose view-mode toggle shows either a boards list
 * or a computations list, and a catalog view that takes the start grid's place. Named commands are
 * registered with a ShortcutManager when the control loads and cleared when it unloads. Their
 * availability is requeried on every server connection change, and one handler routes their
 * execution, mostly to the owning MainTabsControl. While files are dragged over the control an
 * adorner shows a prompt, and a single dropped file is opened. AppControl is dereferenced without
 * a check, so it is expected to be set before commands, recent-file requests or drops fire.
 */
using Views;


namespace Morph.Explorer
{
    using Morph.CSContracts;
    using Morph.CSContracts.Boards;
    using Morph.ServerLink;
    using Morph.Wpf.Common.Utils;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Media;


internal partial class HomeScreenControl : System.Windows.Controls.UserControl
{
    /// <summary>
    /// These names are the keys shared by registration, the can-execute check and the execution
    /// switch, so all three stay in step through these constants.
    /// </summary>
    public const string BrowseCatalogCommandName = "BrowseCatalog";
    public const string OpenFileCommandName = "OpenFile";
    public const string OpenFromServerCommandName = "OpenFromServer";
    public const string ViewModeCommandName = "ViewMode";
    /// <summary>
    /// Holds the one drag prompt adorner while a drag hovers; null means none is shown, which keeps
    /// AddDragDropAdorner from stacking a second one.
    /// </summary>
    MessageAdorner? _dragDropAdorner;
    public ShortcutManager CommandManager = new ShortcutManager();
    public HomeScreenControl()
    {
        InitializeComponent();
        // The page gives this box no options; it takes the enum's members in order, as its selected index is cast to the enum.
        tsViewMode.AddItems(System.Enum.GetNames(typeof(ExplorerViewMode)));
        // The toggle's items must exist before this runs, because it reads ViewMode from the
        // toggle's selected index.
        SetAvailabilityOfControls();
        ShowStart();
        ShowComputationsCount();
    }
    public MainTabsControl AppControl { get; set; }
    void control_Loaded(object sender, System.Windows.RoutedEventArgs e)
    {
        // Paired with the removal in control_Unloaded, so the handler is attached only while the
        // control is loaded.
        ServerLinkManager.AddConnectionStateChanged(serverLinkManager_StatusChanged);
        InitializeCommands();
    }
    void control_Unloaded(object sender, System.Windows.RoutedEventArgs e)
    {
        ServerLinkManager.RemoveConnectionStateChanged(serverLinkManager_StatusChanged);
        CommandManager.Clear3();
    }
    void InitializeCommands()
    {
        // WPF can raise Loaded again after Unloaded, so registration starts from a reset manager
        // each time.
        CommandManager.Reset();
        CommandManager.Register(BrowseCatalogCommandName, btnCatalog, null);
        // Only Open File gets a keyboard gesture, Ctrl+O; the other buttons are registered with
        // none.
        CommandManager.Register(OpenFileCommandName, btnOpenFile, new KeyGesture(Key.O, ModifierKeys.Control));
        CommandManager.Register(OpenFromServerCommandName, btnOpenFromServer, null);
        CommandManager.Register(new ItemValueRelay(ViewModeCommandName, tsViewMode));
        CommandManager.SetHostElement(Window.GetWindow(this));
        CommandManager.AddDiagramRequestedHandler(new CanExecuteHandler(commandManager_CommandCanExecute));
        CommandManager.AddTriggeredHandler(new CommandExecutedHandler(commandManager_CommandExecuted));
        // Availability is computed once handlers are attached, so Open From Server starts disabled
        // when there is no connection.
        UpdateCommands();
    }
    public void UpdateCommands()
    {
        CommandManager.RequestAll();
    }
    void commandManager_CommandCanExecute(object sender, StatusEventArgs e)
    {
        // Open From Server is the only command tied to state: it counts as handled only while the
        // connection is Connected, and every other name is always handled.
        if (e.GetMessage() == OpenFromServerCommandName)
        {
            e.SetIsHandled(ServerLinkManager.GetConnectionState() == ConnectionState.Connected);
            return;
        }
        e.SetIsHandled(true);
    }
    async void commandManager_CommandExecuted(object sender, NamedValueEventArgs e)
    {
        switch (e.GetName())
        {
            case BrowseCatalogCommandName:
                ShowCatalog();
                break;
            case OpenFileCommandName:
                // An empty string passes no path, unlike the recent-file and drop handlers, which
                // pass one.
                await AppControl.OpenFileAsync(string.Empty);
                break;
            case OpenFromServerCommandName:
                AppControl.BrowseAndOpenAsync(string.Empty);
                break;
            // The view-mode entry only reapplies which list is visible.
            case ViewModeCommandName:
                SetAvailabilityOfControls();
                break;
        }
    }
    void serverLinkManager_StatusChanged(object sender, System.EventArgs e)
    {
        // Requeries every command so Open From Server follows the new connection state.
        UpdateCommands();
    }
    void ctlCatalog_GoBackRequest(object sender, System.EventArgs e)
    {
        GoBackFromCatalog();
    }
    async void ctlRecentFiles_OpenRequest(object sender, StringEventArgs e)
    {
        await AppControl.OpenFileAsync(e.Value);
    }
    void ctlRecentFiles_OpenProjectInWorkflowEditorRequest(object sender, StringEventArgs e)
    {
        AppControl.OpenProjectFile(e.Value);
    }
    void ctlRecentFiles_ImportDatasetInWorkflowEditorRequest(object sender, StringEventArgs e)
    {
        AppControl.HandleFileDrop(e.Value);
    }
    void ctlComputations_ComputationsCountChanged(object sender, ObjectEventArgs<int> e)
    {
        ShowComputationsCount();
    }
    void ShowStart()
    {
        // Start grid and catalog are shown one at a time; each pair of calls makes one visible and
        // hides the other.
        WpfUtil.SetVisibility(true, gridStart);
        WpfUtil.SetVisibility(false, CatalogControl);
    }
    void ShowCatalog()
    {
        WpfUtil.SetVisibility(false, gridStart);
        WpfUtil.SetVisibility(true, CatalogControl);
    }
    public void GoBackFromCatalog()
    {
        ShowStart();
    }
    public void Initialize()
    {
        CatalogControl.SetViewMode(CatalogViewMode.All);
    }
    public void DiscardComputation(string computationId)
    {
        ctlComputations.LoadAsync(computationId);
    }
    public async void Refresh(bool clear)
    {
        CatalogControl.ReloadAsync(clear);
        ctlComputations.Refresh();
        ShowComputationsCount();
        // Boards are awaited before visibility is reapplied, so RefreshView runs on the loaded
        // boards.
        await ctlBoards.LoadBoardsAsync();
        SetAvailabilityOfControls();
    }
    public void RefreshRecent()
    {
        ctlRecentFiles.ReloadFiles();
    }
    public void RefreshComputations()
    {
        ctlComputations.Refresh();
        ShowComputationsCount();
        SetAvailabilityOfControls();
    }
    void ShowComputationsCount()
    {
        // With 3 computations button 1 reads the text followed by " (3)"; with 0 it shows the
        // plain text.
        var s = Morph.TextConstants.Computations;
        if (ctlComputations.GetItemCount() > 0)
        {
            s += $" ({ctlComputations.GetItemCount()})";
        }
        tsViewMode.SetButtonContent(1, s);
    }

    public async void RefreshBoards()
    {
        await ctlBoards.LoadBoardsAsync();
        SetAvailabilityOfControls();
    }
    public void EnableCatalog(bool isEnabled)
    {
        WpfUtil.EnableControls(isEnabled, btnCatalog);
    }
    public ExplorerViewMode ViewMode
    {
        get
        {
            // The index is cast straight to the enum, which works because the constructor fills
            // the toggle from Enum.GetNames in declaration order.
            return (ExplorerViewMode)tsViewMode.SelectedIndex;
        }
        set
        {
            tsViewMode.SelectedIndex = (int)value;
        }
    }

    public void SetAvailabilityOfControls()
    {
        // Each list is visible only in its own mode; any other mode hides both.
        WpfUtil.SetVisibility(ViewMode == ExplorerViewMode.Boards, ctlBoards);
        WpfUtil.SetVisibility(ViewMode == ExplorerViewMode.Computations, ctlComputations);
        ctlBoards.RefreshView();
    }

    async void ctlBoards_ViewBoardRequest(object sender, ObjectEventArgs<Board> e)
    {
        // Viewing a board only tests the connection for that board's code.
        await FileBrowserLauncher.TestConnectionAsync(e.Object.BoardCode);
    }

    public void AddDragDropAdorner(System.Windows.Media.ImageSource img, string? text)
    {
        if (_dragDropAdorner == null)
        {
            // With neither an image nor text nothing is added and the field stays null, so a later
            // DragEnter can try again.
            if (img != null || !string.IsNullOrEmpty(text))
            {
                var adorner = new MessageAdorner(this, img, text, true);
                adorner.SetActiveOpacity(0.9);
                _dragDropAdorner = adorner;
                AdornerLayer.GetAdornerLayer(this).Add(_dragDropAdorner);
            }
        }
    }
    public void RemoveDragDropAdorner()
    {
        if (_dragDropAdorner != null)
        {
            AdornerLayer.GetAdornerLayer(this).Remove(_dragDropAdorner);
            // Cleared so the next DragEnter can add a fresh adorner.
            _dragDropAdorner = null;
        }
    }


    protected override void OnDragEnter(DragEventArgs e)
    {
        if (e.Data.GetDataPresent(DataFormats.FileDrop))
        {
            // The prompt comes from MainTabsControl, so this screen shows the same drop prompt as
            // the main tabs; Handled is set only for file drops.
            MainTabsControl.GetDropPrompt((string[])e.Data.GetData(DataFormats.FileDrop), out var text, out var img);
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
        // Starts at None and becomes Copy only when the prompt for these files has text, so the
        // cursor shows a refused drop otherwise.
        e.Effects = DragDropEffects.None;
        if (e.Data.GetDataPresent(DataFormats.FileDrop))
        {
            MainTabsControl.GetDropPrompt((string[])e.Data.GetData(DataFormats.FileDrop), out var text, out var img);
            if (!string.IsNullOrEmpty(text))
            {
                e.Effects = DragDropEffects.Copy;
            }
        }
        e.Handled = true;
    }

    protected async override void OnDrop(DragEventArgs e)
    {
        // No DragLeave follows a drop, so the adorner is removed here.
        RemoveDragDropAdorner();
        if (e.Data.GetDataPresent(DataFormats.FileDrop))
        {
            var FileNamesArray = (string[])e.Data.GetData(DataFormats.FileDrop);
            // Only a drop of exactly one file opens anything; a null list or several files are
            // ignored.
            if (FileNamesArray != null && FileNamesArray.Length == 1)
            {
                await AppControl.OpenFileAsync(FileNamesArray[0]);
            }
        }
        e.Handled = true;
    }


}
}
