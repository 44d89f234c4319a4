using Morph.Commands;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Views;

namespace Morph.Controls.Transformations
{
  using Morph.CSContracts.Util;
  using System.Windows;
  using System.Windows.Controls;

  partial class FileCommandActionControl : ActionEditorBase
  {
    private PropertiesPanelBase _commandControl;

    public FileCommandActionControl()
    {
      InitializeComponent();
    }

    public FileCommandAction CastedTransformation
    {
      get
      {
        return (FileCommandAction) Action;
      }
    }

    public override void ShowPropertiesOverride()
    {
      // The handler is detached while the combo box is initialised so that setting its value does
      // not fire SelectionChanged and load the command editor a second time.
      cboCommandType.SelectionChanged -= cboCommandType_SelectionChanged;
      // when the transformation is of the same type as it was before repeated use of this dialog
      // then do NOT create a new CommandControl, but show the transformation properties in the 
      // existing CommandControl
      if (_commandControl != null && 
          CommandType == CastedTransformation.CommandType)
      {
        _commandControl.ShowProperties();
      }
      else
      {
        cboCommandType.Initialize(CastedTransformation.CommandType);
        LoadCommandControl();
      }
      
      // Reattached only after loading, so later user changes to the command type swap the editor.
      cboCommandType.SelectionChanged += cboCommandType_SelectionChanged;
    }

    public override void SetInitialFocus()
    {
      cboCommandType.Focus();
    }

    public override void GetPropertyChangesOverride(NamedItemCollection propertyChanges)
    {
      // Compares the combo box with the stored type, so a change is reported even if the editor
      // for the new type was already loaded.
      if (CommandType != CastedTransformation.CommandType)
      {
        propertyChanges.AddItem(nameof(CastedTransformation.CommandType), CastedTransformation.CommandType, CommandType);
      }

      if (_commandControl != null)
      {
        _commandControl.GetPropertyChanges(propertyChanges);
      }
    }

    public override void Apply()
    {
      // The type is written before Command so the stored command belongs to the type that was
      // applied.
      CastedTransformation.CommandType = CommandType;
      // The editor applies its own fields first, and its command is then stored on the
      // transformation.
      // A command type without an editor keeps the command the type selects.
      if (_commandControl != null)
      {
        _commandControl.Apply();
        CastedTransformation.Command = _commandControl.GetCommand();
      }
    }

    /// <summary>
    /// Replaces the current command editor with one for the selected command type, unhooking the
    /// old one first so a discarded editor no longer reports its changes.
    /// </summary>
    private void LoadCommandControl()
    {
      if (_commandControl != null)
      {
        _commandControl.StopObserving();
        grid.Children.Remove(_commandControl);
        _commandControl = null;
      }

      // A command type with no branch here leaves _commandControl null.
      if (CommandType == FileCommandType.CopyMoveFile)
      {
        _commandControl = new FileCopyMoveEditor(CastedTransformation.CommandCopyMove);
      }
      else if (CommandType == FileCommandType.CopyMoveFiles)
      {
        _commandControl = new FileCommandCopyMoveFilesControl(CastedTransformation.CommandCopyMoveFiles);
      }
      else if (CommandType == FileCommandType.RenameFile)
      {
        _commandControl = new FileCommandRenameFileControl(CastedTransformation.CommandRename);
      }
      else if (CommandType == FileCommandType.RenameFiles)
      {
        _commandControl = new FileCommandRenameFilesControl(CastedTransformation.CommandRenameFiles);
      }
      else if (CommandType == FileCommandType.DeleteFile)
      {
        _commandControl = new DeleteFileEditor(CastedTransformation.CommandDelete);
      }
      else if (CommandType == FileCommandType.DeleteFiles)
      {
        _commandControl = new FileCommandDeleteFilesControl(CastedTransformation.CommandDeleteFiles);
      }
      else if (CommandType == FileCommandType.CreateFolder)
      {
        _commandControl = new FileCommandCreateFolderControl(CastedTransformation.CommandCreateFolder);
      }
      else if (CommandType == FileCommandType.CleanFolder)
      {
        _commandControl = new FileCommandCleanFolderControl(CastedTransformation.CommandCleanFolder);
      }
      else if (CommandType == FileCommandType.DeleteFolder)
      {
        _commandControl = new FileCommandDeleteFolderControl(CastedTransformation.CommandDeleteFolder);
      }
      else if (CommandType == FileCommandType.ZipFile)
      {
        _commandControl = new ZipFileCommandEditor(CastedTransformation.CommandZipFile);
      }
      else if (CommandType == FileCommandType.ZipListOfFiles)
      {
        _commandControl = new ZipFileListEditor(CastedTransformation.CommandZipListOfFiles);
      }
      else if (CommandType == FileCommandType.ZipFolder)
      {
        _commandControl = new FileCommandZipFolderControl(CastedTransformation.CommandZipFolder);
      }
      else if (CommandType == FileCommandType.Unzip)
      {
        _commandControl = new FileCommandUnzipControl(CastedTransformation.CommandUnzip);
      }

      if (_commandControl == null)
      {
        return;
      }

      // The editor spans both columns of the second row, under the command type combo box.
      WpfUtil.AddToGrid(_commandControl, grid, 0, 1, 2, 1);

      // The container is set before ShowProperties so the editor's path boxes have their project
      // context when its values are shown.
      _commandControl.SetActionContainer(Container);
      _commandControl.ShowProperties();
      // The panel is resized after the new editor is added, since editors for different command
      // types differ in size.
      Container?.Resize();
      _commandControl.StartObserving(RaisePropertyChanged);
    }

    public FileCommandType CommandType
    {
      get { return cboCommandType.SelectedEnumValue<FileCommandType>(); }
      set { cboCommandType.SelectedValue = value; }
    }

    private void cboCommandType_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      LoadCommandControl();
    }
  }
}
