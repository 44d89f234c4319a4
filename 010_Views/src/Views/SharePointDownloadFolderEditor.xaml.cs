/*
 * Edits a command that downloads a remote folder to a local folder. ShowProperties loads clones of
 * the command's paths and its exists option into the controls. GetPropertyChanges records an
 * old/new pair for each value whose control differs from the command, and Apply writes all three
 * values back to the command. The constructor configures the remote path input and fills the
 * option group from the enum.
 */
using Morph.CSContracts;
using Morph.CSContracts.Commands;
namespace Views;
internal sealed partial class SharePointDownloadFolderEditor : PropertyEditorBase2
{
	public SharePointDownloadFolderEditor(SharePointCommandDownloadFolder command)
		: base(command)
	{
        InitializeComponent();
        RemotePathEditor.HideListOption();
        RemotePathEditor.ShowInputPicker(Morph.Global.GetImageSource("folderopen"), "6;10", BrowseForPath);
        RemotePathEditor.SetInputPlaceholder("AYPFAT:FileName");
        // Lists the DownloadFolderExistsOption values with no exclusion list, which the index
        // casts below depend on.
        ExistsOptionGroup.SetEnumOptionsExcept<DownloadFolderExistsOption>(null);
	}
	public SharePointCommandDownloadFolder GetCommand()
	{
		return (SharePointCommandDownloadFolder)base.GetCommand();
	}
	public override void ShowProperties()
	{
		// Clones are loaded, so the controls hold their own objects and the command is changed
		// only in Apply.
		SetRemoteFolderPath(GetCommand().RemoteFolderPath.Clone());
		SetLocalFolderPath(GetCommand().LocalFolderPath.Clone());
		SetExistsOption(GetCommand().DownloadFolderExistsOption);
        OnContentReady();
	}
	public override void GetPropertyChanges(NamedItemCollection changes)
	{
		// Change detection uses Equals, so a path that is edited back to its original value
		// records no change.
		if (!GetRemoteFolderPath().Equals(GetCommand().RemoteFolderPath))
		{
			changes.AddItem(GetCommand(), "RemoteFolderPath", GetCommand().RemoteFolderPath, GetRemoteFolderPath());
		}
		if (!GetLocalFolderPath().Equals(GetCommand().LocalFolderPath))
		{
			changes.AddItem(GetCommand(), "LocalFolderPath", GetCommand().LocalFolderPath, GetLocalFolderPath());
		}
		if (GetExistsOption() != GetCommand().DownloadFolderExistsOption)
		{
			changes.AddItem(GetCommand(), "DownloadFolderExistsOption", GetCommand().DownloadFolderExistsOption, GetExistsOption());
		}
	}
	public override void Apply()
	{
		GetCommand().RemoteFolderPath = GetRemoteFolderPath();
		GetCommand().LocalFolderPath = GetLocalFolderPath();
		GetCommand().DownloadFolderExistsOption = GetExistsOption();
	}
	private string BrowseForPath(string path)
	{
		return ShowFileBrowser(path, false, false);
	}
	private TypifiedText GetRemoteFolderPath()
	{
		return RemotePathEditor.TypifiedText;
	}
	private void SetRemoteFolderPath(TypifiedText path)
	{
		RemotePathEditor.SetValueWithColumns(path, GetFirstInput());
	}
	private TypifiedPath GetLocalFolderPath()
	{
		return LocalPathControl.TypifiedPath;
	}
	private void SetLocalFolderPath(TypifiedPath path)
	{
		LocalPathControl.SetTypifiedPathWithColumnNames(path, GetFirstInput());
	}
	private DownloadFolderExistsOption GetExistsOption()
	{
		// The selected index is cast directly to the enum. For example, index 2 maps to the member
		// whose value is 2, so the group must list the options in the enum's numeric order with
		// none missing.
		return (DownloadFolderExistsOption)ExistsOptionGroup.SelectedIndex;
	}
	private void SetExistsOption(DownloadFolderExistsOption option)
	{
		ExistsOptionGroup.SelectedIndex = (int)option;
	}
}
