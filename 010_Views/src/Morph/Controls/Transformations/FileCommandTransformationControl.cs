using Morph.CSContracts;
using Morph.CSContracts.Transformations;
using Views;

namespace Morph.Controls.Transformations
{
  using Morph.CSContracts.Util;
  using System.Windows;
  using System.Windows.Controls;

  partial class FileCommandTransformationControl : ActionEditorBase
  {
    private CommandEditorBase _commandControl;

    public FileCommandTransformationControl()
    {
      InitializeComponent();
    }

    public FileCommandTransformation CastedTransformation
    {
      get
      {
        return (FileCommandTransformation) GetAction();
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

    public override void GetPropertyChangesOverride(PropertyChangeList propertyChanges)
    {
      // Compares the combo box with the stored type, so a change is reported even if the editor
      // for the new type was already loaded.
      if (CommandType != CastedTransformation.CommandType)
      {
        propertyChanges.Add(Texts.PROPERTY_COMMAND_TYPE, CastedTransformation.CommandType, CommandType);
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
      _commandControl.Apply();
      CastedTransformation.Command = _commandControl.Command;
    }

    public override bool Validate()
    {
      return _commandControl.Validate();
    }

    public override bool ValidateRelativePath()
    {
        return _commandControl.ValidateRelativePath();
    }

    /// <summary>
    /// Replaces the current command editor with one for the selected command type, unhooking the
    /// old one first so a discarded editor no longer raises CurrentFolderPathChanged.
    /// </summary>
    private void LoadCommandControl()
    {
      if (_commandControl != null)
      {
        _commandControl.CurrentFolderPathChanged -= OnChildChanged;
        grid.Children.Remove(_commandControl);
      }

      // A command type with no branch here leaves the previous editor in _commandControl even
      // though it was removed from the grid.
      if (CommandType == FileCommandType.CopyMove)
      {
        _commandControl = new FileCopyMoveEditor(CastedTransformation.CommandCopyMove);
      }
      else if (CommandType == FileCommandType.CopyMoveFiles)
      {
        _commandControl = new CommandControlForCopyMoveFiles(CastedTransformation.CommandCopyMoveFiles);
      }
      else if (CommandType == FileCommandType.Rename)
      {
        _commandControl = new FileRenameEditor(CastedTransformation.CommandRename);
      }
      else if (CommandType == FileCommandType.RenameFiles)
      {
        _commandControl = new RenameFilesEditor(CastedTransformation.CommandRenameFiles);
      }
      else if (CommandType == FileCommandType.Delete)
      {
        _commandControl = new FileDeleteEditor(CastedTransformation.CommandDelete);
      }
      else if (CommandType == FileCommandType.DeleteFiles)
      {
        _commandControl = new DeleteFilesEditor(CastedTransformation.CommandDeleteFiles);
      }
      else if (CommandType == FileCommandType.CreateFolder)
      {
        _commandControl = new CreateFolderDialog(CastedTransformation.CommandCreateFolder);
      }
      else if (CommandType == FileCommandType.CleanFolder)
      {
        _commandControl = new CleanFolderDialog(CastedTransformation.CommandCleanFolder);
      }
      else if (CommandType == FileCommandType.DeleteFolder)
      {
        _commandControl = new DeleteFolderCommandControl(CastedTransformation.CommandDeleteFolder);
      }
      else if (CommandType == FileCommandType.ZipFile)
      {
        _commandControl = new CommandControlForZipFile(CastedTransformation.CommandZipFile);
      }
      else if (CommandType == FileCommandType.ZipFolder)
      {
        _commandControl = new ZipFolderCommandControl(CastedTransformation.CommandZipFolder);
      }
      else if (CommandType == FileCommandType.Unzip)
      {
        _commandControl = new UnzipCommandEditor(CastedTransformation.CommandUnzip);
      }

      // The editor spans both columns of the second row, under the command type combo box.
      WpfUtil.AddToGrid(_commandControl, grid, 0, 1, 2, 1);

      // Variable info is set before ShowProperties so the editor can show its values with the
      // variables of this context.
      _commandControl.SetVariableInfo(GetContext());
      _commandControl.ShowProperties();
      // The panel is resized after the new editor is added, since editors for different command
      // types differ in size.
      GetContext().ResizeCurrentTransformationControl();
      _commandControl.CurrentFolderPathChanged += OnChildChanged;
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
