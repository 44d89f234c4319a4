/*
 * Edits a blob download command with three settings: the remote file path, the local folder path
 * and the action to take when the file already exists. ShowProperties loads clones of the
 * command's values into the inputs. GetPropertyChanges records each differing value with its old
 * and new value, and Apply writes the inputs back to the command. The remote path input offers an
 * async browse picker, and its input mode follows whether a file browser is available.
 */
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using System.Windows;
using Morph.Wpf.Common.Utils;
using LocalPath = Morph.CSContracts.TypifiedPath;

namespace Views;

internal sealed partial class DownloadFileView : BlobCommandEditorBase {

	#region methods

	/// <summary>
	/// Returns the command object editable in this view.
	/// </summary>
	public new AzureBlobStorageCommandDownloadFile GetCommand() => (AzureBlobStorageCommandDownloadFile)base.GetCommand();

	/// <summary>
	/// Overrides parent implementation.
	/// </summary>
	public override void ShowProperties()
	{
		// Binds clones, so typing in the inputs leaves the command unchanged until Apply assigns
		// the values.
		RemoteFilePickerTextBox.SetValueWithColumns(GetCommand().RemoteFilePath.Clone(), GetFirstInput());
		LocalFolderPathInput.SetTypifiedPathWithColumnNames(GetCommand().LocalFolderPath.Clone(), GetFirstInput());
		// The selector index is used directly as the enum's numeric value, so index 1 means the
		// FileExistsOption member whose value is 1; the selector's option order must follow those
		// values.
		FileExistsSelector.SelectedIndex = (int)GetCommand().FileExistsOption;
		// Called here so the remote input's mode is also set whenever properties are shown, not
		// only when the browser changes.
		OnFileBrowserChanged();
	}

	/// <summary>
	/// Overrides parent implementation.
	/// </summary>
	public override void GetPropertyChanges(NamedItemCollection note)
	{
		if (!RemoteFilePickerTextBox.TypifiedText.Equals(GetCommand().RemoteFilePath))
			note.AddItem(GetCommand(), nameof(AzureBlobStorageCommandDownloadFile.RemoteFilePath), GetCommand().RemoteFilePath, RemoteFilePickerTextBox.TypifiedText);

		if (!LocalFolderPathInput.TypifiedPath.Equals(GetCommand().LocalFolderPath))
			note.AddItem(GetCommand(), nameof(AzureBlobStorageCommandDownloadFile.LocalFolderPath), GetCommand().LocalFolderPath, LocalFolderPathInput.TypifiedPath);

		// Uses the same index-to-enum cast as Apply, so the comparison and the stored value agree.
		if ((FileExistsOption)FileExistsSelector.SelectedIndex != GetCommand().FileExistsOption)
			note.AddItem(GetCommand(), nameof(AzureBlobStorageCommandDownloadFile.FileExistsOption), GetCommand().FileExistsOption, (FileExistsOption)FileExistsSelector.SelectedIndex);
	}

	/// <summary>
	/// Overrides parent implementation.
	/// </summary>
	public override void Apply()
	{
		GetCommand().RemoteFilePath = RemoteFilePickerTextBox.TypifiedText;
		GetCommand().LocalFolderPath = LocalFolderPathInput.TypifiedPath;
		GetCommand().FileExistsOption = (FileExistsOption)FileExistsSelector.SelectedIndex;
	}

	/// <summary>
	/// Overrides parent implementation.
	/// </summary>
	public override void OnFileBrowserChanged()
	{
		// Passes whether a file browser exists to SetInputDateMode on the remote path input.
		RemoteFilePickerTextBox.SetInputDateMode(HasFileBrowser());
	}
	#endregion

	#region constructor

	/// <summary>
	/// The constructor.
	/// </summary>
	public DownloadFileView(AzureBlobStorageCommandDownloadFile command) : base(command) {
    	InitializeComponent();

	    // The list option is hidden and replaced by an async browse button that runs
	    // BrowseFileAsync.
	    RemoteFilePickerTextBox.HideListOption();
	    RemoteFilePickerTextBox.ShowAsyncInputPicker(Global.GetImageSource("/Images/file"), "UI.Browse", BrowseFileAsync);
	    // Fills the selector from the FileExistsOption members, which the index casts above rely
	    // on.
	    FileExistsSelector.SetEnumOptionsExcept<FileExistsOption>(null);
    }
	#endregion
}
