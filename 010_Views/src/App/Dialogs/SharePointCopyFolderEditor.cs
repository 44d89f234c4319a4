/*
 * Editor for a SharePoint copy-folder command. The constructor gives both path editors a
 * folder-picker find button and fills the exists-option combo from the enum. ShowProperties loads
 * the command's values into the controls, GetPropertyChanges records each field whose control
 * value differs from the command, and Apply writes all three back. Validate checks only the source
 * folder path.
 */
namespace App.Dialogs
{
  using Morph;
  using Morph.CSContracts;
  using Morph.CSContracts.Commands;
  using Morph.CSContracts.Util;

  internal sealed partial class
    SharePointCopyFolderEditor
    : ActionEditorBase2
  {
    public
      SharePointCopyFolderEditor(
      SharePointCommandCopyFolder cmd)
      :
      base(
      cmd)
    {
      InitializeComponent();

      FolderPathEditor.ApplyFileSystemFindImage();

      // Both path editors receive EndPointDataPickerPathMapper together with the magnifying-glass
      // image and the ChooseFolder caption.
      FolderPathEditor.MakeFindButtonImageCallback(
        Global.GetImageSource(
        WpfUtil.PathMagnifyingGlass16),
        Morph.Resources.ChooseFolder,
        EndPointDataPickerPathMapper);

      u_tbDestinationPath.ApplyFileSystemFindImage();

      u_tbDestinationPath.MakeFindButtonImageCallback(
        Global.GetImageSource(
        WpfUtil.PathMagnifyingGlass16),
        Morph.Resources.ChooseFolder,
        EndPointDataPickerPathMapper);

      u_comboBoxCopyFolderExistsOption.FillFromEnum<CopyFolderExistsOption>(null);
    }

    public
      SharePointCommandCopyFolder
      GetCommand()
    {
      return (SharePointCommandCopyFolder)Get_Cmd();
    }

    public override void
      ShowProperties()
    {
      // The controls receive Clone() results rather than the command's own path objects.
      Set_FolderPath(GetCommand().FolderPath.Clone());
      Set_DestinationPath(GetCommand().DestinationPath.Clone());
      Set_CopyFolderExistsOption(GetCommand().CopyFolderExistsOption);
      // Runs after the values are set so that the folder editor takes the current data store type.
      RefreshFolderPathOptions();
    }

    public override void
      GetPropertyChanges(
      PropertyChangeList changes)
    {
      // Each entry records the command, a caption, the command's old value and the control's new
      // value.
      if (!Get_FolderPath().Equals(
        GetCommand().FolderPath))
      {
        changes.PropertyChanged(
          GetCommand(),
          Morph.Resources.PropertyCaption_Folder,
          GetCommand().FolderPath,
          Get_FolderPath());
      }

      if (!Get_DestinationPath().Equals(
        GetCommand().DestinationPath))
      {
        changes.PropertyChanged(
          GetCommand(),
          Morph.Resources.PropertyCaption_DestinationPath,
          GetCommand().DestinationPath,
          Get_DestinationPath());
      }

      if (Get_CopyFolderExistsOption() != GetCommand().CopyFolderExistsOption)
      {
        changes.PropertyChanged(
          GetCommand(),
          Morph.Resources.PropertyCaption_CopyFolderExistsOption,
          GetCommand().CopyFolderExistsOption,
          Get_CopyFolderExistsOption());
      }
    }

    public override void
      Apply()
    {
      // Assigns all three values whether or not GetPropertyChanges found any difference.
      GetCommand().FolderPath = Get_FolderPath();
      GetCommand().DestinationPath = Get_DestinationPath();
      GetCommand().CopyFolderExistsOption = Get_CopyFolderExistsOption();
    }

    public override bool
      Validate()
    {
      // The destination path and the exists option are not checked here.
      if (!FolderPathEditor.Validate(Morph.Resources.PropertyCaption_Folder, null))
      {
        return false;
      }

      return true;
    }

    public override void
      RefreshFolderPathOptions()
    {
      FolderPathEditor.Set_DataStoreType(
        Get_DataStoreType());
    }

    private string
      EndPointDataPickerPathMapper(
      string path)
    {
      // Delegates to MapPathToFullPath with both boolean arguments false.
      return
        MapPathToFullPath(
        path,
        false,
        false);
    }
  }
}
