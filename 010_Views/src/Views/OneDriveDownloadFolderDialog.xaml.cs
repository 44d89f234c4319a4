using System;

namespace Views
{
  internal sealed partial class OneDriveDownloadFolderDialog : OneDriveControlBase
  {
    public OneDriveDownloadFolderDialog(Morph.CSContracts.Commands.OneDriveCommandDownloadFolder command) : base(command)
    {
      InitializeComponent();
      this.remotePathBox.HideListOption();
      this.remotePathBox.ShowInputPicker(Morph.Global.GetImageSource(ResourceStrings.ResolveString(548614978)),  ResourceStrings.ResolveString(548614936),     new Func<string,  string>(this.BrowseRemoteFolder));
      this.remotePathBox.SetInputPlaceholder(ResourceStrings.ResolveString(548544428));
      this.folderExistsOptionList.SetEnumOptionsExcept<Morph.CSContracts.DownloadFolderExistsOption>(null);
    }

    public Morph.CSContracts.Commands.OneDriveCommandDownloadFolder GetCommand()
    {
      return (Morph.CSContracts.Commands.OneDriveCommandDownloadFolder)base.GetCommand();
    }

    public override void ShowProperties()
    {
      // Clones the values so the command stays unchanged until Apply runs.
      this.SetRemoteFolderPath(this.GetCommand().RemoteFolderPath.Clone());
      this.SetLocalFolderPath(this.GetCommand().LocalFolderPath.Clone());
      this.SetFolderExistsOption(this.GetCommand().DownloadFolderExistsOption);
      // Called after the paths are set, so it works on the values just shown.
      this.OnFileBrowserSet();
    }

    public override void GetPropertyChanges(NamedItemCollection changes)
    {
      if (!this.GetRemoteFolderPath().Equals(this.GetCommand().RemoteFolderPath))
        changes.AddItem(this.GetCommand(),  ResourceStrings.ResolveString(548542528),  this.GetCommand().RemoteFolderPath,  this.GetRemoteFolderPath());
      if (!this.GetLocalFolderPath().Equals(this.GetCommand().LocalFolderPath))
        changes.AddItem(this.GetCommand(),  ResourceStrings.ResolveString(548544456),  this.GetCommand().LocalFolderPath,  this.GetLocalFolderPath());
      if (this.GetFolderExistsOption() != this.GetCommand().DownloadFolderExistsOption)
        changes.AddItem(this.GetCommand(),  ResourceStrings.ResolveString(548540930),  this.GetCommand().DownloadFolderExistsOption,  this.GetFolderExistsOption());
    }

    public override void Apply()
    {
      this.GetCommand().RemoteFolderPath = this.GetRemoteFolderPath();
      this.GetCommand().LocalFolderPath = this.GetLocalFolderPath();
      this.GetCommand().DownloadFolderExistsOption = this.GetFolderExistsOption();
    }

    private string BrowseRemoteFolder(string path)
    {
      return this.BrowseForPath(path,  false,  false);
    }

    private Morph.CSContracts.TypifiedText GetRemoteFolderPath()
    {
      return this.remotePathBox.TypifiedText;
    }

    private void SetRemoteFolderPath(Morph.CSContracts.TypifiedText path)
    {
      // Column names come from the first input, so both path editors can offer that input's
      // columns.
      this.remotePathBox.SetValueWithColumns(path,  this.GetFirstInput());
    }

    private Morph.CSContracts.TypifiedPath GetLocalFolderPath()
    {
      return this.localFolderControl.TypifiedPath;
    }

    private void SetLocalFolderPath(Morph.CSContracts.TypifiedPath path)
    {
      this.localFolderControl.SetTypifiedPathWithColumnNames(path,  this.GetFirstInput());
    }

    private Morph.CSContracts.DownloadFolderExistsOption GetFolderExistsOption()
    {
      return (Morph.CSContracts.DownloadFolderExistsOption)this.folderExistsOptionList.SelectedIndex;
    }

    private void SetFolderExistsOption(Morph.CSContracts.DownloadFolderExistsOption option)
    {
      this.folderExistsOptionList.SelectedIndex = (int)option;
    }
  }
}
