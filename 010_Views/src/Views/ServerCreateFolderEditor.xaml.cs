/*
 * Edits a MorphServerCommandCreateFolder through a parent folder path, a folder name and a
 * conflict option, using the same load, compare and apply steps as the other property editors. It
 * reports that it needs a connection. SetServerSession decides whether the parent folder picker
 * has a ServerFileBrowser to browse with, and until a live session arrives the picker returns an
 * empty string.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Morph.CSContracts;
using Morph.DataDrivers.MorphServer;
using Morph.FSContracts;
using Morph.CSContracts.Commands;

namespace Views
{
    internal sealed partial class ServerCreateFolderEditor : PropertyEditorBase
    {
        /// <summary>
        /// Null until SetServerSession gets a live connection, and reset to null when a later
        /// session is not alive.
        /// </summary>
        private global::ServerFileBrowser fileBrowser;
        public ServerCreateFolderEditor()
            : base()
        {
            InitializeComponent();
            parentFolderEditor.HideListOption();
            parentFolderEditor.ShowInputPicker(Morph.Global.GetImageSource("0"), "Select Folder", (String b) =>
            {
                if (fileBrowser != null)
                {
                    // The dialog receives the current text b, and its result becomes the new
                    // parent folder text.
                    return Morph.FileBrowser.FileBrowserDialog.ShowDialog(fileBrowser, b, null, null, null, false, false, true, String.Empty, Window.GetWindow(this));
                }
                return String.Empty;
            });
            folderNameEditor.HideListOption();
            conflictOptions.SetEnumOptionsExcept<FolderConflictOption>(null);
        }
        public MorphServerCommandCreateFolder GetCreateFolderCommand()
        {
            return (MorphServerCommandCreateFolder)GetCommand();
        }
        public override void ShowProperties()
        {
            SetParentFolderPath(GetCreateFolderCommand().ParentFolderPath.Clone());
            SetFolderName(GetCreateFolderCommand().FolderName.Clone());
            // The conflict option is an enum value and is passed as is; the two text values are
            // passed as Clone() results.
            SetFolderConflictOption(GetCreateFolderCommand().FolderAlreadyExistsOption);
        }
        public override void GetPropertyChanges(NamedItemCollection b)
        {
            if (!GetParentFolderPath().Equals(GetCreateFolderCommand().ParentFolderPath)) b.AddItem(GetCreateFolderCommand(), "ParentFolderPath", GetCreateFolderCommand().ParentFolderPath, GetParentFolderPath());
            if (!GetFolderName().Equals(GetCreateFolderCommand().FolderName)) b.AddItem(GetCreateFolderCommand(), "FolderName", GetCreateFolderCommand().FolderName, GetFolderName());
            // The recorded names match the command's property names, with one entry for each
            // differing value.
            if (GetFolderConflictOption() != GetCreateFolderCommand().FolderAlreadyExistsOption) b.AddItem(GetCreateFolderCommand(), "FolderAlreadyExistsOption", GetCreateFolderCommand().FolderAlreadyExistsOption, GetFolderConflictOption());
        }
        public override void Apply()
        {
            GetCreateFolderCommand().ParentFolderPath = GetParentFolderPath();
            GetCreateFolderCommand().FolderName = GetFolderName();
            GetCreateFolderCommand().FolderAlreadyExistsOption = GetFolderConflictOption();
        }
        public override Boolean RequiresConnection
        {
            get { return true; }
        }
        public override void SetServerSession(IServerConnection b)
        {
            // b must not be null, since IsAlive is read on it directly; the browser and the input
            // date mode are switched together so that the mode matches whether a browser exists.
            if (b.IsAlive)
            {
                fileBrowser = new global::ServerFileBrowser(b, true, null);
                parentFolderEditor.SetInputDateMode(true);
            }
            else
            {
                fileBrowser = null;
                parentFolderEditor.SetInputDateMode(false);
            }
        }
        private TypifiedText GetParentFolderPath()
        {
            return parentFolderEditor.TypifiedText;
        }
        private void SetParentFolderPath(TypifiedText b)
        {
            parentFolderEditor.SetValueWithColumns(b, GetFirstInput());
        }
        private TypifiedText GetFolderName()
        {
            return folderNameEditor.TypifiedText;
        }
        private void SetFolderName(TypifiedText b)
        {
            folderNameEditor.SetValueWithColumns(b, GetFirstInput());
        }
        private FolderConflictOption GetFolderConflictOption()
        {
            // Relies on conflictOptions listing the FolderConflictOption values in enum order, as
            // filled in the constructor.
            return (FolderConflictOption)conflictOptions.SelectedIndex;
        }
        private void SetFolderConflictOption(FolderConflictOption b)
        {
            conflictOptions.SelectedIndex = (Int32)b;
        }
    }
}
