/*
 * A property page that edits a copy/move files command through a mode combo box, a file-list
 * column selector, a destination path control and a file-exists combo box. ShowProperties loads
 * the command's four values into the controls. GetPropertyChanges compares each control value with
 * the command and records every difference with its old and new value. Apply writes all four back
 * to the command. Validate decides whether the page may be accepted.
 */
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Util;
using System.Windows;

namespace App.Dialogs
{
  /// <summary>
  /// Interaction logic for CopyMoveFilesPage.xaml.
  /// </summary>
  internal sealed partial class CopyMoveFilesPage : CommandPropertyPageBase
  {
    public CopyMoveFilesPage(FileCommandCopyMoveFiles command)
      : base((object) command)
    {
      this.InitializeComponent();
    }

    public FileCommandCopyMoveFiles GetCommand()
    {
      return (FileCommandCopyMoveFiles) this.GetCommandObject();
    }

    public override void ShowProperties()
    {
      // The first-input panel is hidden whenever the action's first input is calculated, and shown
      // otherwise.
      WpfUtil.SetVisibility(!((ActionBase) this.Action).IsFirstInputCalculated, new UIElement[1]
      {
        (UIElement) this.firstInputPanel
      });
      this.SetMode(this.GetCommand().Mode);
      // The column choices come from the input metadata; the command's current column name is
      // passed both to that lookup and as the selection.
      this.columnSelector.SetColumns(MetaDataset.GetKnownColumnNames(this.GetInputMetaDataset(), this.GetCommand().FileListColumnName), this.GetCommand().FileListColumnName, false);
      // The control receives the result of Clone() rather than the command's own instance, so
      // edits in the control are compared in GetPropertyChanges against the command's stored path.
      this.SetDestinationPath(this.GetCommand().DestinationPath.Clone());
      this.SetFileExistsOption(this.GetCommand().FileExistsOption);
    }

    public override void GetPropertyChanges(PropertyChangeList changes)
    {
      if (this.GetMode() != this.GetCommand().Mode)
        changes.Add((object) this.GetCommand(), "Mode", (object) this.GetCommand().Mode, (object) this.GetMode());
      if (this.GetFileListColumnName() != this.GetCommand().FileListColumnName)
        changes.Add((object) this.GetCommand(), "FileListColumnName", (object) this.GetCommand().FileListColumnName, (object) this.GetFileListColumnName());
      // Paths are compared with Equals because TypifiedPath is an object; the other three values
      // use != on strings and enums.
      if (!this.GetDestinationPath().Equals(this.GetCommand().DestinationPath))
        changes.Add((object) this.GetCommand(), "DestinationPath", (object) this.GetCommand().DestinationPath, (object) this.GetDestinationPath());
      if (this.GetFileExistsOption() != this.GetCommand().FileExistsOption)
        changes.Add((object) this.GetCommand(), "FileExistsOption", (object) this.GetCommand().FileExistsOption, (object) this.GetFileExistsOption());
    }

    public override void Apply()
    {
      this.GetCommand().Mode = this.GetMode();
      this.GetCommand().FileListColumnName = this.GetFileListColumnName();
      this.GetCommand().DestinationPath = this.GetDestinationPath();
      this.GetCommand().FileExistsOption = this.GetFileExistsOption();
    }

    public override bool Validate()
    {
      // The && short-circuits, so the destination path is only validated once the column selector
      // passes.
      return this.columnSelector.ValidateRequired("Column with file names:", null) && this.destinationPathControl.Validate("Destination path:", null);
    }

    private FileCopyMoveMode GetMode()
    {
      // The stored int is cast straight to the enum, matching SetMode, which stores the enum as an
      // int.
      return (FileCopyMoveMode) this.modeComboBox.GetSelectedValue();
    }

    private void SetMode(FileCopyMoveMode mode)
    {
      this.modeComboBox.SetSelectedValue((int) mode);
    }

    public string GetFileListColumnName()
    {
      return this.columnSelector.SelectedValue;
    }

    private TypifiedPath GetDestinationPath()
    {
      return this.destinationPathControl.TypifiedPath;
    }

    private void SetDestinationPath(TypifiedPath path)
    {
      this.destinationPathControl.SetTypfiedPathWithColumnNames(path, this.GetInputMetaDataset());
    }

    private FileExistsOptionWithRename GetFileExistsOption()
    {
      // The selected index is used as the enum value, so the combo box items must be in the same
      // order as the FileExistsOptionWithRename values.
      return (FileExistsOptionWithRename) this.fileExistsComboBox.SelectedIndex;
    }

    private void SetFileExistsOption(FileExistsOptionWithRename option)
    {
      this.fileExistsComboBox.SelectedIndex = (int) option;
    }
  }
}
