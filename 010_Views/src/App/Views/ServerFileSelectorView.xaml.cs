/*
 * Hosts a server file browser whose visibility follows the availability of its ServerSession, and
 * re-exposes that session's connection objects and the browser's selection to callers. Done opens
 * a modal file chooser built from the session's connector, API client and API session plus the
 * stored extensions, and raises SelectionChanged only after that modal has finished. The Completed
 * and ItemSelected events of ServerSession are re-raised as this control's own events. Session
 * errors are logged together with the server URL and shown to the user.
 */
namespace App.Views
{
    using System;
    using System.Threading.Tasks;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Markup;
    using Morph.CSContracts;
    using Morph.CSContracts.DataConnectors;
    using Morph.CSContracts.FileBrowser;
    using Morph.CSContracts.Util;
    using Morph.DataDrivers.ExtendedMorphSdk;
    using Morph.Server.Sdk.Model;

    /// <summary>
    /// Interaction logic for ServerFileSelectorView.xaml
    /// </summary>
    internal sealed partial class ServerFileSelectorView : UserControl,
                    IComponentConnector
    {
        /// <summary>
        /// Set only by SetSelectedPaths, so it stays null until that method is called;
        /// FetchRemoteFilesAsync passes it to the modal as is.
        /// </summary>
        private string[] acceptableFileExtensions;

        public ServerFileSelectorView()
        {
            this.InitializeComponent();
            // Hides or shows Browser and StatusText according to whether the session is available,
            // before any caller has configured the control.
            this.InitializeControlState();
        }

        public event EventHandler SelectionChanged;

        public event EventHandler Completed;

        public event ObjectEventHandler ItemSelected;

        public string StatusMessage
        {
            get
            {
                return this.StatusText.Text;
            }

            set
            {
                this.StatusText.Text = value;
            }
        }

        public void SetSelectedPath(string paraName)
        {
            this.SetSelectedPaths(new string[] { paraName });
        }

        /// <summary>
        /// Refreshes visibility, stores the given array as the acceptable extensions, asks the
        /// session to set up its extensions, then refreshes visibility again so the controls match
        /// the session's availability after that call.
        /// </summary>
        public void SetSelectedPaths(string[] paraName)
        {
            this.InitializeControlState();
            this.acceptableFileExtensions = paraName;
            this.ServerSession.InitializeFileExtensions();
            this.InitializeControlState();
        }

        public void RefreshBrowser()
        {
            this.ServerSession.ForceReload();
        }

        public FileBrowserItem GetSelectedItem()
        {
            return this.Browser.GetSelectedItem();
        }

        public File GetSelectedFile()
        {
            return this.Browser.GetSelectedFile();
        }

        public Folder GetSelectedFolder()
        {
            return this.Browser.GetSelectedFolder();
        }

        public string GetPathSeparator()
        {
            return this.Browser.GetRootAndPath().PathSeparator;
        }

        public async Task ReloadTreeAsync()
        {
            await this.Browser.ForceReloadAsync();
        }

        public void SelectPath(string path)
        {
            this.Browser.SelectPath(path);
        }

        public ExtendedMorphServerApiClient GetApiClient()
        {
            return this.ServerSession.GetApiClient();
        }

        public ApiSession GetApiSession()
        {
            return this.ServerSession.GetApiSession();
        }

        public MorphServerDataConnector GetConnector()
        {
            return this.ServerSession.GetConnector();
        }

        public bool CanBrowse()
        {
            return this.ServerSession.IsAvailable();
        }

        public bool IsServerConnected()
        {
            return this.ServerSession.IsConnected();
        }

        protected void OnSelectionChanged(EventArgs e)
        {
            // Copying the delegate to a local first means the null check and the call use the same
            // subscriber list, even if the last handler is removed in between; OnCompleted and
            // OnItemSelected do the same.
            var handler = this.SelectionChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected void OnCompleted(EventArgs e)
        {
            var handler = this.Completed;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected void OnItemSelected(ObjectEventArgs e)
        {
            var handler = this.ItemSelected;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Handler, so it is async void; SelectionChanged is raised only after the modal browse has
        /// completed or its error has been shown.
        /// </summary>
        private async void Done(object sender, EventArgs e)
        {
            await this.FetchRemoteFilesAsync();
            this.OnSelectionChanged(e);
        }

        private void ServerSession_Completed(object sender, EventArgs e)
        {
            // Forwards EventArgs.Empty rather than the session's own arguments.
            this.OnCompleted(EventArgs.Empty);
        }

        private void ServerSession_ItemSelected(
                            object sender,
                            ObjectEventArgs e)
        {
            this.OnItemSelected(e);
        }

        private async Task FetchRemoteFilesAsync()
        {
            // With no available session no modal is opened and the wait cursor is never set.
            if (!this.ServerSession.IsAvailable())
            {
                return;
            }

            try
            {
                // The wait cursor is cleared once the modal browse finishes or fails.
                Mouse.OverrideCursor = Cursors.Wait;
                // The literal true and acceptableFileExtensions are passed straight to the modal;
                // its connector, API client and session all come from ServerSession.
                var dlg = new ServerFileSelectorModal(
                            this.GetConnector(),
                            this.GetApiClient(),
                            this.GetApiSession(),
                            true,
                            this.acceptableFileExtensions);
                await this.Browser.ShowDialogAsync(dlg);
                Mouse.OverrideCursor = null;
                this.InitializeControlState();
            }
            catch (Exception ex)
            {
                // The failure path repeats the cursor reset and visibility refresh of the success
                // path, so the wait cursor never stays on after an exception.
                Mouse.OverrideCursor = null;
                this.InitializeControlState();
                MessageDialogs.Show(
                            StringResources.Get(1620486541) + ex.Message,
                            this);
            }
        }

        private void ServerSession_Error(object sender, ErrorEventArgs e)
        {
            // The log entry joins the operation name, a resource string and the connector's server
            // URL; the dialog below instead uses the lower-cased operation and the exception
            // message.
            ErrorLogger.Log(
                            e.GetException(),
                            e.GetOperation() + StringResources.Get(1620488075) +
                            this.GetConnector().ServerUrl);
            MessageDialogs.Show(
                            StringResources.Get(1620397586) +
                            e.GetOperation().ToLower() +
                            StringResources.Get(1620397583) +
                            e.GetException().Message,
                            this);
        }

        private void InitializeControlState()
        {
            WpfUtil.SetVisibility(
                            this.ServerSession.IsAvailable(),
                            this.Browser,
                            this.StatusText);
        }
    }
}
