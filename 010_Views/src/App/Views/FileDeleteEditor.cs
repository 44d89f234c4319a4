using System;
using Morph.CSContracts;
using Morph.CSContracts.Commands;

namespace App.Views
{
  /// <summary>
  /// Editor for the FileCommandDeleteFiles command.
  /// </summary>
  internal sealed partial class FileDeleteEditor : FileCommandEditorBase
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="FileDeleteEditor"/> class.
    /// </summary>
    /// <param name="fileCommandDeleteFiles">The <see cref="FileCommandDeleteFiles"/> used here.</param>
    public FileDeleteEditor(FileCommandDeleteFiles fileCommandDeleteFiles)
      : base(fileCommandDeleteFiles)
    {
      InitializeComponent();
    }

    /// <summary>
    /// Gets the FileCommandDeleteFiles this class was constructed with.
    /// </summary>
    /// <returns>Returns the <see cref="FileCommandDeleteFiles"/>.</returns>
    public FileCommandDeleteFiles GetCommand()
    {
      return (FileCommandDeleteFiles)Command();
    }

    /// <summary>
    /// Loads the editor from the command.
    /// </summary>
    public override void LoadFromCommand()
    {
      // The command's current column name is passed both to build the headings and as the initial
      // selection.
      FileListColumn.PopulateAsync(ControlHelpers.ColumnHeadings(Action.FirstInput, GetCommand().FileListColumnName), GetCommand().FileListColumnName, false);
      SetFileNotFoundOption(GetCommand().FileNotFoundOption);
    }

    /// <summary>
    /// Notes every difference between the editor and the command.
    /// </summary>
    /// <param name="ticket">The <see cref="ChangeLog"/> for reporting changes.</param>
    public override void CollectChanges(ChangeLog ticket)
    {
      // Compared with the string operator, so a change in case counts as a change.
      if (GetFileListColumn() != GetCommand().FileListColumnName) ticket.Note(GetCommand(), "File column name list", GetCommand().FileListColumnName, GetFileListColumn());
      if (GetFileNotFoundOption() != GetCommand().FileNotFoundOption) ticket.Note(GetCommand(), "File not found option", GetCommand().FileNotFoundOption, GetFileNotFoundOption());
    }

    /// <summary>
    /// Commits the GUI state to the command.
    /// </summary>
    public override void ApplyToCommand()
    {
      GetCommand().FileListColumnName = GetFileListColumn();
      GetCommand().FileNotFoundOption = GetFileNotFoundOption();
    }

    /// <summary>
    /// Validates the contents of the GUI.
    /// </summary>
    /// <returns>Returns if the GUI and input is valid. Boolean.</returns>
    public override bool IsValid()
    {
      // A missing or invalid column blocks the editor from being accepted; the not-found option is
      // not checked.
      if (!FileListColumn.Validate("FileListColumnNameDescription", null)) return false;

      return true;
    }

    /// <summary>
    /// Gets the SelectedValue of the FileListColumn.
    /// </summary>
    /// <returns>Returns the FileListColumn's SelectedValue.</returns>
    public string GetFileListColumn()
    {
      return FileListColumn.SelectedValue;
    }

    /// <summary>
    /// The combo's item order must match the FileNotFoundOption values, since the selected index is
    /// cast straight to the enum.
    /// </summary>
    private FileNotFoundOption GetFileNotFoundOption()
    {
      return (FileNotFoundOption)NotFoundOption.SelectedIndex;
    }

    private void SetFileNotFoundOption(FileNotFoundOption fileNotFoundOption)
    {
      // A value with no matching item gives an index outside the combo's range.
      NotFoundOption.SelectedIndex = (int)fileNotFoundOption;
    }
  }
}
