/*
 * A property page for an SFTP delete-file command, editing the remote path and the behavior when
 * the file is missing. ShowProperties copies the command's values into the editors,
 * GetPropertyChanges records each difference with its old and new value, and Apply writes the
 * editor values back. One option of the path box is switched on only while a data connector is
 * set.
 */
using System;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;

namespace Views
{
    internal sealed partial class SftpDeleteFilePage : PropertyPageBase
    {
        public SftpDeleteFilePage()
        {
            InitializeComponent();
            RemoteFilePathBox.xxs();
            RemoteFilePathBox.xxb(Morph.Global.GetImageSource(LocalizedText.htr(-1438940998)), LocalizedText.htr(-1438941047), new Func<string, Task<string>>(ipv));
            FileNotFoundOptionBox.antz<FileNotFoundOption>(null);
        }

        public FileTransferCommandSftpDeleteFile Command()
        {
            return (FileTransferCommandSftpDeleteFile)ipn();
        }

        public override void ShowProperties()
        {
            // The path is cloned, so edits in the box leave the command's own object untouched
            // until Apply; the comparison in GetPropertyChanges depends on this.
            SetRemoteFilePath(Command().RemoteFilePath.Clone());
            SetFileNotFoundOption(Command().FileNotFoundOption);
        }

        public override void GetPropertyChanges(ChangeCollector changes)
        {
            // Uses value equality on the editor text against the command's current path.
            if (!GetRemoteFilePath().Equals(Command().RemoteFilePath))
                changes.jeu(Command(), LocalizedText.htr(-1438995702), Command().RemoteFilePath, GetRemoteFilePath());
            if (GetFileNotFoundOption() != Command().FileNotFoundOption)
                changes.jeu(Command(), LocalizedText.htr(-1438995611), Command().FileNotFoundOption, GetFileNotFoundOption());
        }

        public override void Apply()
        {
            Command().RemoteFilePath = GetRemoteFilePath();
            Command().FileNotFoundOption = GetFileNotFoundOption();
        }

        public override void SetDataConnector(SshDataConnector theDataConnector)
        {
            base.SetDataConnector(theDataConnector);
            // The path box option follows the connector: null turns it off, any connector turns it
            // on.
            RemoteFilePathBox.xxd(theDataConnector != null);
        }

        private TypifiedText GetRemoteFilePath()
        {
            return RemoteFilePathBox.TypifiedText;
        }

        private void SetRemoteFilePath(TypifiedText value)
        {
            RemoteFilePathBox.xxn(value, ipp());
        }

        private FileNotFoundOption GetFileNotFoundOption()
        {
            // The selected index is cast straight to the enum, so the items must follow the enum's
            // numeric order from zero; with no selection, -1 becomes (FileNotFoundOption)-1.
            return (FileNotFoundOption)FileNotFoundOptionBox.SelectedIndex;
        }

        private void SetFileNotFoundOption(FileNotFoundOption value)
        {
            FileNotFoundOptionBox.SelectedIndex = (int)value;
        }
    }
}
