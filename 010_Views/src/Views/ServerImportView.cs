/*
 * A WPF control for picking a dataset file on a connected server and bringing it in one of three
 * ways chosen by radio buttons: download it to a local file and load its analysis view, open it by
 * link (optionally building a data connector definition), or run a quick import that yields a
 * dataset. The host must call SetModule before LoadView, because LoadView fills the table list
 * from that module. It then selects link mode and refreshes the controls. ImportAsync runs from
 * the open button or the selector's transfer event, marks the control busy, and stores its results
 * in fields that the host reads back through the getters. UIStateRefresh recomputes visibility and
 * enablement after each change and raises ImportFinished with whether an import can start now.
 */
using GrpcDotNetNamedPipes;
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Analysis;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.FileBrowser;
using Morph.CSContracts.Logging;
using Morph.CSContracts.Util;
using Morph.DataDrivers;
using Morph.DataDrivers.Hibc;
using Morph.DataDrivers.MorphServer;
using Morph.DataServices;
using Morph.FSContracts;
using Morph.Server.Sdk.Client;
using Morph.Server.Sdk.Events;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using File = System.IO.File;

namespace Views;

internal sealed partial class ServerImportView : UserControl
{
    /// <summary>
    /// Read by lnk_InitializeTableList, so it must be set before LoadView; it is null until then.
    /// </summary>
    private Module module = null!;
    private string selectedFile = string.Empty;
    private Dataset dataset = null!;
    private AnalysisView analysisView = null!;
    private string lastTableSelected = string.Empty;
    private DataConnectorDefinition dataConnectorDefinition = null!;
    /// <summary>
    /// Copied from the selector during a link import; when false, a data connector definition is
    /// also built.
    /// </summary>
    private bool useServerLink;
    /// <summary>
    /// A fresh source is created for each import so that Unload can cancel it; it returns to null
    /// when the import ends.
    /// </summary>
    private CancellationTokenSource? cts;
    /// <summary>
    /// True while ImportAsync runs; UIStateRefresh then shows the progress bar and disables every
    /// input.
    /// </summary>
    private bool processbusy;
    /// <summary>
    /// Temp file that a download writes into before it is copied to the chosen path; empty when
    /// there is none.
    /// </summary>
    private string fileToCopyOnCancel = string.Empty;

    /// <summary>
    /// Raised on every UIStateRefresh, false while busy, so it reports readiness to import as well
    /// as completion.
    /// </summary>
    public event BooleanEventHandler? ImportFinished;

    public ServerImportView()
    {
        InitializeComponent();
    }

    public Module GetModule() => module;

    public void SetModule(Module module) => this.module = module;

    public string GetSourcePath() => selectedFile;

    public void SetSourcePath(string selectedFile) => this.selectedFile = selectedFile;

    public Dataset GetDataset() => dataset;

    public void SetDataset(Dataset dataset) => this.dataset = dataset;

    public AnalysisView GetAnalysisView() => analysisView;

    public void SetAnalysisView(AnalysisView analysis) => analysisView = analysis;

    public string GetSelectedTable() => lastTableSelected;

    public void SetSelectedTable(string lastTableSelected) => this.lastTableSelected = lastTableSelected;

    public DataConnectorDefinition GetDataConnectorDefinition() => dataConnectorDefinition;

    public void SetDataConnectorDefinition(DataConnectorDefinition dataConnectorDefinition) => this.dataConnectorDefinition = dataConnectorDefinition;

    public bool GetDataConnectorCreated() => useServerLink;

    public void SetDataConnectorCreated(bool useServerLink) => this.useServerLink = useServerLink;

    /// <summary>
    /// Order matters: the table list needs the module, and the explicit refresh covers the case
    /// where link mode was already checked and no Checked event fires.
    /// </summary>
    public void LoadView()
    {
        lnk_InitializeTableList();
        // The selector lists the server's dataset files, as the dataset export view's selector does
        // (the name it was given here, StaticResource.RecentOpened, stands nowhere).
        serverFileSelector.Initialize(Import.DatasetFileExtension, string.Empty);
        SetImportMode(ImportMode.FromLinkDataset);
        UIStateRefresh();
    }

