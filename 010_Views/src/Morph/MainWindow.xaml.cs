/*
 * The main window hosts three application controls (workflow editor, explorer and file manager)
 * and shows one of them at a time, chosen by AppMode. The constructor connects each control to
 * this window and gives the workflow control to the auto-save manager. It then restores the saved
 * window and control settings, which also selects the starting mode. Last, it may cover the grid
 * with a first-run screen. On closing, the workflow control can veto the close, and settings are
 * saved unless the app is shutting down after an error. BlockInput and UnblockInput switch mouse
 * and keyboard input off and on together.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Morph.Diagnostics;
using Morph.HomeScreen;
using Morph.Wpf.Common.Utils;
using Morph.Workflow;
using Morph.CSContracts.Logging;
using System.Diagnostics;

namespace Morph
{
    internal partial class MainWindow : BlockableWindow
    {
        /// <summary>
        /// Needed besides IsHitTestVisible, because that property stops mouse hits but not key
        /// presses; OnPreviewKeyDown checks this flag.
        /// </summary>
        private bool _isInputBlocked;
        /// <summary>
        /// Backing field for AppMode; AppControl derives the visible control from it.
        /// </summary>
        private AppMode _appMode;

        public MainWindow()
        {
            InitializeComponent();
            this.Icon = Global.Icon;

            this.AppBar.SetMainWindow(this);
            this.WorkflowAppControl.MainWindow = this;
            this.ExplorerAppControl.MainWindow = this;
            this.FileManagerAppControl.MainWindow = this;

            AutoSaveManager.GetInstance().SetWorkflowControl(this.WorkflowAppControl);

            // ReadSettings runs before ShowFirstScreen, so the chosen app control is already set
            // up when the first-run screen hides the grid.
            ReadSettings();
            ShowFirstScreen();
        }

        #region WPF Events

        protected override void OnClosing(CancelEventArgs e)
        {
            if (!Global.IsErrorShutdown)
            {
                // Settings are saved even when CanClose refuses and the close is cancelled.
                e.Cancel = !this.WorkflowAppControl.CanClose();
                SaveSettings();
            }

            base.OnClosing(e);
        }

        // window
        private void window_Loaded(object sender, RoutedEventArgs e)
        {
            Global.UpdateChecker.CheckForUpdates();
        }

        private void window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            ExpandSideBarFlyout.Hide();
        }

        #endregion

        #region Implementation of BlockableWindow

        public void BlockInput()
        {
            this.IsHitTestVisible = false;
            _isInputBlocked = true;
        }

        public void UnblockInput()
        {
            this.IsHitTestVisible = true;
            _isInputBlocked = false;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (_isInputBlocked)
            {
                // Marking the preview event handled stops the key from reaching any child control
                // while input is blocked.
                e.Handled = true;
            }

            base.OnPreviewKeyDown(e);
        }

        #endregion

        #region private methods

        private void ReadSettings()
        {
            var windowState = Global.Configuration.MainWindowState;
            // A window saved as minimized reopens as Normal, so the app never starts minimized.
            if (windowState == WindowState.Minimized)
            {
                windowState = WindowState.Normal;
            }

            this.WindowState = windowState;

            ConfigurationUtil.ReadWindowLocationAndSize(this, Global.Configuration.MainWindowLocationAndSize);

            this.WorkflowAppControl.ReadSettings();
            this.ExplorerAppControl.LoadViewMode();
            this.FileManagerAppControl.ReadSettings();

            // A workflow named on the command line forces the editor mode, overriding the saved
            // mode.
            if (Global.CommandLine.SpecifiesWorkflow && !string.IsNullOrEmpty(Global.CommandLine.SpecifiedWorkflow))
            {
                this.AppMode = AppMode.WorkflowEditor;
            }
            else
            {
                this.AppMode = Global.Configuration.AppMode;
            }
        }

        private void SaveSettings()
        {
            Global.Configuration.MainWindowState = this.WindowState;
            ConfigurationUtil.SaveWindowLocationAndSize(this, Global.Configuration.MainWindowLocationAndSize);

            this.WorkflowAppControl.SaveSettings();
            this.ExplorerAppControl.SaveViewMode();
            this.FileManagerAppControl.SaveSettings();                

            Global.Configuration.AppMode = this.AppMode;
        }

        #endregion

        #region properties

        public AppMode AppMode
        {
            get => _appMode;
            set
            {
                // Skips the switch only if the mode is unchanged and its control is already
                // visible. During construction the window is not yet shown, so the first
                // assignment always goes through.
                if (_appMode == value && this.AppControl as FrameworkElement is { IsVisible: true })
                {
                    return;
                }

                // AppControl still reflects the old mode here, so this hides the previously shown
                // control.
                this.AppControl?.Hide();

                _appMode = value;
                WpfUtil.SetVisibility(_appMode == AppMode.WorkflowEditor, this.WorkflowAppControl);
                WpfUtil.SetVisibility(_appMode == AppMode.Explorer, this.ExplorerAppControl);
                WpfUtil.SetVisibility(_appMode == AppMode.FileManager, this.FileManagerAppControl);

                this.AppControl.Show();
                (this.AppControl as FrameworkElement).Focus();

                this.AppBar.UpdateCheckedStates();

                // IsLoaded is false while the constructor calls ReadSettings, so the
                // unsaved-copies check runs only on later switches to the editor, and only until
                // the workflow control reports it as done.
                if (this.IsLoaded && this.AppMode == AppMode.WorkflowEditor && !this.WorkflowAppControl.AreUnsavedCopiesChecked)
                {
                    this.WorkflowAppControl.CheckUnsavedCopies();
                }

                this.UpdateLayout();
            }
        }

        /// <summary>
        /// Maps the current mode to its control; any other mode value returns null.
        /// </summary>
        public HelpHost AppControl
        {
            get
            {
                if (_appMode == AppMode.WorkflowEditor)
                {
                    return this.WorkflowAppControl;
                }

                if (_appMode == AppMode.Explorer)
                {
                    return this.ExplorerAppControl;
                }

                if (_appMode == AppMode.FileManager)
                {
                    return this.FileManagerAppControl;
                }

                return null;
            }
        }

        #endregion

        #region public methods

        public void ShowAppBar()
        {
            // Auto width sizes the column to the app bar; HideAppBar sets the width to zero, which
            // collapses the column without removing the bar.
            this.colAppBar.Width = GridLength.Auto;
        }

        public void HideAppBar()
        {
            this.colAppBar.Width = new GridLength(0);
        }

        #endregion

        #region First Run Mode

        private void ShowFirstScreen()
        {
            // The first-run screen replaces the main grid until it is completed, unless the
            // IsS3Wpf command-line flag is set.
            if (!Global.Configuration.FirstScreenCompleted && !Global.CommandLine.IsS3Wpf)
            {
                WpfUtil.SetVisibility(false, this.grid);
                WpfUtil.SetVisibility(true, this.ctlFirstScreen);
            }
        }

        private void firstScreen_Completed(object sender, EventArgs e)
        {
            WpfUtil.SetVisibility(false, this.ctlFirstScreen);
            WpfUtil.SetVisibility(true, this.grid);
            // Once the first-run screen finishes, the workflow control is shown explicitly,
            // whatever AppMode was restored.
            this.WorkflowAppControl.Show();
        }

        public bool IsFirstScreenShown => this.ctlFirstScreen.Visibility == Visibility.Visible;

        #endregion

        #region Version Update Mode

        public void CheckUpdates()
        {
            Loggers.Ui.Debug($"{nameof(this.CheckUpdates)} called");

            Global.UpdateChecker.ShowCheckUpdates();
        }

        #endregion

        public void ShowDiagnosticsInformation()
        {
            DiagnosticsDialog.ShowDiagnosticsDialog(this);
        }

        public void ShowPreferences()
        {
            PreferencesDialog.ShowPreferencesDialog(this);
        }
    }
}
