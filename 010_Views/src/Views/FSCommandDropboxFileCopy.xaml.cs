/*
 * Edits a Dropbox list-files command through three controls: the remote folder path in the
 * connector, the column selection in the columns editor, and the include-subfolders checkbox.
 * ShowProperties copies the command's values into those controls. GetPropertyChanges compares each
 * control with the command and records a change holding the old and the new value. Apply writes
 * the control values back onto the command. All three methods reach the command through the same
 * cast of the base class's command, so they read and write one object.
 */
using System;
using System.Linq;
using System.Windows;
using Morph;
using CSContracts = Morph.CSContracts;

namespace Views
{
    internal sealed partial class DropboxListFilesControl : DropboxCommandControlBase
    {
        #region Constructors

        public DropboxListFilesControl(CSContracts.Commands.DropboxCommandListFiles command) : base(command)
        {
            InitializeComponent();
            // The connector is set up for a folder path. Its list option is hidden, and its
            // picker's callback passes the current location to ShowFileDialog and returns that
            // call's result.
            DropboxConnector.HideListOption();
            DropboxConnector.ShowInputPicker(Morph.Global.GetImageSource("Folder_16x.png"), LocalizableResources.DropboxListFilesConnectorBrowseDialogTitle, delegate (string fileLocation)
            {
                return ShowFileDialog(fileLocation, false, false);
            });
        }

        #endregion

        #region Setters / Getters

        /// <summary>
        /// The cast relies on the constructor having been given a DropboxCommandListFiles. If the
        /// base class held any other command type, the cast would throw InvalidCastException.
        /// </summary>
        public CSContracts.Commands.DropboxCommandListFiles GetDropboxCommandListFiles()
        {
            return ((CSContracts.Commands.DropboxCommandListFiles)GetCommand());
        }

        /// <summary>
        /// Shows the command's values; the path is a clone, so edits stay off the command until
        /// Apply.
        /// </summary>
        public override void ShowProperties()
        {
            SetRemoteFolderPath(GetDropboxCommandListFiles().RemoteFolderPath.Clone());
            SetColumns(GetDropboxCommandListFiles().Columns);
            SetIncludeSubfolders(GetDropboxCommandListFiles().IncludeSubfolders);
        }

        public override void GetPropertyChanges(NamedItemCollection changes)
        {
            if (!(GetRemoteFolderPath()).Equals(GetDropboxCommandListFiles().RemoteFolderPath))
                changes.AddItem(GetDropboxCommandListFiles(), nameof(CSContracts.Commands.DropboxCommandListFiles.RemoteFolderPath), GetDropboxCommandListFiles().RemoteFolderPath, GetRemoteFolderPath());
            // SequenceEqual compares in order, so the same columns in a new order count as a
            // change: columns A,B against B,A records one entry.
            if (!GetDropboxCommandListFiles().Columns.SequenceEqual(GetColumns()))
                changes.AddItem(GetDropboxCommandListFiles(), nameof(CSContracts.Commands.DropboxCommandListFiles.Columns), GetDropboxCommandListFiles().Columns, GetColumns());
            if (GetIncludeSubfolders() != GetDropboxCommandListFiles().IncludeSubfolders)
                changes.AddItem(GetDropboxCommandListFiles(), nameof(CSContracts.Commands.DropboxCommandListFiles.IncludeSubfolders), GetDropboxCommandListFiles().IncludeSubfolders, GetIncludeSubfolders());
        }

        /// <summary>
        /// All three values are assigned unconditionally, whether or not GetPropertyChanges found a
        /// difference for them.
        /// </summary>
        public override void Apply()
        {
            GetDropboxCommandListFiles().RemoteFolderPath = GetRemoteFolderPath();
            GetDropboxCommandListFiles().Columns = GetColumns();
            GetDropboxCommandListFiles().IncludeSubfolders = GetIncludeSubfolders();
        }

        public override void OnFileBrowserSet()
        {
            // Date input mode follows whether a file browser is present. FileBrowserChanged routes
            // here, so the connector is updated each time the browser changes.
            DropboxConnector.SetInputDateMode(HasFileBrowser());
        }

        private CSContracts.TypifiedText GetRemoteFolderPath()
        {
            return DropboxConnector.TypifiedText;
        }

        private void SetRemoteFolderPath(CSContracts.TypifiedText value)
        {
            DropboxConnector.SetValueWithColumns(value, GetFirstInput());
        }

        private CSContracts.Actions.FileColumnCollection GetColumns()
        {
            return ColumnsEditor.LoadEnumCollection<CSContracts.FileColumn, CSContracts.Actions.FileColumnCollection>();
        }

        private void SetColumns(CSContracts.Actions.FileColumnCollection value)
        {
            ColumnsEditor.AddUnselectedEnumValues<CSContracts.FileColumn, CSContracts.Actions.FileColumnCollection>(value, null);
        }

        private bool GetIncludeSubfolders()
        {
            // IsChecked.Value needs the box to hold true or false. A null (indeterminate) state
            // would throw InvalidOperationException.
            return (IncludeSubfoldersCheckBox.IsChecked.Value);
        }

        private void SetIncludeSubfolders(bool value)
        {
            IncludeSubfoldersCheckBox.IsChecked = value;
        }

        #endregion

        #region Event Handlers

        private void FileBrowserChanged(object sender, RoutedEventArgs e)
        {
            OnFileBrowserSet();
        }

        #endregion
    }
}
