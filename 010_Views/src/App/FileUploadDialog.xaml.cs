/*
 * Edits an upload-file command: the local file path, the server folder path and what to do when
 * the file already exists. LoadFields copies the command's values into the controls.
 * CollectChanges records an edit, with old and new value, for each field whose control value
 * differs from the command. ApplyFields writes all three back unconditionally. ApplySelection sets
 * the workspace that the server path browser uses to resolve paths.
 */
using Morph.CSContracts;
using Morph.CSContracts.Commands;

namespace App
{
	/// <summary>Interaction logic for FileUploadDialog.xaml</summary>
	internal sealed partial class FileUploadDialog
	{
		private FilePathModel mWorkspace;

		public FileUploadDialog()
		{
			InitializeComponent();
			ServerPathBox.ResetBrowser();
			ServerPathBox.InitializeBrowser(AppServices.GetImage(ResourceStrings.Get(-1152373839)), ResourceStrings.Get(-1152342188), (string path) =>
			{
				// Until ApplySelection assigns a workspace, the browser resolver returns an empty
				// string for every path.
				if (mWorkspace != null)
				{
					return PathResolver.Resolve(mWorkspace, path, null, null, null, false, false, false, string.Empty, null);
				}

				return string.Empty;
			});
			FileExistsSelector.Initialize<FileExistsOption>();
		}

		public MorphServerCommandUploadFile GetUploadCommand()
		{
			return (MorphServerCommandUploadFile)GetCommandAction();
		}

		public override void LoadFields(bool clone)
		{
			// The controls receive clones of the command's paths, and CollectChanges later
			// compares them with the command's values using Equals.
			SetLocalPath(GetUploadCommand().LocalFilePath.Clone());
			SetServerPath(GetUploadCommand().ServerFolderPath.Clone());
			SetFileExistsOption(GetUploadCommand().FileExistsOption);
		}

		public override void CollectChanges(ChangeSet tracker)
		{
			if (!GetLocalPath().Equals(GetUploadCommand().LocalFilePath))
			{
				tracker.Edit(GetUploadCommand(), nameof(MorphServerCommandUploadFile.LocalFilePath), GetUploadCommand().LocalFilePath, GetLocalPath());
			}

			if (!GetServerPath().Equals(GetUploadCommand().ServerFolderPath))
			{
				tracker.Edit(GetUploadCommand(), nameof(MorphServerCommandUploadFile.ServerFolderPath), GetUploadCommand().ServerFolderPath, GetServerPath());
			}

			if (GetFileExistsOption() != GetUploadCommand().FileExistsOption)
			{
				tracker.Edit(GetUploadCommand(), nameof(MorphServerCommandUploadFile.FileExistsOption), GetUploadCommand().FileExistsOption, GetFileExistsOption());
			}
		}

		public override void ApplyFields()
		{
			GetUploadCommand().LocalFilePath = GetLocalPath();
			GetUploadCommand().ServerFolderPath = GetServerPath();
			GetUploadCommand().FileExistsOption = GetFileExistsOption();
		}

		public override bool ValidateInput()
		{
			// Only the local file path is validated, and the server path and exists option are
			// accepted as entered.
			if (!LocalFilePicker.Validate(ResourceStrings.Get(-1152343964), null))
			{
				return false;
			}

			return true;
		}

		public override bool AllowsSave()
		{
			return true;
		}

		public override void ApplySelection(SelectionInfo viewed)
		{
			if (viewed.IsWorkspaceAssigned())
			{
				mWorkspace = new FilePathModel(viewed.GetWorkspace(), viewed.GetServer(), viewed.GetFolder(), false, null);
				ServerPathBox.SetWorkspace(true);
			}
			else
			{
				mWorkspace = null;
				ServerPathBox.SetWorkspace(false);
			}
		}

		private TypifiedPath GetLocalPath()
		{
			return LocalFilePicker.TypifiedPath;
		}

		private void SetLocalPath(TypifiedPath value)
		{
			LocalFilePicker.TypifiedPath = value;
		}

		private TypifiedText GetServerPath()
		{
			return ServerPathBox.TypifiedText;
		}

		private void SetServerPath(TypifiedText value)
		{
			ServerPathBox.TypifiedText = value;
		}

		private FileExistsOption GetFileExistsOption()
		{
			// The option is stored as the selector's index, so the selector's item order must
			// match the enum values.
			return (FileExistsOption)FileExistsSelector.SelectedIndex;
		}

		private void SetFileExistsOption(FileExistsOption value)
		{
			FileExistsSelector.SelectedIndex = (int)value;
		}
	}
}
