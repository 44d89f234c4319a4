/*
 * A modal WPF dialog in which the user picks a file in a server file browser and receives it in
 * one of three modes: quick import, local file or data connector. Quick import downloads the file
 * to a temp file and turns it into a Dataset. Local file downloads it to a path the user chooses.
 * Data connector downloads nothing and only records the server path and connector. Every event
 * handler ends in UpdateControls, which recomputes visibility and enablement from the session, the
 * mode and isDownloading. OnClosing cancels the CancellationTokenSource that DownloadAsync
 * creates, and TryReceiveDataset shows the dialog and copies out the results for the chosen mode.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.FSContracts;
using Morph.CSContracts.DataConnectors;
using Morph.Server.Sdk;
using Morph.CSContracts.FileBrowser;
using System.Collections.Generic;
using Morph.CSContracts.Util;
using Morph.Server.Sdk.Events;
using Morph.Server.Sdk.Model;
using Morph.Engine;
using System.Windows.Input;
using System.Threading.Tasks;
using System.Threading;
using System.IO;
namespace Views
{
internal sealed partial class ReceiveDatasetWindow : DialogWindowBase
{
Project project;
/// <summary>
/// Holds the temp file in quick import, the chosen target in local-file mode, or the server path in
/// connector mode.
/// </summary>
string localFilePath = string.Empty;
Dataset dataset;
string tableName = string.Empty;
DataConnectorDefinition connectorDefinition;
/// <summary>
/// Non-null only while a download runs, so OnClosing has something to cancel.
/// </summary>
CancellationTokenSource cancellation;
/// <summary>
/// While true, UpdateControls shows the progress bar and disables the inputs.
/// </summary>
bool isDownloading;
public ReceiveDatasetWindow()
{
InitializeComponent();
	this.Loaded += OnLoaded;
		// Placement is restored before the window is shown, and OnClosing saves it again.
		RestoreWindowPlacement ();
}
public Project GetProject() { return project; }
public void SetProject(Project e) { project = e; }
public string GetLocalFilePath() { return localFilePath; }
void SetLocalFilePath(string e) { localFilePath = e; }
public Dataset GetDataset() { return dataset; }
void SetDataset(Dataset e) { dataset = e; }
public string GetTableName() { return tableName; }
void SetTableName(string e) { tableName = e; }
public DataConnectorDefinition GetConnectorDefinition() { return connectorDefinition; }
void SetConnectorDefinition(DataConnectorDefinition e) { connectorDefinition= e; }
async void OnLoaded(object sender, EventArgs e)
{
	WpfUtil.RemoveWindowMinimizeButton(this);
	// Needs the project, which TryReceiveDataset sets before ShowDialog raises Loaded.
	FillTableList();
	await fileBrowser.InitializeAsync(ResourceStrings.Lookup(1419641977));
	SetImportMode(ImportMode.QuickImport);
	// Runs after the browser is initialized, because most visibility depends on whether the
	// session is valid.
	UpdateControls();
}
protected override void OnInitialized(EventArgs e)
{
base.OnInitialized (e);
ResizeMode = ResizeMode.CanResizeWithGrip;
SizeToContent = SizeToContent.Manual;
this.Icon = AppServices.GetAppIcon ();
}
protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
{
// Cancelling makes the awaited DownloadFileAsync throw OperationCanceledException inside
// DownloadAsync.
if (cancellation != null) cancellation.Cancel ();
SaveWindowPlacement ();
// In quick import the local path is the dialog's own temp file, so it is deleted here even after
// success. By then RunQuickImport has already produced the Dataset.
if (GetImportMode() == ImportMode.QuickImport && !string.IsNullOrEmpty(GetLocalFilePath()))
{
	FileSystemUtil.DeleteTempFileWithSeveralAttempts(GetLocalFilePath(), CancellationToken.None);
}
base.OnClosing (e);
}
void OnFileProgress(object sender, FileEventArgs e)
{
FileEventArgs progress = e;
// Invoke runs the progress update on the UI thread, where WPF controls must be touched.
Application.Current.Dispatcher.Invoke(() =>
	{
		progressBar.Value = progress.Percent;
	});
}
void OnSelectedFileChanged(object sender, EventArgs e)
{
if (fileBrowser.GetSelectedFile() != null)
{
	// Suggests the default folder plus the server file's name. For example, a project at
	// C:\Work\a.morph and the file sales.csv give C:\Work\sales.csv.
	filePathBox.Text = Path.Combine(GetDefaultFolder(), fileBrowser.GetSelectedFile().Name);
}
else
{
	filePathBox.Text = string.Empty;
}

UpdateControls ();
}

void OnBrowserStateChanged(object sender, EventArgs e)
{
UpdateControls ();
}
/// <summary>
/// Activating a file in the browser confirms the dialog just like the OK button.
/// </summary>
private async void OnFileActivated(object sender, ObjectEventArgs e)
{
	await DownloadAsync();
}
void OnFilePathChanged(object sender, TextChangedEventArgs e)
{
UpdateControls ();
}
void OnQuickImportChecked(object sender, RoutedEventArgs e)
{
UpdateControls ();
}
void OnFileChecked(object sender, RoutedEventArgs e)
{
UpdateControls ();
}
void OnConnectorChecked(object sender, RoutedEventArgs e)
{
UpdateControls ();
}
async void OnOkClick(object sender, RoutedEventArgs e)
{
await DownloadAsync();
}
async Task DownloadAsync ()
{
// Both callers can fire without a usable session or a selected file, so those cases do nothing.
if (!fileBrowser.IsSessionValid()) return;
if (fileBrowser.GetSelectedFile() == null) return;

// Connector mode finishes at once: the server path is kept as the path, and the connector name and
// shared flag form the definition.
if (GetImportMode() == ImportMode.DataConnector)
{
		SetLocalFilePath (fileBrowser.GetSelectedFile ().FullPath);
		SetConnectorDefinition(new DataConnectorDefinition(fileBrowser.GetServerConnector().Name, fileBrowser.GetServerConnector().IsShared, default(DataConnectorDefinitionType)));
		DialogResult = true;

	return;

}

if (GetImportMode () == ImportMode.LocalFile && !filePathBox.ValidatePath (true, null)) return;
// One message text serves both the action log and the error log.
string message = ResourceStrings.Lookup(1419713129) + fileBrowser.GetSelectedFile ().FullPath + ResourceStrings.Lookup(1419716530) + fileBrowser.GetServerConnector().ServerUrl;
try
{
try
{

System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
ErrorReporter.LogAction (message);

// The handler is detached again in the finally block, so repeated attempts never stack
// subscriptions.
fileBrowser.GetApiClient().FileProgress += OnFileProgress;
cancellation = new CancellationTokenSource();
// Set before UpdateControls so the inputs are locked while the download runs.
isDownloading = true;
UpdateControls ();
string targetPath = string.Empty;
if (GetImportMode () == ImportMode.LocalFile)
{
	targetPath = filePathBox.GetFilePath ();
}
else if (GetImportMode () == ImportMode.QuickImport)
{
	string tempFolder = AppServices.GetTempFolder ();
	Guid fileId = Guid.NewGuid();
	// A new Guid with no extension names the temp file. Storing it at once lets OnClosing delete
	// it even if the download fails.
	targetPath = Path.Combine(tempFolder, fileId.ToString());
	SetLocalFilePath (targetPath);
}


// Create truncates, so downloading over a longer existing file leaves none of its old tail
// bytes after the new content.
FileStream stream = File.Create (targetPath);
try
{
await fileBrowser.GetApiClient().DownloadFileAsync (fileBrowser.GetApiSession(), fileBrowser.GetSelectedFile ().FullPath, stream, cancellation.Token);
}
catch (OperationCanceledException)
{
System.Windows.Input.Mouse.OverrideCursor = null;
// A cancel comes from OnClosing while the stream still holds the file, so the partial temp file is
// deleted here, once the stream is closed.
stream.Dispose ();
if (GetImportMode() == ImportMode.QuickImport) FileSystemUtil.DeleteTempFileWithSeveralAttempts(targetPath, CancellationToken.None);
return;
}
finally { if (stream != null) stream.Dispose (); }

stream = null;
// The bar is filled and repainted before the quick import, which runs synchronously on this
// thread.
progressBar.Value = 100;
WpfUtil.Refresh (progressBar);
SetLocalFilePath (targetPath);
if (GetImportMode() == ImportMode.QuickImport)
{
	SetDataset( Morph.DataDrivers.Hibc.DatasetImportDriver.RunQuickImport(targetPath, cancellation.Token));
	// Index 0 is the placeholder added by FillTableList and maps to an empty table name.
	SetTableName(tableList.SelectedIndex == 0 ? string.Empty : (string)tableList.SelectedItem);
}

cancellation = null;
System.Windows.Input.Mouse.OverrideCursor = null;
// A true DialogResult closes the modal window and ends ShowDialog in TryReceiveDataset.
DialogResult = true;
targetPath = null;
}
catch (Exception ex)
{
// On a download or import error the dialog stays open and unlocked, so the user can try again.
cancellation = null;
isDownloading = false;
fileBrowser.GetApiClient().FileProgress -= OnFileProgress;
UpdateControls ();
System.Windows.Input.Mouse.OverrideCursor = null;
ErrorReporter.LogException(ex, message);
MessageService.ShowError (ResourceStrings.Lookup(1419713026) + ex.Message, this);
}
}
finally
{
// Runs on every exit, including the cancel return and success, and leaves the progress bar at
// zero.
isDownloading = false;
fileBrowser.GetApiClient().FileProgress -= OnFileProgress;
cancellation = null;
UpdateControls ();
progressBar.Value = 0;
}
}
void FillTableList ()
{
List<string> items = new List<string>();
// The placeholder always sits at index 0, and the project's table names follow it.
items.Add (ResourceStrings.Lookup(1419724414));
foreach (Table table in ActionQueries.GetTables(GetProject()))
{
items.Add (table.Name);
}
tableList.ItemsSource = items;
tableList.SelectedIndex = 0;
}
string GetDefaultFolder ()
{
// Uses the folder of the current default file, or the user's Documents folder when that file has
// no path.
if (string.IsNullOrEmpty(AppServices.GetDefault ().FilePath))
{
return Environment.GetFolderPath (Environment.SpecialFolder.Personal);
}
else
{
return Path.GetDirectoryName(AppServices.GetDefault().FilePath);
}
}
void UpdateControls ()
{
WpfUtil.SetVisibility(fileBrowser.IsSessionValid(), sourceLabel,quickImportRadio,fileRadio, connectorRadio);
WpfUtil.SetVisibility(isDownloading, progressLabel,progressBar);
WpfUtil.SetVisibility(fileBrowser.IsSessionValid() && GetImportMode() == ImportMode.LocalFile, filePathBox);
WpfUtil.SetVisibility(fileBrowser.IsSessionValid()  && GetImportMode() == ImportMode.QuickImport, tableList);
if (!isDownloading )
{

// Connector mode is unavailable while the server link is checked. A checked connector radio is
// moved to quick import.
connectorRadio.IsEnabled = !fileBrowser.IsServerLinkChecked();
if (connectorRadio.IsEnabled==false)
{
	if (connectorRadio.IsChecked == true) quickImportRadio.IsChecked = true;
}
// Connector mode needs nothing beyond a valid session and a selected file.
bool canConfirm = fileBrowser.IsSessionValid() && fileBrowser.GetSelectedFile() !=null;
if (canConfirm)
{
	if (GetImportMode() == ImportMode.QuickImport)
	{
		// Only -1, meaning no selection, blocks confirmation, and the placeholder at index 0 is
		// accepted.
		canConfirm = tableList.SelectedIndex > -1;
	}else if (GetImportMode() == ImportMode.LocalFile)
	{
		canConfirm = !string.IsNullOrEmpty(filePathBox.GetFilePath ());
	}

}

okButton.IsEnabled = canConfirm;
// connectorRadio is left out because its enabled state was set above.
WpfUtil.EnableControls(true, fileBrowser, quickImportRadio,fileRadio, tableList, filePathBox);
}
else
{
WpfUtil.EnableControls(false, fileBrowser, quickImportRadio,fileRadio,connectorRadio, okButton, tableList, filePathBox);
}
}
/// <summary>
/// The mode is read from the radios each time. Connector is the fallback when neither of the other
/// two is checked.
/// </summary>
public ImportMode GetImportMode()
{
if (quickImportRadio.IsChecked == true) return ImportMode.QuickImport;
if (fileRadio.IsChecked == true) return ImportMode.LocalFile;
return ImportMode.DataConnector;
}
public void SetImportMode(ImportMode e)
{
switch (e)
{
// An unknown mode leaves the radios unchanged.
default:
return;
case ImportMode.QuickImport:
quickImportRadio.IsChecked =true;
	return;
case ImportMode.LocalFile:
fileRadio.IsChecked = true;
	return;
case ImportMode.DataConnector:
connectorRadio.IsChecked = true;
	return;
}
}
void RestoreWindowPlacement ()
{
WindowPlacement.Restore (this, AppServices.GetSettings().ReceiveDatasetFromServerDialogLocationAndSize, false);
}
void SaveWindowPlacement ()
{
WindowPlacement.Save (this, AppServices.GetSettings().ReceiveDatasetFromServerDialogLocationAndSize);
}
/// <summary>
/// Returns true only when the dialog ends with DialogResult true. Every out value is defaulted
/// first, so a cancelled dialog still assigns them all. Each mode then fills only its own outputs.
/// </summary>
public static bool TryReceiveDataset (Project project, out ImportMode importMode,out string localFilePath, out Dataset dataset,out string tableName, out DataConnectorDefinition connectorDefinition)
{
bool expected = true;

ReceiveDatasetWindow created = new ReceiveDatasetWindow ();

created.SetProject (project);
ReceiveDatasetWindow dialog = created;
importMode = ImportMode.QuickImport;
localFilePath = string.Empty;
dataset = null;
tableName = string.Empty;
connectorDefinition = null;
if (dialog.ShowDialog() == expected)
{
importMode = dialog.GetImportMode();
if (importMode == ImportMode.QuickImport)
{
dataset = dialog.GetDataset ();
tableName = dialog.GetTableName ();
}
else if (importMode == ImportMode.LocalFile)
{
		localFilePath = dialog.GetLocalFilePath ();
}
else
{
		localFilePath = dialog.GetLocalFilePath ();
		connectorDefinition = dialog.GetConnectorDefinition ();
}
return true;
}
return false;
}
}
}
