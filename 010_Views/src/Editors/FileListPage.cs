/*
 * Edits a server command that lists the files in a folder, covering the command's folder path and
 * columns. ReportChanges sends each value that differs from the command to a change recorder, and
 * ApplyChanges writes both values back into the command. Picking a remote folder works only after
 * LoadBrowserSession has found a connected editor context and created a browser session.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.FileBrowser;
using Morph.Engine;

namespace Editors
{
    internal sealed partial class FileListPage : EditorBase
    {
        /// <summary>
        /// Null while the editor context is not connected. BrowseFolder checks it before opening
        /// the dialog.
        /// </summary>
        private BrowserSession browserSession;

        public FileListPage()
        {
            InitializeComponent();
            pathBox.ShowActionButton();
            // Registers BrowseFolder as the handler of the action button shown above.
            // LoadBrowserSession enables or disables that button later.
            pathBox.AttachBrowseAction(AppHost.GetIcon("Create empty list"), "Create empty list", new Func<string, string>(BrowseFolder));
        }

        public MorphServerCommandListFiles GetListCommand()
        {
            return (MorphServerCommandListFiles)GetCommand();
        }

        public override void ReportChanges(ChangeRecorder changes)
        {
            // Each property is compared on its own so that only differing ones are recorded, each
            // with the command's value as old and the control's value as new.
            if (!GetFolderPath().Equals(GetListCommand().FolderPath))
            {
                changes.RecordChange(GetListCommand(), "FolderPath", GetListCommand().FolderPath, GetFolderPath());
            }

            // Columns are compared element by element and in order, so the same columns in a
            // different order count as a change.
            if (!Enumerable.SequenceEqual<FileColumn>(GetListCommand().Columns, GetColumns()))
            {
                changes.RecordChange(GetListCommand(), "Columns", GetListCommand().Columns, GetColumns());
            }
        }

        public override void ApplyChanges()
        {
            // Both values are written without any check, whether or not ReportChanges found a
            // difference.
            GetListCommand().FolderPath = GetFolderPath();
            GetListCommand().Columns = GetColumns();
        }

        public override bool ValidateInput()
        {
            // Only the local folder field is checked. The columns take no part in validation.
            if (!validator.Validate("Local folder"))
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
                // Each load builds a new session from the context, replacing any earlier one.
                browserSession = new BrowserSession(context.GetOwnerWindow(), context.GetServerUri(), context.GetSpaceName(), false, null);
                pathBox.SetActionEnabled(true);
            }
            else
            {
                browserSession = null;
                pathBox.SetActionEnabled(false);
            }
        }

        private string BrowseFolder(string path)
        {
            if (browserSession != null)
            {
                return FileBrowserDialog.ShowDialog(browserSession, path, null, null, null, false, false, false, string.Empty, null);
            }

            // Without a session the browse action yields an empty string instead of a path.
            return string.Empty;
        }

        private TypifiedText GetFolderPath()
        {
            return pathBox.TypifiedText;
        }

        private void SetFolderPath(TypifiedText folderPath)
        {
            pathBox.ValidatePathAndSetTypedText(folderPath, GetColumnNames());
        }
    }
}
