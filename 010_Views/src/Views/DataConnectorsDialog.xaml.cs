/*
 * Shows a resizable dialog that lists shared and embedded data connectors on two tabs. From it the
 * user can open, import or switch repositories, change the repository password, and connect
 * through a database connector. The constructor reads window placement, repository file name,
 * active tab and column widths from application settings, and closing writes them back. The
 * recent-repositories menu is filled and its click handler registered when the window loads, and
 * the handler is removed on close. A static event, updated with compare-exchange loops, tells
 * listeners when a dialog opened through ShowConnectorsDialog has closed.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.CSContracts.DataConnectors;

namespace Views
{
    internal sealed partial class DataConnectorsDialog : DialogWindowBase
    {
        /// <summary>
        /// Static, so one subscription list serves every dialog instance; null while no handler is
        /// registered.
        /// </summary>
        private static EventHandler dialogClosed;

        public DataConnectorsDialog()
        {
            this.InitializeComponent();
            this.Loaded += this.OnDialogLoaded;
            // Settings load first, so the name added to the recent list below is the file name
            // restored from settings.
            this.LoadSettings();
            AppServices.RecentRepositories().Add(this.GetRepositoryFileName());
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Set after the base call, so these override whatever sizing the markup declared.
            this.ResizeMode = ResizeMode.CanResizeWithGrip;
            this.SizeToContent = SizeToContent.Manual;
        }

        protected override void OnClosed(EventArgs e)
        {
            this.SaveSettings();
            // A new delegate for the same instance and method compares equal to the one registered
            // in OnDialogLoaded.
            AppServices.RecentRepositories().RemoveClickHandler(new ObjectEventHandler<Tuple<MenuItem, String>>(this.OnRecentRepositoryClick));
            base.OnClosed(e);
        }

        private void OnDialogLoaded(object sender, EventArgs args)
        {
            WpfUtil.RemoveWindowMinimizeButton(this);
            this.RefreshConnectorLists();
            this.UpdateConnectButton();
            AppServices.RecentRepositories().FillMenu(this.ConnectorMenu.GetMenu().Items);
            AppServices.RecentRepositories().AddClickHandler(new ObjectEventHandler<Tuple<MenuItem, String>>(this.OnRecentRepositoryClick));
        }

        private void OnSharedSelectionChanged(object sender, EventArgs args)
        {
            this.UpdateConnectButton();
        }

        private void OnEmbeddedSelectionChanged(object sender, EventArgs args)
        {
            this.UpdateConnectButton();
        }

        private void OnModeTabsSelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            this.UpdateConnectButton();
        }

        private void OnImportClick(object sender, RoutedEventArgs args)
        {
            this.ImportRepository();
        }

        private void OnHelpClick(object sender, RoutedEventArgs args)
        {
            AppServices.ShowHelp();
        }

        private void OnOpenRepositoryClick(object sender, RoutedEventArgs args)
        {
            String fileName = FileDialogs2.OpenFile(StringTable.Lookup(1419680462), StringTable.Lookup(1419680480), StringTable.Lookup(1419680498), this.GetRepositoryFileName(), true, null);
            if (!String.IsNullOrEmpty(fileName))
            {
                this.OpenRepository(fileName);
            }
        }

        private void OnRecentRepositoryClick(object sender, ObjectEventArgs<Tuple<MenuItem, String>> args)
        {
            this.OpenRepository(args.Object.Item2);
        }

        private void OnPasswordClick(object sender, RoutedEventArgs args)
        {
            this.ChangePassword();
        }

        private void OnConnectClick(object sender, RoutedEventArgs args)
        {
            // Does nothing when no connector is selected on the active tab.
            if (this.GetSelectedConnector() != null)
            {
                // The dialog closes before the refresh and the query editor start; the selected
                // connector and tab are read again from the controls for each call.
                this.Close();
                RefreshService.RequestRefresh(this.GetSelectedConnector().Name, this.IsSharedTabSelected());
                QueryEditorWindow.OpenEditorWithQuery(this.GetSelectedConnector().Name, this.IsSharedTabSelected(), null);
            }
        }

        private void RefreshConnectorLists()
        {
            this.SharedConnectorList.RefreshConnectors();
            this.EmbeddedConnectorList.RefreshConnectors();
        }

        private void UpdateConnectButton()
        {
            // Enabled only for connectors derived from DbDataConnectorBase; no selection gives
            // null, which fails the type test and disables the button.
            this.ConnectButton.IsEnabled = this.GetSelectedConnector() is DbDataConnectorBase;
        }

        /// <summary>
        /// Returns true once the file is opened and installed as the application repository; on any
        /// exception it shows the error, drops the file from the recent list and returns false.
        /// </summary>
        private bool OpenRepository(String fileName)
        {
            try
            {
                DataConnectorRepository repository = new DataConnectorRepository();
                repository.Open(fileName);
                AppServices.SetRepository(repository);
                AppServices.GetDefault().SharedDataConnectors = repository.GetDataConnectorCollection();
                this.RefreshConnectorLists();
                // This runs before the file box changes, so the recent list gets the repository
                // being replaced; for example, with the box at a.db and b.db opened, a.db is added
                // and the box becomes b.db.
                AppServices.RecentRepositories().Add(this.GetRepositoryFileName());
                this.SetRepositoryFileName(fileName);
                return true;
            }
            catch (Exception ex)
            {
                MessageService.ShowError(StringTable.Lookup(1419680412) + ex.Message, this);
                AppServices.RecentRepositories().Remove(fileName);
                return false;
            }
        }

        /// <summary>
        /// Unlike OpenRepository, the box is set first, so the picked file itself goes into the
        /// recent list; the repository held by AppServices is not replaced here.
        /// </summary>
        private void ImportRepository()
        {
            String fileName = RepositoryPicker.PickRepository();
            // A null or empty pick leaves the box, lists and recent list unchanged.
            if (String.IsNullOrEmpty(fileName))
            {
                return;
            }
            this.SetRepositoryFileName(fileName);
            this.RefreshConnectorLists();
            AppServices.RecentRepositories().Add(this.GetRepositoryFileName());
        }

        private void ChangePassword()
        {
            String passwordHash = String.Empty;
            // If the current hash cannot be read, the error is shown and the user is never
            // prompted.
            try
            {
                passwordHash = AppServices.GetRepository().GetPasswordHash();
            }
            catch (Exception ex)
            {
                MessageService.ShowError(StringTable.Lookup(1419680609) + ex.Message, this);
                return;
            }
            String password = TextPrompt.PromptForText(StringTable.Lookup(1419680546), true, passwordHash, true, null);
            // A null result leaves the password unchanged; any other string, including an empty
            // one, is passed to SetPassword.
            if (password != null)
            {
                try
                {
                    AppServices.GetRepository().SetPassword(password);
                }
                catch (Exception ex)
                {
                    MessageService.ShowError(StringTable.Lookup(1419680705) + ex.Message, this);
                }
            }
        }

        private DataConnectorBase GetSelectedConnector()
        {
            // Any tab other than the shared one counts as embedded.
            if (!this.IsSharedTabSelected())
            {
                return this.EmbeddedConnectorList.GetSelectedConnector();
            }
            return this.SharedConnectorList.GetSelectedConnector();
        }

        private String GetRepositoryFileName()
        {
            return this.RepositoryFileBox.Text;
        }

        private void SetRepositoryFileName(String fileName)
        {
            this.RepositoryFileBox.Text = fileName;
        }

        private Boolean IsSharedTabSelected()
        {
            return this.ModeTabs.SelectedItem == this.SharedTab;
        }

        private void SelectSharedTab(Boolean shared)
        {
            this.ModeTabs.SelectedItem = shared ? this.SharedTab : this.EmbeddedTab;
        }

        /// <summary>
        /// Each setting read here has a counterpart written in SaveSettings; the column-width
        /// settings go to AttachCommand here and to DetachCommand on the same list there.
        /// </summary>
        private void LoadSettings()
        {
            WindowPlacement.Restore(this, AppServices.Settings().DataConnectorsDialogLocationAndSize, false);
            this.SetRepositoryFileName(AppServices.Settings().DataConnectorRepositoryFileName);
            this.SelectSharedTab(AppServices.Settings().ShowSharedDataConnectors);
            this.SharedConnectorList.AttachCommand(AppServices.Settings().DataConnectorsDialogSharedColumnWidths);
            this.EmbeddedConnectorList.AttachCommand(AppServices.Settings().DataConnectorsDialogEmbeddedColumnWidths);
        }

        private void SaveSettings()
        {
            WindowPlacement.Save(this, AppServices.Settings().DataConnectorsDialogLocationAndSize);
            AppServices.Settings().DataConnectorRepositoryFileName = this.GetRepositoryFileName();
            AppServices.Settings().ShowSharedDataConnectors = this.IsSharedTabSelected();
            this.SharedConnectorList.DetachCommand(AppServices.Settings().DataConnectorsDialogSharedColumnWidths);
            this.EmbeddedConnectorList.DetachCommand(AppServices.Settings().DataConnectorsDialogEmbeddedColumnWidths);
        }

        public static void ShowConnectorsDialog(Window owner)
        {
            DataConnectorsDialog dialog = new DataConnectorsDialog()
            {
                Owner = owner == null ? AppServices.GetMainWindow() : owner
            };
            dialog.ShowDialog();
            // ShowDialog blocks until the dialog closes, so listeners hear of it only afterwards,
            // with the dialog as sender.
            RaiseDialogClosed(dialog, EventArgs.Empty);
        }

        public static void AddDialogClosed(EventHandler handler)
        {
            EventHandler current = dialogClosed;
            EventHandler previous;
            // Combines with the value just read and publishes only if the field still holds it; if
            // another thread changed it meanwhile, CompareExchange returns the newer value and the
            // loop retries with that.
            do
            {
                previous = current;
                EventHandler combined = (EventHandler)Delegate.Combine(previous, handler);
                current = Interlocked.CompareExchange<EventHandler>(ref dialogClosed, combined, previous);
            } while ((object)current != (object)previous);
        }

        public static void RemoveDialogClosed(EventHandler handler)
        {
            EventHandler current = dialogClosed;
            EventHandler previous;
            do
            {
                previous = current;
                // Removing a handler that was never added leaves the list as it was; removing the
                // last one leaves null.
                EventHandler remaining = (EventHandler)Delegate.Remove(previous, handler);
                current = Interlocked.CompareExchange<EventHandler>(ref dialogClosed, remaining, previous);
            } while ((object)current != (object)previous);
        }

        protected static void RaiseDialogClosed(Object sender, EventArgs args)
        {
            // Nothing happens when no handler is registered.
            dialogClosed?.Invoke(sender, args);
        }
    }
}
