using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Database.SqlDialects;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.FileManager.Locations;
using Morph.DataDrivers.MorphServer;
using Morph.FileManager;

namespace Views
{
    sealed partial class ListFilesPage : PropertyEditorBase
    {
        ServerFileBrowser fileBrowser;
        public ListFilesPage()
        {
            InitializeComponent();
            folderPathBox.HideListOption();
            folderPathBox.ShowInputPicker(Global.GetImageSource(Global.ImageFolder4), "Folder path",
                (string b) =>
            {
                // With no live session, the picker returns an empty string, not opening a dialog.
                if (fileBrowser != null)
                    return Morph.FileBrowser.FileBrowserDialog.ShowDialog(fileBrowser, b, null, null, null, false, false, true, string.Empty, Window.GetWindow(this));
                return string.Empty;
            });
        }

        public MorphServerCommandListFiles GetListFilesCommand()
        {
            return (MorphServerCommandListFiles)GetCommand();
        }
        /// <summary>
        /// Shows the command's values; the path is a clone, so edits stay off the command until
        /// Apply.
        /// </summary>
        public override void ShowProperties()
        {
            SetFolderPath(GetListFilesCommand().FolderPath.Clone());
            SetColumns(GetListFilesCommand().Columns);
        }
        public override void GetPropertyChanges(NamedItemCollection b)
        {
            if (!GetFolderPath().Equals(GetListFilesCommand().FolderPath))
                b.AddItem(GetListFilesCommand(), "FolderPath", GetListFilesCommand().FolderPath, GetFolderPath());
            // Columns are compared in order, so the same columns in a new order count as a change.
            if (!GetListFilesCommand().Columns.SequenceEqual(GetColumns()))
                b.AddItem(GetListFilesCommand(), "Columns", GetListFilesCommand().Columns, GetColumns());
        }
        public override void Apply()
        {
            GetListFilesCommand().FolderPath = GetFolderPath();
            GetListFilesCommand().Columns = GetColumns();
        }
        public override bool RequiresConnection { get { return true; } }
        /// <summary>
        /// A browser is built only for a live connection. Otherwise it is dropped and the folder
        /// input mode is switched off.
        /// </summary>
        public override void SetServerSession(IServerConnection b)
        {
            if (b != null && b.IsAlive)
            {
                fileBrowser = new ServerFileBrowser(b, false, null);
                folderPathBox.SetInputDateMode(true);
                return;
            }
            fileBrowser = null;
            folderPathBox.SetInputDateMode(false);
        }
        TypifiedText GetFolderPath()
        {
            return folderPathBox.TypifiedText;
        }
        void SetFolderPath(TypifiedText b)
        {
            folderPathBox.SetValueWithColumns(b, GetFirstInput());
        }
        Morph.CSContracts.Actions.FileColumnCollection GetColumns()
        {
            return columnsSelector.LoadEnumCollection<FileColumn, Morph.CSContracts.Actions.FileColumnCollection>();
        }
        void SetColumns(Morph.CSContracts.Actions.FileColumnCollection b)
        {
            columnsSelector.AddUnselectedEnumValues<FileColumn, Morph.CSContracts.Actions.FileColumnCollection>(b, null);
        }
    }
}
