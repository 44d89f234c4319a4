namespace Views
{
  using System;
  using System.Windows;
  using System.Windows.Controls;

  using Morph.CSContracts.Commands;
  using Morph.Wpf.Common.Utils;

  /// <summary>
  /// Interaction logic for SharePointCommandDownloadFilesWindow.xaml
  /// </summary>
  internal sealed partial class SharePointDownloadFilesView
  {
    ///<summary>Called for initialization</summary>
    public SharePointDownloadFilesView(SharePointCommandDownloadFiles action) : base(action)
    {
      this.InitializeComponent();
    }

    ///<summary>The typed action</summary>
    public new SharePointCommandDownloadFiles GetCommand()
    {
      return ((SharePointCommandDownloadFiles)base.GetCommand());
    }

    ///<summary>Called when the propety values should be shown</summary>
    public override void ShowProperties()
    {
      // show OutputSchemaMap only if the first input has not been calculated yet!
      WpfUtil.SetVisibility(Action.IsFirstInputCalculated == false, outputSchemaMap22);
      // The current column name is passed along with the input so it can stay selectable even if
      // the first input no longer lists it.
      outputcolname22.LoadItemsFromStrings(Morph.CSContracts.MetaDataset.GetKnownColumnNames(Action.FirstInput, this.GetCommand().FileListColumnName), this.GetCommand().FileListColumnName, false);
      // The command's path is cloned so edits in the control cannot alter the command before Apply
      // runs.
      this.LocalPath_Set(this.GetCommand().LocalFolderPath.Clone());
      base.OnContentReady();
    }
    #region Fields and Properties

    /// <summary>
    /// Output column name
    /// </summary>
    private string FileListColumnName
    {
      get
      {
        return outputcolname22.SelectedValue;
      }
    }

    /// <summary>
    /// Local folder path
    /// </summary>
    private Morph.CSContracts.TypifiedPath LocalPath_Get()
    {
      return localpath22.TypifiedPath;
    }

    private void LocalPath_Set(Morph.CSContracts.TypifiedPath path)
    {
      localpath22.SetTypifiedPathWithColumnNames(path, this.GetFirstInput());
    }



    #endregion

    /// <summary>
    /// Apply button handler
    /// </summary>
    public override void Apply()
    {
      // Apply writes the control values straight into the command, with no comparison against the
      // stored values.
      this.GetCommand().FileListColumnName = this.FileListColumnName;
      this.GetCommand().LocalFolderPath = this.LocalPath_Get();
    }

    /// <summary>
    /// Called when setting properties
    /// </summary>
    public override void GetPropertyChanges(NamedItemCollection changes)
    {
      // Only values that differ from the command are recorded, so an unchanged editor adds no
      // entries to the change list.
      if (FileListColumnName != GetCommand().FileListColumnName)
      {
        changes.AddItem(GetCommand(), "FileListColumnName", GetCommand().FileListColumnName, FileListColumnName);
      }
      if (LocalPath_Get().Equals(GetCommand().LocalFolderPath) == false)
      {
        changes.AddItem(GetCommand(), "LocalFolderPath", GetCommand().LocalFolderPath, LocalPath_Get());
      }
    }
  }
}
