using System;
using System.ComponentModel;
using System.Windows;
using Morph;
using Morph.Explorer;
using Views;

/// <summary>
/// Represents a utility class for managing windows.
/// </summary>
internal sealed class ApplicationWindowHost {
    #region Constructors (1)

    /// <summary>
    /// Initializes a new instance of the <see cref="ApplicationWindowHost"/> class.
    /// </summary>
    /// <param name="global">Global application object.</param>
    public ApplicationWindowHost(MainTabsControl global) {
        SetApplication(global);
        // While a launched dialog is visible the tool windows are disabled, and they are enabled
        // again when it hides, so they take no input behind the dialog.
        DialogLauncher.SetShowingCallback(new Action(DisableWindows));
        DialogLauncher.SetHiddenCallback(new Action(EnableWindows));
        // Message dialogs get the same treatment through their opening and closing events.
        MessageDialogs.AddDialogOpening(new EventHandler(OnDialogOpening));
        MessageDialogs.AddDialogClosing(new EventHandler(OnDialogClosing));
    }

    #endregion Constructors

    #region Private Fields (3)

    /// <summary>
    /// Global application object.
    /// </summary>
    private MainTabsControl? _application;
    /// <summary>
    /// The search dataset window.
    /// </summary>
    private SearchDatasetWindow? _searchWindow;
    /// <summary>
    /// The cell profiler window.
    /// </summary>
    private CellProfilerWindow? _profilerWindow;

    #endregion Private Fields

    #region Private Methods (5)

    /// <summary>
    /// Sets the global application object.
    /// </summary><param name="value">
    /// Global application object.
    /// </param>
    private void SetApplication(MainTabsControl value) {
        _application = value;
    }

    /// <summary>
    /// Gets the catalog browser panel.
    /// </summary>
    private CatalogBrowserPanel? GetCatalogBrowser() {
        return GetApplication()?.CatalogBrowser;
    }

    /// <summary>
    /// Called when a dialog is opening.
    /// </summary>
    private void OnDialogOpening(object? sender, EventArgs e) {
        DisableWindows();
    }

    /// <summary>
    /// Called when a dialog is closing.
    /// </summary>
    private void OnDialogClosing(object? sender, EventArgs e) {
        EnableWindows();
    }

    /// <summary>
    /// Called when the cell profiler window is closing.
    /// </summary>
    private void OnProfilerWindowClosing(object? sender, CancelEventArgs e) {
        // The field is cleared first so the next ShowCellProfiler builds a new window instead of
        // reusing the closing one; the main window then gets focus back.
        SetProfilerWindow(null);
        GetMainWindow().Activate();
    }
   #endregion Private Methods

    #region Public Methods (14)

    /// <summary>
    /// Gets the global application object.
    /// </summary>
    public MainTabsControl? GetApplication() {
        return _application;
    }

    /// <summary>
    /// Gets the main window.
    /// </summary>
    public global::Morph.MainWindow GetMainWindow() {
        // Assumes the application object given to the constructor is not null; the null-forgiving
        // operator turns a null into an exception here.
        return GetApplication()!.MainWindow;
    }

    /// <summary>
    /// Gets the search dataset window.
    /// </summary>
    public SearchDatasetWindow? GetSearchWindow() {
        return _searchWindow;
    }

    /// <summary>
    /// Sets the search dataset window.
    /// </summary>
    public void SetSearchWindow(SearchDatasetWindow? value) {
        _searchWindow = value;
    }

    /// <summary>
    /// Gets the cell profiler window.
    /// </summary>
    public CellProfilerWindow? GetProfilerWindow() {
        return _profilerWindow;
    }

    /// <summary>
    /// Sets the cell profiler window.
    /// </summary>
    public void SetProfilerWindow(CellProfilerWindow? value) {
        _profilerWindow = value;
    }

    /// <summary>
    /// Shows the tool windows.
    /// </summary>
    public void ShowWindows() {
        GetSearchWindow()?.Show();
        GetProfilerWindow()?.Show();
    }

    /// <summary>
    /// Hides the tool windows.
    /// </summary>
    public void HideWindows() {
        GetSearchWindow()?.Hide();
        GetProfilerWindow()?.Hide();
    }

    /// <summary>
    /// Closes the tool windows.
    /// </summary>
    public void CloseWindows() {
        GetSearchWindow()?.Close();
        GetProfilerWindow()?.Close();
    }

    /// <summary>
    /// Disables the tool windows.
    /// </summary>
    public void DisableWindows() {
        // Each window is checked on its own because either one may be closed, and so null, while
        // the other is open.
        if (GetSearchWindow() != null)
            GetSearchWindow()!.IsEnabled = false;
        if (GetProfilerWindow() != null)
            GetProfilerWindow()!.IsEnabled = false;
    }

    /// <summary>
    /// Enables the tool windows.
    /// </summary>
    public void EnableWindows() {
        if (GetSearchWindow() != null)
            GetSearchWindow()!.IsEnabled = true;
        if (GetProfilerWindow() != null)
            GetProfilerWindow()!.IsEnabled = true;
    }

    /// <summary>
    /// Shows the search dataset window and updates it.
    /// </summary>
    public void ShowSearchDataset() {
        // The window is created and shown only on the first call; later calls only refresh its
        // contents from the catalog browser.
        if (GetSearchWindow() == null) {
            SetSearchWindow(new SearchDatasetWindow(Global.Configuration.SearchDatasetWindowLocationAndSize) { Owner = GetMainWindow() });
            // Clearing the field on Closing means a closed window is never reused.
            GetSearchWindow()!.Closing += (sender, e) => {
                SetSearchWindow(null);
                GetMainWindow().Activate();
            };
            GetSearchWindow()!.Show();
        }
        GetSearchWindow()!.Update(GetCatalogBrowser());
    }

    /// <summary>
    /// Shows the cell profiler window for the selected cell.
    /// </summary>
    public void ShowCellProfiler() {
        // An open profiler is reused and given the newly selected cell and column format; it is
        // not shown again or brought to the front.
        if (GetProfilerWindow() != null) {
            GetProfilerWindow()!.ShowData(GetCatalogBrowser()!.GetSelectedCell(), GetCatalogBrowser()!.GetSelectedColumnFormat());
            return;
        }
        // Requires a catalog browser. Owner is set before Show, so the window stays above the main
        // window.
        SetProfilerWindow(new CellProfilerWindow(GetCatalogBrowser()!.GetSelectedCell(), GetCatalogBrowser()!.GetSelectedColumnFormat(), Global.Configuration.CellProfilerWindowLocationAndSize) { Owner = GetMainWindow() });
        GetProfilerWindow()!.Closing += new CancelEventHandler(OnProfilerWindowClosing);
        GetProfilerWindow()!.Show();
    }

    /// <summary>
    /// Refreshes the cell profiler window, if it is open.
    /// </summary>
    public void RefreshCellProfiler() {
        // Does nothing when the profiler is closed. The arguments after ?. are not evaluated then,
        // so the catalog browser is not touched.
        GetProfilerWindow()?.ShowData(GetCatalogBrowser()!.GetSelectedCell(), GetCatalogBrowser()!.GetSelectedColumnFormat());
    }

    /// <summary>
    /// Refreshes the commands of the analysis window, which act on the catalog browser's tabs.
    /// </summary>
    public void RefreshCommands() {
        GetApplication()?.analysisWindow.RefreshCommands();
    }
   #endregion Public Methods
}