    /// <summary>
    /// Cancelling first stops a running download before the temp file it writes into is deleted.
    /// </summary>
    public void Unload()
    {
        cts?.Cancel();
        serverFileSelector.Unload();
        CleanTempFileIfApplicable();
    }

    /// <summary>
    /// The API client raises this handler, so the value is set through the application dispatcher,
    /// which runs it on the UI thread.
    /// </summary>
    private void FileTransferProgess(object sender, FileTransferProgressEventArgs e)
    {
        Application.Current.Dispatcher.Invoke(() => progressBar.Value = e.Percent);
    }

    private void ServerFileSelector_SelectedItemChanged(object? sender, EventArgs e)
    {
        // Proposes a local target made of the selected file's name inside the project directory,
        // e.g. project C:\p\a.x and server file d.y give C:\p\d.y; empty when nothing is selected.
        filePathTextBox.Text = serverFileSelector.SelectedFile != null
                                                  ? Path.Combine(GetProjectDirectory(), serverFileSelector.SelectedFile.Name)
                                                  : string.Empty;

        UIStateRefresh();
    }

    private void ServerFileSelector_ServerSelectionChanged(object sender, EventArgs e)
    {
        UIStateRefresh();
    }

    /// <summary>
    /// Event handlers must be async void; ImportAsync handles its own exceptions, and its result is
    /// not used here.
    /// </summary>
    private async void ServerFileSelector_ServerTransferStarted(object sender, ObjectEventArgs e)
    {
        await ImportAsync();
    }

    private void RadioButton_Checked(object sender, RoutedEventArgs e)
    {
        UIStateRefresh();
    }

    private void CmbAnalysisView_SelectionChanged(object sender, TextChangedEventArgs e)
    {
        UIStateRefresh();
    }

    private void RadioOpenDataset_Checked(object sender, RoutedEventArgs e)
    {
        UIStateRefresh();
    }

    private async void OpenDatasetFromLinkBtn_Click(object sender, RoutedEventArgs e)
    {
        await ImportAsync();
    }

