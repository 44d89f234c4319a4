/*
 * Edits a create-folder command through three steps driven by the base class. PushToView copies
 * the command's name, parent path and exists option into the controls. CollectChanges records each
 * field that now differs from the command. ApplyToCommand writes the control values back. The name
 * and path reach the controls as Clone() results rather than as the command's own instances.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Commands;

namespace Views
{
  /// <summary>
  /// Interaction logic for CreateFolderCommandEditor.xaml
  /// </summary>
  internal sealed partial class CreateFolderDialog : CommandDialogBase
  {
    public CreateFolderDialog(FileCommandCreateFolder command)
      : base(command)
    {
      InitializeComponent();
      FolderNameBox.SelectParameterLabel();
    }

    public FileCommandCreateFolder GetCommand()
    {
      return (FileCommandCreateFolder)GetFileCommand();
    }

    public override void PushToView()
    {
      FolderName = GetCommand().FolderName.Clone();
      ParentFolderPath = GetCommand().ParentFolderPath.Clone();
      FolderExistsOption = GetCommand().FolderExistsOption;
    }

    public override void CollectChanges(ChangeRecorder dataChanges)
    {
      // Each field is compared separately, so only the fields that actually changed reach the
      // recorder.
      if (!FolderName.Equals(GetCommand().FolderName))
      {
        dataChanges.HandleFieldDataChange(GetCommand(), StringTable.Lookup(1419661163), GetCommand().FolderName, FolderName);
      }
      if (!ParentFolderPath.Equals(GetCommand().ParentFolderPath))
      {
        dataChanges.HandleFieldDataChange(GetCommand(), StringTable.Lookup(1419661178), GetCommand().ParentFolderPath, ParentFolderPath);
      }
      // The enum values are compared directly; any different list choice counts as a change.
      if (FolderExistsOption != GetCommand().FolderExistsOption)
      {
        dataChanges.HandleFieldDataChange(GetCommand(), StringTable.Lookup(1419661075), GetCommand().FolderExistsOption, FolderExistsOption);
      }
    }

    public override void ApplyToCommand()
    {
      GetCommand().FolderName = FolderName;
      GetCommand().ParentFolderPath = ParentFolderPath;
      GetCommand().FolderExistsOption = FolderExistsOption;
    }

    public override bool ValidateAndCache()
    {
      // Only the parent path is validated; an empty or unchecked folder name does not block the
      // dialog.
      if (!ParentPathControl.Validate(StringTable.Lookup(1419661098), null))
      {
        return false;
      }
      return true;
    }

    private TypifiedText FolderName
    {
      get { return FolderNameBox.TypifiedText; }
      set { FolderNameBox.TypifiedText = value; }
    }

    private TypifiedPath ParentFolderPath
    {
      get { return ParentPathControl.TypifiedPath; }
      set { ParentPathControl.TypifiedPath = value; }
    }

    private FailDoNothingOption FolderExistsOption
    {
      // The option maps to SelectedIndex by enum value, so the order of the list's items must
      // match the order of FailDoNothingOption's values.
      get { return (FailDoNothingOption)ExistsOptionBox.SelectedIndex; }
      set { ExistsOptionBox.SelectedIndex = (int)value; }
    }
  }
}
