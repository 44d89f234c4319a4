/*
 * Dialog logic for editing a file-download command's remote file path, local folder path and
 * file-exists option. The command given to the constructor is stored by the base class, and
 * GetCommand casts it back on each use. LoadFromCommand copies the three command values into the
 * controls and then recalculates columns. CollectChanges records a property change only for values
 * that differ from the command. ApplyToCommand writes all three back without comparing, and
 * Validate checks the two path controls in turn.
 */
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using System;
using System.Windows;

namespace App.Views
{
  /// <summary>
  /// Interaction logic for DownloadFileWindow.xaml
  /// </summary>
  internal sealed partial class DownloadFileWindow : CommandDialogBase
  {
    public DownloadFileWindow(global::Morph.CSContracts.Commands.GoogleDriveCommandDownloadFile cmd) : base(cmd)
    {
      InitializeComponent();

      RemoteFilePathBox.InitializeWithColumnNames();

      // Registers a column manager with a green triangle image and a label, whose callback passes
      // each string to FsShortName with both flags set to true.
      RemoteFilePathBox.AddActiveColumnManager(global::Morph.Global.GetImageSource("trianglegreen"), "drag local file hear", (s) => FsShortName(s, true, true));

      // Fills the option box from the FileExistsOption enum, which the index casts in
      // GetFileExistsOption and SetFileExistsOption depend on.
      FileExistsOptionBox.InitialiteWithEnum<FileExistsOption>();
    }

    public global::Morph.CSContracts.Commands.GoogleDriveCommandDownloadFile GetCommand() => (global::Morph.CSContracts.Commands.GoogleDriveCommandDownloadFile)this.GetCmd();

    public override void LoadFromCommand()
    {
      // Passes clones of the path objects to the controls, not the command's own instances.
      SetRemoteFilePath(GetCommand().RemoteFilePath.Clone());
      SetLocalFolderPath(GetCommand().LocalFolderPath.Clone());
      SetFileExistsOption(GetCommand().FileExistsOption);

      // Runs after the values are set so that the column recalculation sees the loaded remote
      // path.
      Recalculate();
    }

    public override void CollectChanges(ChangeRecorder workFlow)
    {
      // Equals decides whether a change is recorded, and each recorded change carries the
      // command's current value first and the control's value second.
      if (!this.GetRemoteFilePath().Equals(GetCommand().RemoteFilePath))
      {
        workFlow.AddPropertyChange(GetCommand(), nameof(GetCommand().RemoteFilePath), GetCommand().RemoteFilePath, this.GetRemoteFilePath());
      }

      if (!this.GetLocalFolderPath().Equals(GetCommand().LocalFolderPath))
      {
        workFlow.AddPropertyChange(GetCommand(), nameof(GetCommand().LocalFolderPath), GetCommand().LocalFolderPath, this.GetLocalFolderPath());
      }

      if (this.GetFileExistsOption() != GetCommand().FileExistsOption)
      {
        workFlow.AddPropertyChange(GetCommand(), nameof(GetCommand().FileExistsOption), GetCommand().FileExistsOption, this.GetFileExistsOption());
      }
    }

    public override void ApplyToCommand()
    {
      // Overwrites all three properties even when they are unchanged, unlike CollectChanges.
      GetCommand().RemoteFilePath = this.GetRemoteFilePath();
      GetCommand().LocalFolderPath = this.GetLocalFolderPath();
      GetCommand().FileExistsOption = this.GetFileExistsOption();
    }

    public override bool Validate()
    {
      // Returns at the first failing control, so the local folder path is not checked while the
      // remote path is invalid.
      if (!this.RemoteFilePathBox.Validate("Remote file path", null))
      {
        return false;
      }

      if (!this.LocalFolderPathControl.Validate("Local folder path", null))
      {
        return false;
      }

      return true;
    }

    public override void Recalculate()
    {
      RemoteFilePathBox.RecalculateAllColumns(GetCache());
    }

    private TypifiedText GetRemoteFilePath() => RemoteFilePathBox.TypifiedText;
    private void SetRemoteFilePath(TypifiedText p) => RemoteFilePathBox.SetTextWithColumnNames(p, GetWorkflow());

    private TypifiedPath GetLocalFolderPath() => LocalFolderPathControl.TypifiedPath;
    private void SetLocalFolderPath(TypifiedPath p) => LocalFolderPathControl.SetTypfiedPathWithColumnNames(p, GetWorkflow());

    /// <summary>
    /// Casts the selected index straight to the enum, so item order must match enum values, and an
    /// index of -1 becomes enum value -1.
    /// </summary>
    private FileExistsOption GetFileExistsOption() => (FileExistsOption)FileExistsOptionBox.SelectedIndex;
    private void SetFileExistsOption(FileExistsOption p) => FileExistsOptionBox.SelectedIndex = (int)p;
  }
}
