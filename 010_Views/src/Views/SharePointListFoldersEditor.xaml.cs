/*
 * Edits a command that lists remote folders: the remote folder path and the set of output columns.
 * It loads, compares and applies these values the same way as the download-folder editor. It also
 * overrides OnContentReady to switch the path input's date mode to match HasBrowser.
 */
using System.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
namespace Views;
internal sealed partial class SharePointListFoldersEditor : PropertyEditorBase2
{
	public SharePointListFoldersEditor(SharePointCommandListFolders command)
		: base(command)
	{
        InitializeComponent();
        RemotePathEditor.HideListOption();
        RemotePathEditor.ShowInputPicker(Morph.Global.GetImageSource("folderopen"), "6;10", delegate(string path)
        {
            return ShowFileBrowser(path, false, false);
        });
    }
	public SharePointCommandListFolders GetCommand()
	{
		return (SharePointCommandListFolders)base.GetCommand();
	}
	public override void ShowProperties()
	{
		SetRemoteFolderPath(GetCommand().RemoteFolderPath.Clone());
		// Fills the column editor from the command's columns, passing FolderColumn.Error in the
		// extra array argument.
		ColumnsEditor.AddUnselectedEnumValues(GetCommand().Columns, new FolderColumn[] { FolderColumn.Error });
        OnContentReady();
	}
	public override void GetPropertyChanges(NamedItemCollection changes)
	{
		if (!GetRemoteFolderPath().Equals(GetCommand().RemoteFolderPath))
		{
			changes.AddItem(GetCommand(), "RemoteFolderPath", GetCommand().RemoteFolderPath, GetRemoteFolderPath());
		}
		// SequenceEqual compares in order, so reordering the same columns counts as a change.
		if (!GetCommand().Columns.SequenceEqual(GetSelectedColumns()))
		{
			changes.AddItem(GetCommand(), "Columns", GetCommand().Columns, GetSelectedColumns());
		}
	}
	public override void Apply()
	{
		GetCommand().RemoteFolderPath = GetRemoteFolderPath();
		GetCommand().Columns = GetSelectedColumns();
	}
	/// <summary>
	/// Replaces the base behaviour without calling it, and runs at the end of ShowProperties.
	/// </summary>
	public override void OnContentReady()
	{
		RemotePathEditor.SetInputDateMode(HasBrowser());
	}
	private TypifiedText GetRemoteFolderPath()
	{
		return RemotePathEditor.TypifiedText;
	}
	private void SetRemoteFolderPath(TypifiedText path)
	{
		RemotePathEditor.SetValueWithColumns(path, GetFirstInput());
	}
}