    public async Task<bool> ImportAsync()
    {
        // Returns false and does nothing when there is no connection or selection, the local path
        // is invalid, or the user declines to overwrite it.
        if (!serverFileSelector.IsConnected || serverFileSelector.SelectedFile == null)
            return false;
        if (GetImportMode() == ImportMode.FromServerDataset && !filePathTextBox.ValidateInput(true, null))
            return false;
        // Only download mode writes a local file, so the overwrite question is asked only in that
        // mode.
        if (GetImportMode() == ImportMode.FromServerDataset && File.Exists(filePathTextBox.GetTrimmedText()) &&
            !MessageDialogs.ConfirmYesNo("Dataset file \"" + filePathTextBox.GetTrimmedText() + "\" already exists. Overwrite it?", this))
        {
            return false;
        }

        string currentOperation = "Open the server dataset \"" + serverFileSelector.SelectedFile.FullPath + "\" from " + serverFileSelector.ServerUrl;


        IServerConnection? serverConnection = null;

        try
        {
            Mouse.OverrideCursor = Cursors.Wait;
            Loggers.Ui.Debug(currentOperation);
            cts = new CancellationTokenSource();

            // Set before the first await, so the inputs are disabled and the progress bar is shown
            // for the whole operation.
            processbusy = true;
            UIStateRefresh();

            serverConnection = await ServerConnections.GetConnectionAsync(cts.Token);
            // The same handler serves both directions; finally removes it, so later transfers on
            // this connection no longer move this progress bar.
            serverConnection.ApiClient.OnDataDownloadProgress += FileTransferProgess;
            serverConnection.ApiClient.OnDataUploadProgress += FileTransferProgess;


            string localFile;
            switch (GetImportMode())
            {
                case ImportMode.FromServerDataset:
                    localFile = filePathTextBox.GetTrimmedText();
                    // The download goes to a new GUID-named temp file and is copied with overwrite
                    // only after it completes, so a cancelled download leaves the existing target
                    // untouched.
                    fileToCopyOnCancel = Path.Combine(Morph.Global.TempPath, Guid.NewGuid().ToString());
                    await new DataTransferUtility(serverConnection.ApiClient, serverConnection.ApiSession, serverConnection.SpaceName)
                          .SpaceDownloadFileIntoFileAsync(serverFileSelector.SelectedFile.FullPath, fileToCopyOnCancel, cts.Token, true);
                    File.Copy(fileToCopyOnCancel, localFile, true);
                    SetAnalysisView(DatasetImportDriver.LoadAnalysisViewFromFile(localFile, cts.Token));
                    SetSourcePath(localFile);

                    break;
                //Imports the file link as dataset
                case ImportMode.FromLinkDataset:

                    // Link mode keeps the server path as the source instead of a local file.
                    SetSourcePath(serverFileSelector.SelectedFile.FullPath);

                    //Import usinf FileLink
                    SetDataConnectorCreated(serverFileSelector.UseServerLink);
                    if (!GetDataConnectorCreated())
                        SetDataConnectorDefinition(serverFileSelector.CreateDataConnectorDefinition());

                    AnalysisView av = await DatasetImportDriver.LoadAnalysisViewFromServerAsync(serverConnection, serverFileSelector.SelectedFile.FullPath, cts.Token);
                    SetAnalysisView(av);
                    break;
                // Reached in table mode: the quick import returns both a dataset and its analysis
                // view.
                default:
                    DatasetImportResult import = await DatasetImportDriver.RunQuickImportFromServerAsync(await ServerConnections.GetConnectionAsync(cts.Token),
                                                                                                         serverFileSelector.SelectedFile.FullPath,
                                                                                                         true, cts.Token);
                    SetDataset(import.GetDataset());
                    SetAnalysisView(import.AnalysisView);
                    break;
            }

            // Sets the bar to full and forces a redraw so the completed state shows before the
            // finally block resets it to 0.
            progressBar.Value = 100;
            WpfUtil.Refresh(progressBar);

            if (GetImportMode() == ImportMode.FromLinkOnlyAnalysisView)
            {
                // Index 0 is the "ALL" entry added by lnk_InitializeTableList, and it is stored as
                // an empty string instead of that label.
                SetSelectedTable(tableComboBox.SelectedIndex == 0 ? string.Empty : (string)tableComboBox.SelectedItem);
            }

            cts = null;
            Mouse.OverrideCursor = null;
            return true;
        }
        catch (OperationCanceledException)
        {
            Mouse.OverrideCursor = null;
            return false;
        }
        catch (Exception ex)
        {
            processbusy = false;
            cts = null;
            UIStateRefresh();
            Mouse.OverrideCursor = null;
            Loggers.App.Error(ex, currentOperation);
            MessageDialogs.ShowError("Failed to Open into Dataset Editor the server file:" + ex.Message, this);
            return false;
        }
        finally
        {
            // The connection is null when GetConnectionAsync itself failed or was cancelled, so
            // there is nothing to unsubscribe.
            if (serverConnection != null)
            {
                serverConnection.ApiClient.OnDataDownloadProgress -= FileTransferProgess;
                serverConnection.ApiClient.OnDataUploadProgress -= FileTransferProgess;
            }

            // Runs on every path, so the controls are always re-enabled and the progress bar reset
            // after an attempt.
            processbusy = false;
            cts = null;
            UIStateRefresh();

            progressBar.Value = 0;
            CleanTempFileIfApplicable();
        }
    }

    /// <summary>
    ///     Builds the table list from the module's sorted tables.
    /// </summary>
    private void lnk_InitializeTableList()
    {
        // "ALL" always comes first, so with no tables in the module it is the only entry and index
        // 0 stays selectable.
        List<string> tables = ["ALL"];

        List<Table> sortedTables = TableActions.GetSortedTables(GetModule());
        if (!CollectionUtil.IsListNullOrEmpty(sortedTables))
        {
            foreach (Table table in sortedTables) tables.Add(table.Name);
        }

        tableComboBox.ItemsSource = tables;
        tableComboBox.SelectedIndex = 0;
    }

