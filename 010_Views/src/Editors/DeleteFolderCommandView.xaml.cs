/*
 * Edits a delete-folder command through a form with a remote-folder path box and a list of
 * not-found options. LoadFromCommand copies the command's values into the controls. RecordChanges
 * logs each field that differs from the command to a change tracker. ApplyToCommand writes the
 * control values back. RecordChanges has to run before ApplyToCommand, because once the values are
 * applied both comparisons find no difference. ValidateInput checks only the path box.
 */
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Attributes;
using Morph.CSContracts.Commands;
using Morph.CSContracts.Utilities;
using Morph.CSContracts.Catalog;

namespace Editors
{
    internal sealed partial class DeleteFolderCommandView : CommandViewBase
    {
        public DeleteFolderCommandView(DropboxCommandDeleteFolder command) : base(command)
        {
            InitializeComponent();
            
            FolderPathBox.ShowButtons();
            // The folder the user picks in the remote-folder dialog goes through ExpandText, with
            // both flags false, before the box receives it.
            FolderPathBox.SetOpenDropboxDirectoryDialogButton(Global.GetImageSource("Radio_36x36"), TextLanguageUtil.SelectRemoteFolder, folder => ExpandText(folder, false, false));
            
            // The list is filled from the enum, and the property below reads and writes the
            // selected index cast to and from the enum's numeric value.
            NotFoundOptionBox.AddItemsFromEnum<FolderNotFoundOption>();
        }

        public DropboxCommandDeleteFolder GetCommand() => (DropboxCommandDeleteFolder) base.Command;

        public override void LoadFromCommand()
        {
            // The box gets a clone, not the command's own path object, so edits are compared later
            // against the command's value.
            RemoteFolderPath = GetCommand().RemoteFolderPath.Clone();
            FolderNotFoundOption = GetCommand().FolderNotFoundOption;
            
            RefreshView();
        }

        public override void RecordChanges(ChangeTracker command)
        {
            if (!RemoteFolderPath.Equals(GetCommand().RemoteFolderPath))
            {
                // Store receives the command, the property name, the old value and the new value,
                // in that order.
                command.Store(GetCommand(), nameof(DropboxCommandDeleteFolder.RemoteFolderPath), GetCommand().RemoteFolderPath, RemoteFolderPath);
            }

            if (FolderNotFoundOption != GetCommand().FolderNotFoundOption)
            {
                command.Store(GetCommand(), nameof(DropboxCommandDeleteFolder.FolderNotFoundOption), GetCommand().FolderNotFoundOption, FolderNotFoundOption);
            }
        }

        public override void ApplyToCommand()
        {
            // After these assignments the command holds the box's current path object directly.
            GetCommand().RemoteFolderPath = RemoteFolderPath;
            GetCommand().FolderNotFoundOption = FolderNotFoundOption;
        }

        public override bool ValidateInput()
        {
            if (!FolderPathBox.IsValid(TextLanguageUtil.RemoteFolder, null))
            {
                return false;
            }
            
            return true;
        }

        public override void RefreshView()
        {
            FolderPathBox.UpdateParameters(GetParameters());
        }

        TypifiedText RemoteFolderPath
        {
            get => FolderPathBox.TypifiedText;
            // The new value is set together with CurrentTypifiedText.
            set => FolderPathBox.SetTypifiedText(value, CurrentTypifiedText);
        }
        
        FolderNotFoundOption FolderNotFoundOption
        {
            // With index 1 selected, this reads as the member whose numeric value is 1; with
            // nothing selected, the index is -1 and it is cast as it is.
            get => (FolderNotFoundOption) NotFoundOptionBox.SelectedIndex;
            set => NotFoundOptionBox.SelectedIndex = (int)value;
        }
    }
}
