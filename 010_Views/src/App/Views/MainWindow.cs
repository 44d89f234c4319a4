/*
 * Hosts the app's two main views, the workflow editor and the catalog pane, and shows one at a
 * time according to AppMode. Routed commands reach RunCommand through their Name string, which
 * selects help, what's-this help, the help navigator, the tour or the support page. Window state,
 * position and pane layout are read from AppShell settings when the window is built and written
 * back when it closes normally. A startup view can cover the main grid until the first screen is
 * completed. BlockInput stops both mouse and key input.
 */
namespace App.Views {
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

/// <summary>
/// Interaction logic for MainWindow.xaml
/// </summary>
internal sealed partial class MainWindow : Window, ICommandTarget
{
    private bool inputBlocked;

    private Morph.AppMode appMode;

    public MainWindow()
    {
        // Must run first, because every later step uses controls declared in XAML.
        this.InitializeComponent();

        this.RegisterGestures();
        this.Icon = AppShell.GetAppIcon();
        this.MenuHost.SetModeHost(this);
        this.WorkflowView.SetSidePanelHost(this);
        this.CatalogPane.SetHost(this);
        // Size and layout are restored before the mode is set, so the first view appears in the
        // restored window.
        this.RestoreWindowState();
        // appMode still holds its default value here, so the null check in SetAppMode covers the
        // case where no previous view is active.
        this.SetAppMode(Morph.AppMode.WorkflowEditor);
        this.ShowStartupIfNeeded();
    }

    #region commands

    /// <summary>
    /// Commands are told apart by their Name string, not by field. For example, RunCommand maps
    /// "WindowResolveRowIssue" to AppShell.ShowHelp.
    /// </summary>
    public static System.Windows.Input.RoutedCommand HelpCommand = new
        System.Windows.Input.RoutedCommand("WindowResolveRowIssue", typeof(
        AppCommands));

    public static System.Windows.Input.RoutedCommand WhatsThisCommand = new
        System.Windows.Input.RoutedCommand("WindowHelpShift", typeof(
        AppCommands));

    public static System.Windows.Input.RoutedCommand SupportCommand = new
        System.Windows.Input.RoutedCommand("WindowCloseGroup", typeof(
        AppCommands));

    public static System.Windows.Input.RoutedCommand HelpNavigationCommand = new
        System.Windows.Input.RoutedCommand("WindowHelp", typeof(
        AppCommands));

    public static System.Windows.Input.RoutedCommand TourCommand = new
        System.Windows.Input.RoutedCommand("WindowNotifications", typeof(AppCommands));

    #endregion commands

    protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
    {
        // During shutdown, neither the close check nor the state save runs.
        if (!AppShell.IsShuttingDown())
        {
            // Cancels the close when the workflow view refuses it. The window state is still
            // saved, because the save does not depend on that result.
            e.Cancel = !this.WorkflowView.TryClose();
            this.SaveWindowState();
        }
        base.OnClosing(e);
    }

    private void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
    {
        AppShell.GetSession().OnMainWindowLoaded();
    }

