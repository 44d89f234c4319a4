/*
 * Publishes an in-memory dataset, with an optional analysis view, to a server space chosen in a
 * file browser session. The dataset, view and default file name are set before the dialog is
 * shown. Browser selection and name edits keep TargetPathBox in sync, and the Publish button runs
 * the asynchronous upload. During the upload the isPublishing flag, a per-run
 * CancellationTokenSource and progress handlers on the API client are active, and all of them are
 * reset in one finally block. Closing the window cancels a running upload and saves the window
 * placement.
 */
namespace App.Views
{
    using Morph.CSContracts;
    using Morph.CSContracts.Analysis;
    using Morph.CSContracts.Configuration;
    using Morph.CSContracts.FileBrowser;
    using Morph.CSContracts.Util;
    using Morph.DataDrivers.Hibc;
    using Morph.DataDrivers.MorphServer;
    using Morph.FSContracts;
    using Morph.Server.Sdk.Client;
    using Morph.Server.Sdk.Events;
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    internal sealed partial class PublishDatasetDialog : DialogWindowBase
    {
        private IDataset dataset;
        private AnalysisView analysisView;
        /// <summary>
        /// Exists only while a publish is running; it is null otherwise, which is why OnClosing
        /// uses a null-conditional Cancel.
        /// </summary>
        private CancellationTokenSource cancellationSource;
        /// <summary>
        /// While true, UpdateControls disables the publish option and the browser session so the
        /// target cannot change mid-upload.
        /// </summary>
        private bool isPublishing;

        /// <summary>
        /// This is the default name used whenever the name box is empty or whitespace.
        /// </summary>
        private string fileName = string.Empty;

        public PublishDatasetDialog()
        {
            this.InitializeComponent();
            this.Loaded += this.OnLoaded;

            this.LoadWindowPlacement();
        }

        public IDataset GetDataset()
        {
            return this.dataset;
        }

        public void SetDataset(IDataset e)
        {
            this.dataset = e;
        }

        public AnalysisView GetAnalysisView()
        {
            return this.analysisView;
        }

        public void SetAnalysisView(AnalysisView e)
        {
            this.analysisView = e;
        }

        public string GetFileName()
        {
            return this.fileName;
        }

        public void SetFileName(string e)
        {
            this.fileName = e;
        }

        private void OnLoaded(object e, RoutedEventArgs s)
        {
            WpfUtil.RemoveWindowMinimizeButton(this);
            this.Session.SetSelectedPath(StringResources.bcp(1620356607));
            this.UpdateControls();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            this.ResizeMode = ResizeMode.CanResizeWithGrip;
            this.SizeToContent = SizeToContent.Manual;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Cancelling here makes the pending export throw OperationCanceledException, which
            // PublishDataset handles silently.
            this.cancellationSource?.Cancel();
            this.Session.RefreshBrowser();
            this.SaveWindowPlacement();

            base.OnClosing(e);
        }

        private void OnBrowserStateChanged(object e, EventArgs s)
        {
            this.UpdateControls();
        }

        private void OnBrowserSelectionChanged(object e, EventArgs s)
        {
            // Detached while NameInput.Text is set from code, so OnNameTextChanged does not
            // recompute the target path. It is re-attached afterwards.
            this.NameInput.TextChanged -= this.OnNameTextChanged;

            if (this.Session.GetSelectedFile() != null)
            {
                // With a file selected, the name box shows that file's name without its extension,
                // and the path box shows the file's own full path.
                this.NameInput.Text = this.Session.GetSelectedFile().NameWithoutExtension;
                this.TargetPathBox.Text = this.Session.GetSelectedFile().FullPath;
            }
            else if (this.Session.GetSelectedFolder() != null)
            {
                if (this.Session.GetSelectedFolder().IsRoot)
                {
                    this.TargetPathBox.Text = this.GetFileName() + StringResources.bcp(1620356607);
                }
                else
                {
                    this.TargetPathBox.Text = this.Session.GetSelectedFolder().FullPath + StringResources.bcp(1620322522) + this.GetFileName() + StringResources.bcp(1620356607);
                }

                this.NameInput.Text = this.GetFileName();
            }
            else
            {
                // When nothing is selected, the path box is cleared but NameInput keeps its text.
                this.TargetPathBox.Text = string.Empty;
            }

            this.NameInput.TextChanged += this.OnNameTextChanged;

            this.UpdateControls();
        }

        private void OnNameTextChanged(object e, TextChangedEventArgs s)
        {
            // The name is trimmed, and an empty or whitespace entry falls back to the default file
            // name. For example, "  sales " becomes "sales", and "" becomes GetFileName().
            var name = string.IsNullOrWhiteSpace(this.NameInput.Text) ? this.GetFileName() : this.NameInput.Text.Trim();

            if (this.Session.GetSelectedFile() != null)
            {
                // The selected file's Path is used as the parent folder. The separator is appended
                // only when that path is non-empty, so a file at the root yields just the name
                // plus suffix.
                var folderPath = this.Session.GetSelectedFile().Path;

                if (!string.IsNullOrEmpty(folderPath))
                {
                    folderPath += StringResources.bcp(1620322522);
                }

                this.TargetPathBox.Text = folderPath + name + StringResources.bcp(1620356607);
            }
            else if (this.Session.GetSelectedFolder() != null)
            {
                if (this.Session.GetSelectedFolder().IsRoot)
                {
                    this.TargetPathBox.Text = name + StringResources.bcp(1620356607);
                }
                else
                {
                    this.TargetPathBox.Text = this.Session.GetSelectedFolder().FullPath + StringResources.bcp(1620322522) + name + StringResources.bcp(1620356607);
                }
            }
            else
            {
                this.TargetPathBox.Text = string.Empty;
            }
        }

        private void OnPublishClick(object e, RoutedEventArgs s)
        {
            this.PublishDataset();
        }

        private void OnTransferProgress(object e, FileTransferProgressEventArgs s)
        {
            // Invoke runs the update synchronously on the UI dispatcher, so the progress event can
            // be raised from any thread.
            Application.Current.Dispatcher.Invoke(
                () =>
                {
                    this.TargetPathBox.Value = s.Percent;
                });
        }

        private void UpdateControls()
        {
            // Does nothing until the window has been initialized, because it touches the named
            // XAML controls and the session.
            if (this.IsInitialized)
            {
                WpfUtil.SetVisibility(this.Session.CanBrowse(), this.NameLabel, this.NameInput, this.PathLabel, this.SpaceLabel, this.TargetPathBox);
                this.PublishOption.IsEnabled = this.Session.CanBrowse() && this.Session.GetSelectedItem() != null && !this.isPublishing;
                this.Session.IsEnabled = !this.isPublishing;
            }
        }

        private async void PublishDataset()
        {
            // Repeats the same checks that enable PublishOption, in case the method runs while
            // they no longer hold.
            if (!this.Session.CanBrowse() || this.Session.GetSelectedItem() == null)
            {
                return;
            }

            // Only the raw text in the name box is checked for invalid file-name characters, and
            // an empty box passes this check and later falls back to the default name.
            if (this.NameInput.Text.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                MessageDialogs.fae(StringResources.bcp(1620418493), this);
                return;
            }

            var logMessage = StringResources.bcp(1620487870) + this.GetFileName() + StringResources.bcp(1620487849) + this.Session.GetConnector().ServerUrl;

            try
            {
                var targetName = (string.IsNullOrWhiteSpace(this.NameInput.Text) ? this.GetFileName() : this.NameInput.Text.Trim()) + StringResources.bcp(1620356607);

                // With a file selected, the new file goes into that file's folder, otherwise into
                // the selected folder.
                var targetFolder = this.Session.GetSelectedFile() != null ? this.Session.GetSelectedFile().Path : this.Session.GetSelectedFolder().FullPath;
                var targetPath = FileBrowserItem.CombinePath(targetFolder, targetName, this.Session.GetPathSeparator());
                // The name comparison is case-insensitive and includes the suffix. Publishing
                // under the selected file's own name is treated as an overwrite and confirmed
                // locally, without asking the server.
                var overwritesSelectedFile = this.Session.GetSelectedFile() != null && StringUtil.AreStringsEqualCaseInsensitive(this.Session.GetSelectedFile().Name, targetName);

                // The flag is set before the confirmation prompts, so a declined prompt returns
                // through the finally block, which clears it again.
                this.isPublishing = true;
                this.UpdateControls();

                if (overwritesSelectedFile)
                {
                    if (!MessageDialogs.faf(StringResources.bcp(1620487772), this))
                    {
                        return;
                    }
                }
                else if (await this.Session.GetApiClient().SpaceFileExistsAsync(this.Session.GetApiSession(), targetPath, CancellationToken.None) && !MessageDialogs.faf(StringResources.bcp(1620487794), this))
                {
                    return;
                }

                // From here until the finally block, the wait cursor and progress handlers are set;
                // they and the publishing flag must all be undone on every exit path.
                Mouse.OverrideCursor = Cursors.Wait;

                ErrorLogger.cri(logMessage);
                this.Session.GetApiClient().OnDataDownloadProgress += this.OnTransferProgress;
                this.Session.GetApiClient().OnDataUploadProgress += this.OnTransferProgress;

                // A fresh source is created for each run, so a Cancel from OnClosing affects only
                // the current export.
                this.cancellationSource = new CancellationTokenSource();

                try
                {
                    await
                        DatasetExportDriver.RunQuickExportToServerAsync(
                            this.GetDataset().ToFields(this.cancellationSource.Token),
                            AnalysisView.IsNullOrEmpty(this.GetAnalysisView()) ? null : this.GetAnalysisView(),
                            new MorphServerConnection(this.Session.GetApiClient(), this.Session.GetApiSession()),
                            targetFolder,
                            targetName,
                            this.cancellationSource.Token);
                }
                catch (OperationCanceledException)
                {
                    // Cancellation returns silently with no error dialog; the finally block still
                    // resets state and detaches the progress handlers attached above.
                    Mouse.OverrideCursor = null;
                    return;
                }

                // Forces the bar to show completion before the success message, since the finally
                // block later resets it to 0.
                this.TargetPathBox.Value = 100;
                this.TargetPathBox.Refresh();

                // The tree is reloaded and the new file selected only when a new file was created;
                // an overwrite leaves the current selection as it is.
                if (this.Session.GetSelectedItem() != null && !overwritesSelectedFile)
                {
                    await this.Session.ReloadTreeAsync();
                    this.Session.SelectPath(targetPath);
                }

                this.Session.GetApiClient().OnDataDownloadProgress -= this.OnTransferProgress;
                this.Session.GetApiClient().OnDataUploadProgress -= this.OnTransferProgress;
                Mouse.OverrideCursor = null;

                MessageDialogs.fad(StringResources.bcp(1620431340), this);
                // Setting DialogResult closes the modal window, and ShowDialog then returns true.
                this.DialogResult = true;
            }
            catch (Exception ex)
            {
                // Any other failure is logged with the same message built before the upload and
                // shown to the user with the exception text. The dialog stays open so the user can
                // retry.
                Mouse.OverrideCursor = null;
                ErrorLogger.crf(ex, logMessage);
                MessageDialogs.fae(StringResources.bcp(1620487720) + ex.Message, this);
            }
            finally
            {
                this.Session.GetApiClient().OnDataDownloadProgress -= this.OnTransferProgress;
                this.Session.GetApiClient().OnDataUploadProgress -= this.OnTransferProgress;
                this.isPublishing = false;
                // Disposed and cleared so a later close does not call Cancel on a disposed source.
                this.cancellationSource?.Dispose();
                this.cancellationSource = null;
                this.UpdateControls();
                this.TargetPathBox.Value = 0;
                Mouse.OverrideCursor = null;
            }
        }

        private void LoadWindowPlacement()
        {
            ConfigurationUtil.ReadWindowLocationAndSize(this, AppContext2.buk().PublishDatasetDialogLocationAndSize, false);
        }

        private void SaveWindowPlacement()
        {
            ConfigurationUtil.SaveWindowLocationAndSize(this, AppContext2.buk().PublishDatasetDialogLocationAndSize);
        }

        /// <summary>
        /// The default file name is the table name passed through SanitizeNameForFileSystem with
        /// the same resource string that PublishDataset appends as the suffix. The method returns
        /// true only when a publish completed; any other close yields false.
        /// </summary>
        public static bool ShowPublishDialog(IDataset e, Table s)
        {
            var dialog = new PublishDatasetDialog();
            dialog.SetDataset(e);
            dialog.SetAnalysisView(s.AnalysisView);
            dialog.SetFileName(s.Name.SanitizeNameForFileSystem(StringResources.bcp(1620356607)));

            return dialog.ShowDialog().Value;
        }
    }
}
