/*
 * Edits a rename-file server command: ShowProperties copies its old path, new name and two options
 * into the controls, GetPropertyChanges records each differing field as command, property name,
 * old value and new value, and Apply writes all four back. The option boxes convert between enum
 * and SelectedIndex by integer cast, so their filled order must match the enum values counted from
 * zero. Browsing for the old path needs a live session given through SetServerSession.
 */
using Morph;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.DataDrivers.MorphServer;
using Morph.FileBrowser;
using System.Windows;

namespace Views
{
    /// <remarks>
    /// Interaction logic for RenameFileEditor.xaml.
    /// </remarks>
    internal sealed partial class RenameFileEditor : PropertyEditorBase
    {
        /// <summary>
        /// Null until a live connection arrives; BrowseFile then returns an empty string instead of
        /// opening a dialog.
        /// </summary>
        private ServerBrowserSession session;

        public RenameFileEditor()
        {
            this.InitializeComponent();
            this.OldPathBox.EnableBrowsing();
            // Connects the old-path box's browse button to BrowseFile; the text is shown with the
            // button as its hint.
            this.OldPathBox.SetBrowseButton(
                Global.GetImageSource(
                @"Bitmaps/Commands/Filesystem/RenameFile_24.ico"), 
                "Old file path must be an existing file.", 
                this.BrowseFile);

            // The boxes are filled here, before ShowProperties sets their SelectedIndex values.
            this.NotFoundOptionBox.FillWithEnum<FileNotFoundOption>(null);
            this.ExistsOptionBox.FillWithEnum<FileExistsOption>(null);

        }

        public MorphServerCommandRenameFile GetRenameCommand()
        {
            return (MorphServerCommandRenameFile)this.GetCommand();
        }

        public override void ShowProperties()
        {
            this.SetOldFilePath(this.GetRenameCommand().OldFilePath.Clone());
            this.SetNewName(this.GetRenameCommand().NewName.Clone());
            this.SetFileNotFoundOption(this.GetRenameCommand().FileNotFoundOption);
            this.SetFileExistsOption(this.GetRenameCommand().FileExistsOption);
        }

        /// <summary>
        /// Text fields are compared with Equals and options with !=; only differing fields are
        /// added, and the command itself stays unchanged.
        /// </summary>
        public override void GetPropertyChanges(NamedItemCollection changes)
        {
            if (!this.GetOldFilePath().Equals(this.GetRenameCommand().OldFilePath))
            {
                changes.AddItem(
                    this.GetRenameCommand(),
                    nameof(MorphServerCommandRenameFile.OldFilePath),
                    this.GetRenameCommand().OldFilePath,
                    this.GetOldFilePath());
            }

            if (!this.GetNewName().Equals(this.GetRenameCommand().NewName))
            {
                changes.AddItem(
                    this.GetRenameCommand(),
                    nameof(MorphServerCommandRenameFile.NewName),
                    this.GetRenameCommand().NewName,
                    this.GetNewName());
            }

            if (this.GetFileNotFoundOption() != this.GetRenameCommand().FileNotFoundOption)
            {
                changes.AddItem(
                    this.GetRenameCommand(),
                    nameof(MorphServerCommandRenameFile.FileNotFoundOption),
                    this.GetRenameCommand().FileNotFoundOption,
                    this.GetFileNotFoundOption());
            }

            if (this.GetFileExistsOption() != this.GetRenameCommand().FileExistsOption)
            {
                changes.AddItem(
                    this.GetRenameCommand(),
                    nameof(MorphServerCommandRenameFile.FileExistsOption),
                    this.GetRenameCommand().FileExistsOption,
                    this.GetFileExistsOption());
            }
        }

        /// <summary>
        /// Writes all four fields unconditionally, whether or not GetPropertyChanges found a
        /// difference.
        /// </summary>
        public override void Apply()
        {
            this.GetRenameCommand().OldFilePath = this.GetOldFilePath();
            this.GetRenameCommand().NewName = this.GetNewName();
            this.GetRenameCommand().FileNotFoundOption = this.GetFileNotFoundOption();
            this.GetRenameCommand().FileExistsOption = this.GetFileExistsOption();
        }

        public override bool RequiresConnection => true;

        /// <summary>
        /// Each call replaces any earlier session; a dead connection clears it and disables
        /// browsing. A null connection throws on IsAlive.
        /// </summary>
        public override void SetServerSession(IServerConnection connection)
        {
            if (connection.IsAlive)
            {
                this.session = new ServerBrowserSession(connection, true, null);
                this.OldPathBox.SetBrowseEnabled(true);
            }
            else
            {
                this.session = null;
                this.OldPathBox.SetBrowseEnabled(false);
            }
        }

        private string BrowseFile(string path)
        {
            // Starts the dialog at the current path, owned by the window containing this editor,
            // and returns the dialog's result.
            return this.session != null ?
                    FileBrowserDialog.ShowDialog(
                        this.session, 
                        path, 
                        null,
                        null,
                        null,
                        false,
                        true,
                        false,
                        string.Empty,
                        Window.GetWindow(this)) :
                string.Empty;
        }

        private TypifiedText GetOldFilePath()
        {
            return this.OldPathBox.TypifiedText;
        }

        private void SetOldFilePath(TypifiedText text)
        {
            this.OldPathBox.SetTypifiedText(text, this.GetCommandContext());
        }

        private TypifiedText GetNewName()
        {
            return this.NewNameBox.TypifiedText;
        }

        private void SetNewName(TypifiedText text)
        {
            this.NewNameBox.SetTypifiedText(text, this.GetCommandContext());
        }

        private FileNotFoundOption GetFileNotFoundOption()
        {
            // With nothing selected, SelectedIndex is -1 and casts to an option value that is not
            // defined in the enum.
            return (FileNotFoundOption)this.NotFoundOptionBox.SelectedIndex;
        }

        private void SetFileNotFoundOption(FileNotFoundOption option)
        {
            this.NotFoundOptionBox.SelectedIndex = (int)option;
        }

        private FileExistsOption GetFileExistsOption()
        {
            return (FileExistsOption)this.ExistsOptionBox.SelectedIndex;
        }

        private void SetFileExistsOption(FileExistsOption option)
        {
            this.ExistsOptionBox.SelectedIndex = (int)option;
        }
    }
}