    private void RegisterGestures()
    {
        // Shift+F1 triggers the what's-this command, and plain F1 triggers the help command.
        WhatsThisCommand.InputGestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.F1, System.Windows.Input.ModifierKeys.Shift));
        HelpCommand.InputGestures.Add(new System.Windows.Input.KeyGesture(System.Windows.Input.Key.F1));
    }

    private void OnCommandCanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
    {
        // Before initialization, CanExecute keeps its default of false, so every bound command
        // stays disabled.
        if (!this.IsInitialized)
        {
            return;
        }
        e.CanExecute = true;
    }

    private void OnCommandExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
    {
        // Assumes each bound command is a RoutedCommand, because the cast throws for any other
        // ICommand.
        string name = ((System.Windows.Input.RoutedCommand)(e.Command)).Name;
        this.RunCommand(name);
    }

    public void RunCommand(string command)
    {
        // Names are compared with ordinary string equality, and a name matching none of the five
        // does nothing. For example, TourCommand's name "WindowNotifications" reaches StartTour.
        if ((command == "WindowResolveRowIssue"))
        {
            {
                AppShell.ShowHelp();
                return;
            }
        }
        else
        {
            if ((command == "WindowHelpShift"))
            {
                {
                    AppShell.StartWhatsThisHelp();
                    return;
                }
            }
            else
            {
                if ((command == "WindowHelp"))
                {
                    {
                        this.ShowHelpNavigator();
                        return;
                    }
                }
                else
                {
                    if ((command == "WindowNotifications"))
                    {
                        {
                            this.StartTour();
                            return;
                        }
                    }
                    else
                    {
                        if ((command == "WindowCloseGroup"))
                        {
                            {
                                this.OpenSupport();
                                return;
                            }
                        }
                        else
                        {
                            return;
                        }
                    }
                }
            }
        }
    }

    public void BlockInput()
    {
        // Turning off hit testing stops only mouse input. Keys are stopped by OnPreviewKeyDown
        // through the inputBlocked flag.
        this.IsHitTestVisible = false;
        this.inputBlocked = true;
    }

    public void UnblockInput()
    {
        this.IsHitTestVisible = true;
        this.inputBlocked = false;
    }

    protected override void OnPreviewKeyDown(System.Windows.Input.KeyEventArgs e)
    {
        if (this.inputBlocked)
        {
            // Marking the preview event handled stops normal key handlers further down the tree.
            // The base method still runs.
            e.Handled = true;
        }
        base.OnPreviewKeyDown(e);
    }

    private void RestoreWindowState()
    {
        System.Windows.WindowState state = AppShell.GetSettings().MainWindowState;
        // A saved Minimized state opens as Normal, so the window never starts minimized.
        if ((state == System.Windows.WindowState.Minimized))
        {
            {
                state = System.Windows.WindowState.Normal;
            }
        }
        else
        {
        }
        this.WindowState = state;
        // Location and size are applied only in Normal state, matching SaveWindowState, which
        // stores them only then.
        if ((this.WindowState == System.Windows.WindowState.Normal))
        {
            {
                Morph.CSContracts.Configuration.ConfigurationUtil.ReadWindowLocationAndSize(this, AppShell.GetSettings().MainWindowLocationAndSize, false);
            }
        }
        else
        {
        }
        // ZoomIn here pairs with ZoomOut in SaveWindowState, and RestoreLayout pairs with
        // SaveLayout.
        this.WorkflowView.ZoomIn();
        this.CatalogPane.RestoreLayout();
    }

    private void SaveWindowState()
    {
        AppShell.GetSettings().MainWindowState = this.WindowState;
        if ((this.WindowState == System.Windows.WindowState.Normal))
        {
            {
                Morph.CSContracts.Configuration.ConfigurationUtil.SaveWindowLocationAndSize(this, AppShell.GetSettings().MainWindowLocationAndSize);
            }
        }
        else
        {
        }
        this.WorkflowView.ZoomOut();
        this.CatalogPane.SaveLayout();
    }

    public Morph.AppMode GetAppMode()
    {
        return this.appMode;
    }

    public void SetAppMode(Morph.AppMode mode)
    {
        // Calls DoNothing on the view being left before the mode changes. The result is null when
        // no view is active yet.
        ICommandBindingsSource view = this.GetActiveView();
        if ((view != null))
        {
            {
                view.DoNothing();
            }
        }
        else
        {
        }
        this.appMode = mode;
        // A mode other than WorkflowEditor or Catalog changes no visibility.
        if ((this.appMode == Morph.AppMode.WorkflowEditor))
        {
            {
                Morph.CSContracts.Util.WpfUtil.SetVisibility(true, this.WorkflowView);
                Morph.CSContracts.Util.WpfUtil.SetVisibility(false, this.CatalogPane);
            }
        }
        else
        {
            if ((this.appMode == Morph.AppMode.Catalog))
            {
                {
                    Morph.CSContracts.Util.WpfUtil.SetVisibility(false, this.WorkflowView);
                    Morph.CSContracts.Util.WpfUtil.SetVisibility(true, this.CatalogPane);
                }
            }
            else
            {
            }
        }
        // Needs an active view, which GetActiveView returns only for Catalog and WorkflowEditor.
        // That view must also be a FrameworkElement for the focus cast.
        this.GetActiveView().ShowFullSidebar();
        ((System.Windows.FrameworkElement)(this.GetActiveView())).Focus();
        // Refreshes the menu check marks so they show the new mode.
        this.MenuHost.UpdateChecks();
    }

    public ICommandBindingsSource GetActiveView()
    {
        if ((this.appMode == Morph.AppMode.Catalog))
        {
            {
                return this.CatalogPane;
            }
        }
        else
        {
            if ((this.appMode == Morph.AppMode.WorkflowEditor))
            {
                {
                    return this.WorkflowView;
                }
            }
            else
            {
            }
        }
        return null;
    }

    public void ExpandContentColumn()
    {
        // Auto sizes the column to its content, while CollapseContentColumn hides it with a zero
        // width.
        this.ContentColumn.Width = System.Windows.GridLength.Auto;
    }

    public void CollapseContentColumn()
    {
        this.ContentColumn.Width = new System.Windows.GridLength(0);
    }

    private void ShowStartupIfNeeded()
    {
        // Until the first screen is completed, the startup view replaces the whole main grid.
        if ((!AppShell.GetSettings().FirstScreenCompleted))
        {
            {
                Morph.CSContracts.Util.WpfUtil.SetVisibility(false, this.MainGrid);
                Morph.CSContracts.Util.WpfUtil.SetVisibility(true, this.StartupView);
            }
        }
        else
        {
        }
    }

    private void OnStartupCompleted(object sender, System.EventArgs e)
    {
        // Reverses ShowStartupIfNeeded, then opens the full sidebar. The news panel is refreshed
        // only when the startup view requested news.
        Morph.CSContracts.Util.WpfUtil.SetVisibility(false, this.StartupView);
        Morph.CSContracts.Util.WpfUtil.SetVisibility(true, this.MainGrid);
        this.WorkflowView.ShowFullSidebar();
        if (this.StartupView.IsNewsRequested())
        {
            {
                this.WorkflowView.RefreshNewsPanel();
            }
        }
        else
        {
        }
        return;
    }

    private void OpenSupport()
    {
        // Opens the support page, then tells the session that support was requested.
        ErrorLogger.OpenUrl("https://support.example");
        AppShell.GetSession().OnSupportRequested();
    }

    private void ShowHelpNavigator()
    {
        HelpNavigator.Show(this);
    }

    private void StartTour()
    {
        TourLauncher.Start(this);
    }
}
}
