/*
 * Moves the copy-folder editor's values between its controls and TypifiedText or enum values; both
 * path setters pass the command's data store type along with the text.
 */
using Morph.CSContracts;

namespace App.Dialogs
{
  internal sealed partial class
    SharePointCopyFolderEditor
  {
    private TypifiedText
      Get_FolderPath()
    {
      return FolderPathEditor.TypifiedText;
    }

    private void
      Set_FolderPath(
      TypifiedText value)
    {
      FolderPathEditor.Set_TypifiedText(
        value,
        Get_CommandDataStoreType());
    }

    private TypifiedText
      Get_DestinationPath()
    {
      return u_tbDestinationPath.TypifiedText;
    }

    private void
      Set_DestinationPath(
      TypifiedText value)
    {
      u_tbDestinationPath.Set_TypifiedText(
        value,
        Get_CommandDataStoreType());
    }

    private CopyFolderExistsOption
      Get_CopyFolderExistsOption()
    {
      // The selected index is cast straight to the enum, so the combo items must follow the enum's
      // declared order.
      return
        (CopyFolderExistsOption)u_comboBoxCopyFolderExistsOption.SelectedIndex;
    }

    private void
      Set_CopyFolderExistsOption(
      CopyFolderExistsOption value)
    {
      u_comboBoxCopyFolderExistsOption.SelectedIndex =
        (int)value;
    }
  }
}
