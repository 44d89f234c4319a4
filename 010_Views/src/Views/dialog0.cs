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
    internal sealed class SqlParameterTextControl : Morph.Parameters.ParameterizedTextControl
    {
        SqlDialectBase sqlDialect;
        public SqlParameterTextControl()
        {
            InsertParametersCallback = InsertParametersInText;
        }
        public SqlDialectBase GetSqlDialect()
        {
            return sqlDialect;
        }
        public void SetSqlDialect(SqlDialectBase b)
        {
            sqlDialect = b;
        }
        /// <summary>
        /// A set SQL dialect does the parameter substitution. Without one, the generic module
        /// substitution is used.
        /// </summary>
        string InsertParametersInText(string b)
        {
            if (GetSqlDialect() != null)
                return GetSqlDialect().InsertParameters(Global.Module.Parameters, b);
            return Global.Module.Parameters.InsertInText(b, true, null);
        }
        /// <summary>
        /// Checks the required parameters under the "URL" key and passes the callback through to
        /// ValidateRequired.
        /// </summary>
        public bool ValidateRequiredParameters(Action b)
        {
            return ValidateRequired("URL", b);
        }
    }

    sealed partial class SftpDeleteFolderPanel : FileTransferPanelBase
    {
        public SftpDeleteFolderPanel()
        {
            InitializeComponent();
            folderPathBox.HideListOption();
            folderPathBox.ShowAsyncInputPicker(Global.GetImageSource(Global.ImageFolder4), "Folder path", BrowseTargetAsync);
            folderNotFoundBox.SetEnumOptionsExcept<FolderNotFoundOption>(null);
        }
        public FileTransferCommandSftpDeleteFolder GetDeleteFolderCommand()
        {
            return (FileTransferCommandSftpDeleteFolder)GetTransferCommand();
        }
        public override void ShowProperties()
        {
            // The path is cloned so edits in the box do not reach the command before Apply.
            SetFolderPath(GetDeleteFolderCommand().RemoteFolderPath.Clone());
            SetFolderNotFoundOption(GetDeleteFolderCommand().FolderNotExistsOption);
        }
        /// <summary>
        /// Only fields that differ from the command are recorded, each with its old and new value.
        /// Apply below writes both fields whatever changed.
        /// </summary>
        public override void GetPropertyChanges(NamedItemCollection b)
        {
            if (!GetFolderPath().Equals(GetDeleteFolderCommand().RemoteFolderPath))
                b.AddItem(GetDeleteFolderCommand(), "RemoteFolderPath", GetDeleteFolderCommand().RemoteFolderPath, GetFolderPath());
            if (GetFolderNotFoundOption() != GetDeleteFolderCommand().FolderNotExistsOption)
                b.AddItem(GetDeleteFolderCommand(), "FolderNotExistsOption", GetDeleteFolderCommand().FolderNotExistsOption, GetFolderNotFoundOption());
        }
        public override void Apply()
        {
            GetDeleteFolderCommand().RemoteFolderPath = GetFolderPath();
            GetDeleteFolderCommand().FolderNotExistsOption = GetFolderNotFoundOption();
        }
        /// <summary>
        /// The folder input mode is switched on only while an SSH connector is attached.
        /// </summary>
        public override void SetDataConnector(SshDataConnector b)
        {
            base.SetDataConnector(b);
            folderPathBox.SetInputDateMode(b != null);
        }
        TypifiedText GetFolderPath()
        {
            return folderPathBox.TypifiedText;
        }
        void SetFolderPath(TypifiedText b)
        {
            folderPathBox.SetValueWithColumns(b, GetSourceDataset());
        }
        /// <summary>
        /// The selected radio index is used as the enum value. This relies on the group listing
        /// every FolderNotFoundOption in declaration order, which SetEnumOptionsExcept with no
        /// exclusions provides.
        /// </summary>
        FolderNotFoundOption GetFolderNotFoundOption()
        {
            return (FolderNotFoundOption)folderNotFoundBox.SelectedIndex;
        }
        void SetFolderNotFoundOption(FolderNotFoundOption b)
        {
            folderNotFoundBox.SelectedIndex = (int)b;
        }
    }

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