    /// <summary>
    /// Uses the folder of the current project file, or the user's Documents folder when the project
    /// has no file path yet.
    /// </summary>
    private static string GetProjectDirectory()
    {
        return string.IsNullOrEmpty(Morph.Global.Project.FilePath)
            ? Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments)
            : Path.GetDirectoryName(Morph.Global.Project.FilePath)!;
    }

    /// <summary>
    ///     If is used a server temp file. It deletes it if exists
    /// </summary>
    private void CleanTempFileIfApplicable()
    {
        // Deletes only in download mode and only when a temp path was recorded; clearing the path
        // makes repeated calls do nothing. CancellationToken.None lets the deletion run even after
        // the import was cancelled.
        if (GetImportMode() == ImportMode.FromServerDataset && !string.IsNullOrEmpty(fileToCopyOnCancel))
        {
            FileSystemUtil.DeleteTempFileWithSeveralAttempts(fileToCopyOnCancel, CancellationToken.None);
            fileToCopyOnCancel = string.Empty;
        }
    }

    private void UIStateRefresh()
    {
        // Mode choices appear only while connected; the path box and the table list each appear
        // only in their own mode.
        WpfUtil.SetVisibility(serverFileSelector.IsConnected, fileLabel, tableRadioButton, downloadRadioButton, linkRadioButton);
        WpfUtil.SetVisibility(processbusy, tableLabel, progressBar);
        WpfUtil.SetVisibility(serverFileSelector.IsConnected && GetImportMode() == ImportMode.FromServerDataset,
                              filePathTextBox);
        WpfUtil.SetVisibility(serverFileSelector.IsConnected && GetImportMode() == ImportMode.FromLinkOnlyAnalysisView,
                              tableComboBox);
        if (!processbusy)
        {
            // Link mode needs only a connection and a selected file; table mode also needs a table
            // index, and download mode also needs a non-empty path.
            bool enabledOpenButton = serverFileSelector.IsConnected && serverFileSelector.SelectedFile != null;
            if (enabledOpenButton)
            {
                if (GetImportMode() == ImportMode.FromLinkOnlyAnalysisView)
                    enabledOpenButton = tableComboBox.SelectedIndex > -1;
                else if (GetImportMode() == ImportMode.FromServerDataset)
                    enabledOpenButton = !string.IsNullOrEmpty(filePathTextBox.GetTrimmedText());
            }

            WpfUtil.EnableControls(true, serverFileSelector, tableRadioButton, downloadRadioButton, linkRadioButton,
                                   tableComboBox, filePathTextBox);
            RaiseImportFinished(enabledOpenButton);
        }
        else
        {
            WpfUtil.EnableControls(false, serverFileSelector, tableRadioButton, downloadRadioButton, linkRadioButton,
                                   tableComboBox, filePathTextBox);
            RaiseImportFinished(false);
        }
    }

    /// <summary>
    /// Link takes priority, then download; any other state, including none checked, counts as table
    /// mode.
    /// </summary>
    public ImportMode GetImportMode()
    {
        if (linkRadioButton.IsChecked!.Value)
            return ImportMode.FromLinkDataset;
        if (downloadRadioButton.IsChecked!.Value)
            return ImportMode.FromServerDataset;

        return ImportMode.FromLinkOnlyAnalysisView;
    }

    public void SetImportMode(ImportMode openMode)
    {
        // Checking a radio button clears the other buttons in its group; a value not handled here
        // leaves the selection unchanged.
        switch (openMode)
        {
            case ImportMode.FromLinkDataset:
                linkRadioButton.IsChecked = true;
                break;
            case ImportMode.FromServerDataset:
                downloadRadioButton.IsChecked = true;
                break;
            case ImportMode.FromLinkOnlyAnalysisView:
                tableRadioButton.IsChecked = true;
                break;
        }
    }

    protected void RaiseImportFinished(BooleanEventArgs e)
    {
        ImportFinished?.Invoke(this, e);
    }

    /// <summary>
    /// Wraps the flag in BooleanEventArgs for the event.
    /// </summary>
    protected void RaiseImportFinished(bool value)
    {
        RaiseImportFinished(new BooleanEventArgs(value));
    }
}
