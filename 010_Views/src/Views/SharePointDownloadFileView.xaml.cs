/*
 * Edits a SharePoint download-file command through a remote file path, a local folder path and a
 * file-exists action. PullFromCommand fills the boxes from the command and refreshes the display.
 * CollectChanges records each box value that differs from the command, and PushToCommand writes
 * the boxes back. IsValid checks the remote path and then the local folder. The remote path box's
 * adornment passes its text through ExpandRemoteFilePath, which resolves it with the base class's
 * ResolveText.
 */
using System;
using Morph.CSContracts;
using Morph.CSContracts.Commands;

namespace Views
{
	internal sealed partial class SharePointDownloadFileView : CommandEditorBase
	{
		public SharePointDownloadFileView(SharePointCommandDownloadFile sharePointCommandDownloadFile) : base(sharePointCommandDownloadFile)
		{
			InitializeComponent();

			RemoteFilePathBox.SelectParameterLabel();
			RemoteFilePathBox.SetAdornment(AppServices.GetImage(StringTable.Lookup(1419665111)), StringTable.Lookup(1419665126), new Func<string, string>(ExpandRemoteFilePath));

		    // Get_ and Set_FileExistsAction cast between SelectedIndex and the enum, so item
		    // position i must stand for the enum value whose integer is i.
		    FileExistsActionBox.LoadEnumItems<FileExistsAction>();
		}

		#region Public Methods

		public SharePointCommandDownloadFile GetCommand()
		{
			return (SharePointCommandDownloadFile)GetEditedCommand();
		}

		#endregion

		#region Overrides

		public override void PullFromCommand()
		{
            // Paths go into the boxes as Clone() results and the enum goes in by value.
            // CollectChanges later compares them against the command with Equals and !=.
            Set_RemoteFilePath(GetCommand().RemoteFilePath.Clone());
            Set_LocalFolderPath(GetCommand().LocalFolderPath.Clone());
            Set_FileExistsAction(GetCommand().FileExistsAction);
			
			RefreshDisplay();
		}

		#region Revert/Store Methods

		public override void CollectChanges(ChangeRecorder r)
		{
            if (Get_RemoteFilePath().Equals(GetCommand().RemoteFilePath) == false)
				r.add(GetCommand(), "RemoteFilePath", GetCommand().RemoteFilePath, Get_RemoteFilePath());
            if (Get_LocalFolderPath().Equals(GetCommand().LocalFolderPath) == false)
                r.add(GetCommand(), "LocalFolderPath", GetCommand().LocalFolderPath, Get_LocalFolderPath());
            if (Get_FileExistsAction() != GetCommand().FileExistsAction)
                r.add(GetCommand(), "FileExistsAction", GetCommand().FileExistsAction, Get_FileExistsAction());
		}
        
		public override void PushToCommand()
		{
            GetCommand().RemoteFilePath = Get_RemoteFilePath();
            GetCommand().LocalFolderPath = Get_LocalFolderPath();
            GetCommand().FileExistsAction = Get_FileExistsAction();
		}
		
		#endregion
		
		#region Validation

		public override bool IsValid()
		{
            // Stops at the first failing box; the file-exists action has no check.
            if (!RemoteFilePathBox.Validate(StringTable.Lookup(1419665071), null)) return false;

            if (!LocalFolderPathBox.Validate(StringTable.Lookup(1419665214), null)) return false;
			
			return true;
		}

		#endregion

		public override void RefreshDisplay()
		{
			// Only the remote path box's enabled state follows IsEditingEnabled; the other boxes
			// are left unchanged here.
			RemoteFilePathBox.SetTextBoxState(IsEditingEnabled());
		}
		
		#endregion

		private string ExpandRemoteFilePath(string text)
		{
			return ResolveText(text, true, true);
		}
        
        private TypifiedText Get_RemoteFilePath()
        {
            return RemoteFilePathBox.TypifiedText;
        }

        private void Set_RemoteFilePath(TypifiedText input)
        {
            RemoteFilePathBox.TypifiedText = input;
        }

        private TypifiedPath Get_LocalFolderPath()
        {
            return LocalFolderPathBox.TypifiedPath;
        }

        private void Set_LocalFolderPath(TypifiedPath input)
        {
            LocalFolderPathBox.TypifiedPath = input;
        }

        private FileExistsAction Get_FileExistsAction()
        {
            return (FileExistsAction)FileExistsActionBox.SelectedIndex;
        }

        private void Set_FileExistsAction(FileExistsAction input)
        {
            FileExistsActionBox.SelectedIndex = (int)input;
        }
    }
}
