/*
 * Edits an Amazon S3 folder-download command through a bound connection editor plus remote and
 * local path controls. LoadValues fills the controls from the command, ReportChanges records only
 * the differences, and ApplyChanges writes the values back. The remote path box is enabled only
 * while the connection editor reports a complete connection, which is re-checked on load and
 * whenever the connection changes.
 */
using System;

using Morph.CSContracts;
using Morph.CSContracts.Commands;

namespace Views {
internal sealed partial class AmazonS3DownloadFolderEditor:
CommandEditorBase2 {
public AmazonS3DownloadFolderEditor() {
this.InitializeComponent();

this.PathSettingsEditor.SelectParameterLabel();
// The adornment's callback hands path evaluation to the connection editor.
this.PathSettingsEditor.SetAdornment(
AppServices.GetImage(StringTable.Lookup(1419665111)),
StringTable.Lookup(1419665319),
e => this.ConnectionEditor.Evaluate(e, false));
}

public AmazonCommandDownloadFolder
DownloadCommand() {
return (AmazonCommandDownloadFolder)this.GetCommand();
}

public override void
Bind(AmazonCommandBase command, Project project, ColumnMappingHost host) {
base.Bind(command, project, host);
// The cast requires an AmazonS3CommandBase; binding the connection editor to the same command lets
// its settings load, validate and apply alongside the paths.
this.ConnectionEditor.Bind((AmazonS3CommandBase)command, project, host);
}

public override void
LoadValues() {
this.ConnectionEditor.Reconnect();
this.SetRemotePath(this.DownloadCommand().RemoteFolderPath.Clone());
this.SetLocalPath(this.DownloadCommand().LocalFolderPath.Clone());
this.UpdatePathState();
}

public override void
ReportChanges(ChangeRecorder changes) {
this.ConnectionEditor.ReportChanges(changes);

// A path is recorded only when it differs from the command's current value, giving the old and new
// values under a label.
if (!this.GetRemotePath().Equals(this.DownloadCommand().RemoteFolderPath))
changes.RecordChange(this.DownloadCommand(), StringTable.Lookup(1419665340),
this.DownloadCommand().RemoteFolderPath, this.GetRemotePath());

if (!this.GetLocalPath().Equals(this.DownloadCommand().LocalFolderPath))
changes.RecordChange(this.DownloadCommand(), StringTable.Lookup(1419665171),
this.DownloadCommand().LocalFolderPath, this.GetLocalPath());
}

public override void
ApplyChanges() {
// Connection settings are applied first, then both paths overwrite the command's values.
this.ConnectionEditor.ApplyChanges();
this.DownloadCommand().RemoteFolderPath = this.GetRemotePath();
this.DownloadCommand().LocalFolderPath = this.GetLocalPath();
}

public override bool
IsValid() {
// Validation stops at the first failing part: connection, then remote path, then local folder.
if (!this.ConnectionEditor.IsValid())
return false;

if (!this.PathSettingsEditor.Validate(StringTable.Lookup(1419661397), null))
return false;

if (!this.LocalFolderControl.Validate(StringTable.Lookup(1419665214), null))
return false;

return true;
}

public override void
Dispose() {
this.ConnectionEditor.Dispose();
}

void OnConnectionChanged(object e, EventArgs v) {
this.UpdatePathState();
}

void UpdatePathState() {
this.PathSettingsEditor.SetTextBoxState(this.ConnectionEditor.IsComplete());
}

TypifiedText GetRemotePath() {
return this.PathSettingsEditor.TypifiedText;
}

void SetRemotePath(TypifiedText e) {
this.PathSettingsEditor.TypifiedText = e;
}

TypifiedPath GetLocalPath() {
return this.LocalFolderControl.TypifiedPath;
}

void SetLocalPath(TypifiedPath e) {
this.LocalFolderControl.TypifiedPath = e;
}
}}
