/*
 * Edits a server command that uploads a local file into a server folder, with an option for when
 * the target file already exists. LoadFromCommand puts clones of the command's two paths and its
 * option into the controls. ReportChanges records each value that differs from the command, and
 * ApplyChanges writes all three back. The server folder can be picked in a remote browser once
 * LoadBrowserSession finds a connected context.
 */
using System;
using System.Windows;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.FileBrowser;
using Morph.Engine;

namespace Editors
{
    internal sealed partial class UploadFilePage : EditorBase
    {
        /// <summary>
        /// Set by LoadBrowserSession, and null whenever the context is not connected.
        /// </summary>
        private BrowserSession browserSession;

        public UploadFilePage()
        {
            InitializeComponent();
            folderBox.ShowActionButton();
            // BrowseFolder serves the folder box's action button, which LoadBrowserSession enables
            // only when the context is connected.
            folderBox.AttachBrowseAction(AppHost.GetIcon("Create empty list"), "Create empty list", new Func<string, string>(BrowseFolder));
            // GetFileExistsOption and SetFileExistsOption treat the selected index as the enum's
            // numeric value. They rely on this list holding the members in that numeric order,
            // starting at zero.
            existsOptionBox.InitializeWithEnum<FileExistsOption>();
        }

        public MorphServerCommandUploadFile GetUploadCommand()
        {
            return (MorphServerCommandUploadFile)GetCommand();
        }

        public override void LoadFromCommand(bool isNew)
        {
            // The controls get clones of the command's path objects rather than the objects
            // themselves. ReportChanges later compares the control values against the command's
            // own values.
            SetLocalFilePath(GetUploadCommand().LocalFilePath.Clone());
            SetServerFolderPath(GetUploadCommand().ServerFolderPath.Clone());
            SetFileExistsOption(GetUploadCommand().FileExistsOption);
        }

        public override void ReportChanges(ChangeRecorder changes)
        {
            // Paths are compared with Equals and the option with the inequality operator. Each
            // difference is recorded under the property name, with the command's old value and the
            // control's new value.
            if (!GetLocalFilePath().Equals(GetUploadCommand().LocalFilePath))
            {
                changes.RecordChange(GetUploadCommand(), "LocalFilePath", GetUploadCommand().LocalFilePath, GetLocalFilePath());
            }

            if (!GetServerFolderPath().Equals(GetUploadCommand().ServerFolderPath))
            {
                changes.RecordChange(GetUploadCommand(), "ServerFolderPath", GetUploadCommand().ServerFolderPath, GetServerFolderPath());
            }

            if (GetFileExistsOption() != GetUploadCommand().FileExistsOption)
            {
                changes.RecordChange(GetUploadCommand(), "FileExistsOption", GetUploadCommand().FileExistsOption, GetFileExistsOption());
            }
        }

        public override void ApplyChanges()
        {
            // All three values are written even when nothing changed.
            GetUploadCommand().LocalFilePath = GetLocalFilePath();
            GetUploadCommand().ServerFolderPath = GetServerFolderPath();
            GetUploadCommand().FileExistsOption = GetFileExistsOption();
        }

        public override bool ValidateInput()
        {
            // Only the local file path is validated. The server folder and the option are accepted
            // as they are.
            if (!filePathBox.Validate("Local file path", null))
            {
                return false;
            }

            return true;
        }

        public override bool CanNavigateBack()
        {
            return true;
        }

        public override void LoadBrowserSession(EditorContext context)
        {
            if (context.IsConnected())
            {
                // Each load builds a new session from the context and enables the folder box's
                // browse button.
                browserSession = new BrowserSession(context.GetOwnerWindow(), context.GetServerUri(), context.GetSpaceName(), false, null);
                folderBox.SetActionEnabled(true);
            }
            else
            {
                browserSession = null;
                folderBox.SetActionEnabled(false);
            }
        }

        /// <summary>
        /// Returns the path chosen in the remote browser, or an empty string when no session
        /// exists.
        /// </summary>
        private string BrowseFolder(string path)
        {
            if (browserSession != null)
            {
                return FileBrowserDialog.ShowDialog(browserSession, path, null, null, null, false, false, false, string.Empty, null);
            }

            return string.Empty;
        }

        private TypifiedPath GetLocalFilePath()
        {
            return filePathBox.TypifiedPath;
        }

        private void SetLocalFilePath(TypifiedPath localFilePath)
        {
            filePathBox.SetTypfiedPathWithColumnNames(localFilePath, GetColumnNames());
        }

        private TypifiedText GetServerFolderPath()
        {
            return folderBox.TypifiedText;
        }

        private void SetServerFolderPath(TypifiedText serverFolderPath)
        {
            folderBox.ValidatePathAndSetTypedText(serverFolderPath, GetColumnNames());
        }

        private FileExistsOption GetFileExistsOption()
        {
            // The selected index is cast straight to the enum, so index 1 gives the member whose
            // value is 1. With no selection SelectedIndex is -1, and that value is cast unchanged.
            return (FileExistsOption)existsOptionBox.SelectedIndex;
        }

        private void SetFileExistsOption(FileExistsOption option)
        {
            existsOptionBox.SelectedIndex = (int)option;
        }
    }
}
