/*
 * Shows a modal dialog where the user picks a computed result from a server catalog and downloads
 * its project file into a local working directory. The catalog browser is attached once the window
 * has loaded and is limited to computed results. Selecting an item fills in a local file name
 * taken from the result's project path. Opening, by button or double-click, downloads the project
 * XML over the selected space's connection and writes the file origin into it. It then saves the
 * XML to a temp file and moves that file to the target path. The fields _isInProgress, the two
 * cancellation sources and _tempFilePath tie the download to control availability, cancellation on
 * close and temp-file cleanup.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Catalog.Results;
using Morph.CSContracts.FileOrigins;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;
using Morph.DataDrivers.MorphServer;
using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Events;
using Morph.Server.Sdk.Model;
using Morph.Wpf.Common.Utils;
using Views;

namespace Morph.Catalog
{
   internal partial class OpenProjectFromCatalogDialog : DialogWindowBase
   {
      /// <summary>
      /// Token source for the catalog browser's operations; OnClosing cancels it so pending
      /// browsing stops when the dialog closes.
      /// </summary>
      private CancellationTokenSource? _ctsFileBrowser;
      /// <summary>
      /// Token source for the running download; it is null outside OpenProject, so OnClosing's
      /// null-conditional cancel then does nothing.
      /// </summary>
      private CancellationTokenSource? _ctsDownload;
      /// <summary>
      /// True only while OpenProject is downloading; SetAvailabilityOfControls uses it to show the
      /// progress widgets and to disable the Open button and the browser.
      /// </summary>
      private bool _isInProgress;

      /// <summary>
      /// Local path of the downloaded project, set just before DialogResult becomes true and read
      /// by ShowOpenProjectFromCatalogDialog.
      /// </summary>
      public string ProjectFilePath { get; set; } = string.Empty;

      /// <summary>
      /// Server-side path of the same project, returned together with ProjectFilePath.
      /// </summary>
      public string ServerFilePath { get; set; } = string.Empty;

      /// <summary>
      /// Temp file that receives the downloaded XML before it replaces the target; an empty value
      /// means there is nothing to delete.
      /// </summary>
      private string _tempFilePath = string.Empty;


      /// <summary>
      /// Constructor
      /// </summary>
      public OpenProjectFromCatalogDialog()
      {
         this.InitializeComponent();
         // ReadSettings must follow InitializeComponent because it uses ctlWorkingDirectory, which
         // InitializeComponent creates.
         this.ReadSettings();
      }

      /// <summary>
      /// Assigned by StartBrowsing, so it stays null until window_Loaded has run.
      /// </summary>
      public CatalogFileBrowser? FileBrowser { get; private set; }

      /// <inheritdoc/>
      protected override bool HasMaximizeButton => true;


      #region Event handlers

      private void window_Loaded(object sender,
                                 RoutedEventArgs e)
      {
         // Initialize file browser
         this.ctlFileBrowser.SetFolderIconKey(ResourceStrings.ResolveString(548617762));
         this.ctlFileBrowser.SetFileIconKey(ResourceStrings.ResolveString(548657239));
         // StartBrowsing is async void, so the next line runs before attaching finishes; later
         // selection changes refresh the controls again.
         this.StartBrowsing();

         this.SetAvailabilityOfControls();
      }

      /// <inheritdoc/>
      protected override void OnInitialized(EventArgs e)
      {
         base.OnInitialized(e);

         // Lets the user resize the window and keeps the chosen size instead of fitting the
         // content.
         this.ResizeMode = ResizeMode.CanResizeWithGrip;
         this.SizeToContent = SizeToContent.Manual;
      }


      /// <inheritdoc/>
      protected override void OnClosing(CancelEventArgs e)
      {
         // Both sources are cancelled before the settings are saved and the temp file is deleted;
         // a cancelled download ends in OpenProject's OperationCanceledException branch.
         this._ctsFileBrowser?.Cancel();
         this._ctsDownload?.Cancel();

         this.SaveSettings();
         this.DeleteTempFile();

         base.OnClosing(e);
      }

      /// <summary>
      /// Start browsing the catalog.
      /// </summary>
      private async void StartBrowsing()
      {
         // A fresh token source is handed to the control before the browser is attached, so
         // OnClosing can cancel the browser's work.
         this._ctsFileBrowser = new CancellationTokenSource();
         this.FileBrowser = new CatalogFileBrowser(true,
                                                   this);
         this.FileBrowser.SetComputedOnly(true);
         this.ctlFileBrowser.Focus();
         this.ctlFileBrowser.SetCancellationToken(this._ctsFileBrowser.Token);

         await this.ctlFileBrowser.AttachBrowserAsync(this.FileBrowser);
      }

      private void ctlFileBrowser_SelectionChanged(object? sender,
                                                   EventArgs e)
      {
         // A name appears only when the selected tag is a CatalogItem whose result is a
         // ComputedResultBase; for example, the project path "/reports/sales.xml" gives
         // "sales.xml". Any other selection clears the box.
         this.txtFileName.Text = this.ctlFileBrowser.GetSelectedItem()?.Tag is CatalogItem cSelectedItem && cSelectedItem.Result is ComputedResultBase cComputedResult
                                    ? Path.GetFileName(cComputedResult.ProjectPath)
                                    : string.Empty;
         this.SetAvailabilityOfControls();
      }

      private void ctlFileBrowser_OperationException(object sender,
                                                     ExceptionEventArgs2 e)
      {
         // Logs the exception with its details, then shows an error made of localized text, the
         // lower-cased details and the exception message.
         Loggers.App.Error(e.GetException(),
                           $"{e.GetDetails()}");
         MessageDialogs.ShowError(ResourceStrings.ResolveString(548666658) + e.GetDetails().ToLower() + ResourceStrings.ResolveString(548545176) + e.GetException().Message,
                                  this);
      }

      /// <summary>
      /// Open project
      /// </summary>
      private async void ctlFileBrowser_ItemDoubleClick(object? sender,
                                                        ObjectEventArgs e)
      {
         await this.OpenProject();
      }

      /// <summary>
      /// Open project
      /// </summary>
      private async void btnOpen_Click(object sender,
                                       RoutedEventArgs e)
      {
         await this.OpenProject();
      }

      private void ctlWorkingDirectory_FolderPathChanged(object? sender,
                                                         EventArgs e)
      {
         this.SetAvailabilityOfControls();
      }

      private void txtFileName_TextChanged(object sender,
                                           TextChangedEventArgs e)
      {
         this.SetAvailabilityOfControls();
      }


      /// <summary>
      /// Event handler for api client progress information.
      /// </summary>
      private void apiClient_FileProgress(object? sender,
                                          FileTransferProgressEventArgs e)
      {
         // Dispatcher.Invoke sets the bar on the UI thread, where WPF allows control access, and
         // waits until the update is done.
         Application.Current.Dispatcher.Invoke(() => this.pbProgress.Value = e.Percent);
      }

      #endregion Event handlers




      /// <summary>
      /// Open project file
      /// </summary>
      private async Task OpenProject()
      {
         // Check supplied data
         if (this.ctlFileBrowser.GetSelectedFile() == null ||
             this.ctlWorkingDirectory.ValidatePath(true, null) == false ||
             this.txtFileName.ValidateInput(ResourceStrings.ResolveString(548545309), false, null, false) == false)
         {
            // Stops without downloading when no file is selected or when the working directory or
            // file name fails validation.
            return;
         }

         // For example, working directory "C:\Work" and name "sales.xml" give "C:\Work\sales.xml".
         string localFilePath = Path.Combine(this.ctlWorkingDirectory.GetPathText(), this.txtFileName.Text);
         if (File.Exists(localFilePath))
         {
            // Asks before overwriting an existing local file; answering No leaves everything
            // unchanged.
            if (MessageDialogs.ConfirmYesNo(string.Concat(ResourceStrings.ResolveString(548545293),
                                                          localFilePath,
                                                          ResourceStrings.ResolveString(548545285)),
                                            this) == false)
            {
               return;
            }
         }

         // A selection was checked at the top, so only an item whose result is not a computed
         // result returns here.
         CatalogItem? item = this.ctlFileBrowser.GetSelectedItem().Tag as CatalogItem;
         if (item!.Result is not ComputedResultBase result)
         {
            return;
         }

         string serverProjectFilePath = result.ProjectPath;
         IServerConnection? itemConnection = null;

         try
         {
            Mouse.OverrideCursor = Cursors.Wait;
            Loggers.App.Debug(ResourceStrings.ResolveString(548545243),
                              this.ctlFileBrowser?.GetSelectedFile()?.FullPath);

            this._ctsDownload = new CancellationTokenSource();
            // Gets or opens the connection for the selected space; the progress handler then makes
            // pbProgress follow the download.
            IServerConnection connection = await ServerConnections.GetConnectionProvider().GetOrOpenConnectionAsync(ServerLinkManager.GetSelectedSpaceId(),
                                                                                                                    this._ctsDownload.Token);
            itemConnection = connection;
            itemConnection.ApiClient.OnDataDownloadProgress += this.apiClient_FileProgress;

            // The rest of the download uses this new source. Setting _isInProgress and refreshing
            // the controls shows the progress bar and disables Open and the browser. Each attempt
            // gets a unique GUID-named temp file under Global.TempPath.
            this._ctsDownload = new CancellationTokenSource();
            this._isInProgress = true;
            this._tempFilePath = Path.Combine(Global.TempPath, Guid.NewGuid().ToString());
            this.SetAvailabilityOfControls();

            // Fetches the file origin before the content; the origin is then saved into the
            // document's root element, so the local copy carries its server origin.
            FileOrigin fileOrigin = await new FileOriginService().FetchOriginAsync(itemConnection.ApiClient,
                                                                                   itemConnection.ApiSession,
                                                                                   FileOriginService.ServerContext.FromServerLink(ServerLinkManager.GetSelectedServerLink()),
                                                                                   serverProjectFilePath,
                                                                                   this._ctsDownload.Token);
            XDocument doc;
            using (ServerStreamingData data = await itemConnection.ApiClient.SpaceOpenStreamingDataAsync(itemConnection.ApiSession,
                                                                                                        itemConnection.SpaceName,
                                                                                                        serverProjectFilePath,
                                                                                                        this._ctsDownload.Token))
            {
               // PreserveWhitespace keeps the document's whitespace when it is saved again below.
               doc = XDocument.Load(data.Stream,
                                    LoadOptions.PreserveWhitespace);
            }
            fileOrigin.Save(doc.Root);

            // FileMode.Create creates the temp file or truncates an existing one.
            using (Stream stream = File.Open(this._tempFilePath, FileMode.Create))
            {
               doc.Save(stream);
            }

            // The local file is only touched after the whole document has been written to the temp
            // file; Overwrite matches the overwrite the user confirmed above.
            FileSystemUtil.ReplaceTargetFileWithTempFile(localFilePath,
                                                         this._tempFilePath,
                                                         FileExistsOptionWithRename.Overwrite,
                                                         this._ctsDownload.Token);

            // Both result paths are set before DialogResult = true, which closes the dialog and
            // makes ShowDialog return true.
            ServerFilePath = serverProjectFilePath;
            this.pbProgress.Value = 100;
            WpfUtil.Refresh(this.pbProgress);
            ProjectFilePath = localFilePath;

            this._ctsDownload = null;
            itemConnection.ApiClient.OnDataDownloadProgress -= this.apiClient_FileProgress;

            // Remembers the working directory; ReadSettings uses it as the default the next time.
            Global.Configuration.WorkingDirectory = this.ctlWorkingDirectory.GetPathText();
            Mouse.OverrideCursor = null;

            this.DialogResult = true;
         }
         catch (OperationCanceledException)
         {
            // Nothing to do
         }
         catch (Exception exc)
         {
            // On other failures the controls are re-enabled and the error is logged and shown; the
            // dialog stays open so the user can try again.
            this._ctsDownload = null;
            this._isInProgress = false;
            this.SetAvailabilityOfControls();

            Mouse.OverrideCursor = null;
            Loggers.App.Error(exc,
                              ResourceStrings.ResolveString(548545243),
                              this.ctlFileBrowser?.GetSelectedFile()?.FullPath);
            MessageDialogs.ShowError(ResourceStrings.ResolveString(548545272) + exc.Message,
                                     this);
         }
         finally
         {
            // Runs after success, cancellation and error alike. It resets the progress state and
            // zeroes the bar. It unsubscribes the handler only if a connection was obtained,
            // re-enables the controls and deletes the temp file.
            Mouse.OverrideCursor = null;
            this._isInProgress = false;
            this._ctsDownload = null;
            if (itemConnection is not null)
            {
               itemConnection.ApiClient.OnDataDownloadProgress -= this.apiClient_FileProgress;
            }
            this.SetAvailabilityOfControls();
            this.pbProgress.Value = 0;
            this.DeleteTempFile();
         }
      }


      /// <summary>
      /// Set availability of controls.
      /// </summary>
      private void SetAvailabilityOfControls()
      {
         // Does nothing before the window is initialized, when the named controls may not yet be
         // set.
         if (this.IsInitialized)
         {
            WpfUtil.SetVisibility(this._isInProgress,
                                  this.tbOpening,
                                  this.pbProgress);
            // Open is enabled only with a selected file, a non-blank directory, a non-blank name
            // and no download running.
            this.btnOpen.IsEnabled = this.ctlFileBrowser.GetSelectedFile() != null &&
                                     string.IsNullOrWhiteSpace(this.ctlWorkingDirectory.GetPathText()) == false &&
                                     string.IsNullOrWhiteSpace(this.txtFileName.Text) == false &&
                                     this._isInProgress == false;
            this.ctlFileBrowser.IsEnabled = this._isInProgress == false;
         }
      }

      /// <summary>
      /// Delete temp file if any
      /// </summary>
      private void DeleteTempFile()
      {
         // An empty path means no temp file; clearing it afterwards makes a second call, from
         // finally and then OnClosing, do nothing.
         if (string.IsNullOrEmpty(this._tempFilePath) == false)
         {
            // Uses CancellationToken.None so the deletion is not cut short by a cancelled
            // download.
            FileSystemUtil.DeleteTempFileWithSeveralAttempts(this._tempFilePath,
                                                             CancellationToken.None);
            this._tempFilePath = string.Empty;
         }
      }


      #region Persistence

      /// <summary>
      /// Read settings from file and apply.
      /// </summary>
      private void ReadSettings()
      {
         // Restores the window position and size from the catalog configuration, where
         // SaveSettings stores them on close.
         ConfigurationUtil.ReadWindowLocationAndSize(this,
                                                     Global.Configuration.CatalogConfiguration.GetWindowSettings());
         // Falls back to the user's Documents folder when no working directory has been stored.
         this.ctlWorkingDirectory.SetPathText(string.IsNullOrEmpty(Global.Configuration.WorkingDirectory) ? Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) : Global.Configuration.WorkingDirectory);
      }

      /// <summary>
      /// Save settings to file.
      /// </summary>
      private void SaveSettings()
      {
         // Called from OnClosing, so the current window position and size are stored each time the
         // dialog closes.
         ConfigurationUtil.SaveWindowLocationAndSize(this,
                                                     Global.Configuration.CatalogConfiguration.GetWindowSettings());
      }

      #endregion Persistence



      /// <summary>
      /// Show dialog
      /// </summary>
      /// <param name="owner">The modal parent window</param>
      /// <returns>A tuple about file path and server file path; empty tuple if cancelled</returns>
      public static Tuple<string, string> ShowOpenProjectFromCatalogDialog(Window? owner = null)
      {
         // Setting Owner ties the modal dialog to the given parent window.
         OpenProjectFromCatalogDialog dlg = new()
         {
            Owner = owner,
         };

         // Only a true result, set by OpenProject after a successful download, returns the paths;
         // closing in any other way yields two empty strings.
         if (dlg.ShowDialog() == true)
         {
            return Tuple.Create(dlg.ProjectFilePath, dlg.ServerFilePath);
         }

         return Tuple.Create(string.Empty, string.Empty);
      }
   }
}
