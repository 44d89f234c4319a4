/*
 * Edits a list-files server command whose folder path and columns live in two controls: a folder
 * path box and a column picker. CollectChanges records each field that differs from the command
 * into a ChangeRecorder, and ApplyToCommand writes both values back. OnSelectionChanged keeps a
 * file entry for the current list selection. The folder box's browse adornment opens a file
 * browser from that entry, and the box is enabled only while a selection exists.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Transformations;

namespace Views
{
  /// <summary>
  /// Interaction logic for CopyFolderCommandEditor.xaml
  /// </summary>
  internal sealed partial class ListFilesDialog : ListDialogBase
  {
    private FileListEntry _fileEntry;

    public ListFilesDialog()
    {
      InitializeComponent();
      FolderPathBox.SelectParameterLabel();
      FolderPathBox.SetAdornment(AppServices.GetImage(StringTable.Lookup(1419665111)), StringTable.Lookup(1419665319), path =>
      {
        // With no selection there is no entry to browse from, so the adornment returns an empty
        // string.
        if (_fileEntry != null)
        {
          return FileBrowserDialog.ShowFileBrowser(_fileEntry, path, null, null, null, false, false, false, string.Empty, null);
        }
        return string.Empty;
      });
    }

    public MorphServerCommandListFiles GetCommand()
    {
      return (MorphServerCommandListFiles)GetServerCommand();
    }

    public override void CollectChanges(ChangeRecorder dataChanges)
    {
      // Only a difference is recorded, and the command's current value is passed before the edited
      // one.
      if (!FolderPath.Equals(GetCommand().FolderPath))
      {
        dataChanges.HandleFieldDataChange(GetCommand(), StringTable.Lookup(1419660594), GetCommand().FolderPath, FolderPath);
      }
      // SequenceEqual compares the columns in order, so reordering the same columns counts as a
      // change.
      if (!Columns.SequenceEqual(GetCommand().Columns))
      {
        dataChanges.HandleFieldDataChange(GetCommand(), StringTable.Lookup(1419661507), GetCommand().Columns, Columns);
      }
    }

    public override void ApplyToCommand()
    {
      GetCommand().FolderPath = FolderPath;
      GetCommand().Columns = Columns;
    }

    public override bool Validate()
    {
      // The column picker is the only control checked; the folder path is not validated here.
      if (!ColumnPicker.Validate(StringTable.Lookup(1419661540)))
      {
        return false;
      }
      return true;
    }

    public override bool CanApply
    {
      get { return true; }
    }

    public override void OnSelectionChanged(ListSelectionInfo selection)
    {
      if (selection.HasSelection())
      {
        // The entry is built from the selection's session, space and folder, and the path box is
        // enabled so the browser can be used.
        _fileEntry = new FileListEntry(selection.GetSession(), selection.GetSpaceName(), selection.GetFolder(), false, null);
        FolderPathBox.SetTextBoxState(true);
        return;
      }
      _fileEntry = null;
      FolderPathBox.SetTextBoxState(false);
    }

    private TypifiedText FolderPath
    {
      get { return FolderPathBox.TypifiedText; }
      set { FolderPathBox.TypifiedText = value; }
    }

    private FileColumnCollection Columns
    {
      get { return ColumnPicker.FromDescriptions<FileColumn, FileColumnCollection>(); }
    }
  }
}
