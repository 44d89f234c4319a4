/*
 * Edits a command that deletes one file on a server, with a path box and a FileNotFoundOption
 * choice. It uses the same Load, ReportChanges, Save and IsValid sequence as the other command
 * editors. LoadFileBrowserSelection decides from the session whether browsing is possible, storing
 * a BrowserSession that the path box's callback later uses to open FileBrowserDialog.
 */
namespace Editors
{
    using Morph.CSContracts;
    using Morph.CSContracts.Commands;

    internal sealed partial class ServerDeleteFilePage : EditorBase
    {
        /// <summary>
        /// Stays null until LoadFileBrowserSelection finds cwj() true, and is reset to null
        /// whenever it does not.
        /// </summary>
        private BrowserSession morphServerSelectors = null;

        public ServerDeleteFilePage()
        {
            this.InitializeComponent();

            this.serverFilePathBox.yqy();

            // The callback InitializeFileDialogForExcelFiles returns an empty string while no
            // BrowserSession is stored.
            this.serverFilePathBox.yqh(
                AppIcons.heu(StringTable.bgw(1647308473)), StringTable.bgw(1647304838), InitializeFileDialogForExcelFiles);

            this.fileNotFoundOptionBox.ppg<FileNotFoundOption>();
        }

        public MorphServerCommandDeleteFile GetCommand()
        {
            return (MorphServerCommandDeleteFile)this.exm();
        }

        public override void LoadFromCommand(bool firstTime)
        {
            // The path is cloned, as in the other editors, before going into the box;
            // ReportChanges compares it back through Equals.
            this.SetServerFilePath(this.GetCommand().ServerFilePath.Clone());
            this.SetFileNotFoundOption(this.GetCommand().FileNotFoundOption);
        }

        /// <summary>
        /// Reports only the fields that differ, each with the command, a string-table name, the old
        /// value and the new value.
        /// </summary>
        public override void ReportChanges(ButtonState executeSetPropertyCommand)
        {
            if (!this.GetServerFilePath().Equals(this.GetCommand().ServerFilePath))
            {
                executeSetPropertyCommand.cxn(this.GetCommand(), StringTable.bgw(1647304881), this.GetCommand().ServerFilePath, this.GetServerFilePath());
            }

            if (this.GetFileNotFoundOption() != this.GetCommand().FileNotFoundOption)
            {
                executeSetPropertyCommand.cxn(this.GetCommand(), StringTable.bgw(1647253034), this.GetCommand().FileNotFoundOption, this.GetFileNotFoundOption());
            }
        }

        public override void SaveToCommand()
        {
            this.GetCommand().ServerFilePath = this.GetServerFilePath();            
            this.GetCommand().FileNotFoundOption = this.GetFileNotFoundOption();
        }

        /// <summary>
        /// Only the path is validated; the option box always yields some enum value from its index.
        /// </summary>
        public override bool IsValid()
        {
            if (!this.serverFilePathBox.ypj(StringTable.bgw(1647263344), null))
            {
                return false;
            }

            return true;
        }

        public override bool IsSingleFileCommand()
        {
            return true;
        }

        public override void LoadFileBrowserSelection(MorphSession session)
        {
            if (session.cwj())
            {
                // Builds the browser session from three values read from the session, plus true
                // and null.
                this.morphServerSelectors = new BrowserSession(
                    session.cvy(),
                    session.cwa(),
                    session.cwc(),
                    true,
                    null);

                // yqj receives true only on this branch, where a BrowserSession now exists for the
                // callback.
                this.serverFilePathBox.yqj(true);
            }
            else
            {
                this.morphServerSelectors = null;
                this.serverFilePathBox.yqj(false);
            }
        }

        private string InitializeFileDialogForExcelFiles(string startWithFilePath)
        {
            // Without a browser session, the callback returns string.Empty instead of showing a
            // dialog.
            if (this.morphServerSelectors != null)
            {
                // The current path is passed in as the starting location, and the dialog's result
                // is returned to the path box.
                return FileBrowserDialog.ShowDialog(this.morphServerSelectors, startWithFilePath, null, null, null, false, true, false, string.Empty, null);
            }
            else
            {
                return string.Empty;
            }
        }

        private TypifiedText GetServerFilePath()
        {
            return this.serverFilePathBox.TypifiedText;
        }

        private void SetServerFilePath(TypifiedText value)
        {
            this.serverFilePathBox.yqt(value, this.exo());
        }

        private FileNotFoundOption GetFileNotFoundOption()
        {
            // Casts the combo index straight to the enum, so the box's item order must match
            // FileNotFoundOption's numeric values.
            return (FileNotFoundOption)this.fileNotFoundOptionBox.SelectedIndex;
        }

        private void SetFileNotFoundOption(FileNotFoundOption value)
        {
            this.fileNotFoundOptionBox.SelectedIndex = (int)value;
        }
    }
}
