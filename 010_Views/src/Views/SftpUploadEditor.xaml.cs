/*
 * Editor page for an SFTP upload command's local file path, remote folder and action taken when
 * the file already exists. It follows the TransferPageBase cycle: LoadFromCommand fills the
 * controls and RecordChanges logs each field that differs from the command. ApplyToCommand writes
 * the values back, and ValidateControls checks both path boxes. SetConnector builds a browser
 * client from the SSH connector. That client enables the remote path box and its browse button,
 * which opens a session and a file browser dialog.
 */
using System;
using System.Threading;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.DataDrivers.FileTransfer.Models;
using Morph.DataDrivers.FileTransfer.Service;

namespace Views
{
    internal sealed partial class SftpUploadEditor : TransferPageBase
    {
        /// <summary>
        /// Null without a connector, in which case the browse callback returns null.
        /// </summary>
        private SftpFilesBrowserClient browserClient;

        public SftpUploadEditor()
        {
            InitializeComponent();
            remotePathBox.SelectParameterLabel();
            // The callback gets the current path text and returns the chosen path, or null when
            // there is no client or an error occurs.
            remotePathBox.SetAdornment(AppServices.GetImage(StringTable.Lookup(1419665111)), StringTable.Lookup(1419665319), new Func<string, string>(currentPath =>
            {
                try
                {
                    if (browserClient != null)
                    {
                        // The wait cursor covers opening the session and is cleared before the
                        // dialog opens; the catch also clears it if opening fails.
                        Mouse.OverrideCursor = Cursors.Wait;
                        // The session is disposed only after the dialog returns, so browsing
                        // happens within it.
                        using (FileBrowserSession session = browserClient.OpenSession(CancellationToken.None))
                        {
                            SftpFileBrowser browser = new SftpFileBrowser(browserClient, session, true, null);
                            Mouse.OverrideCursor = null;
                            return FileBrowserDialog.ShowFileBrowser(browser, currentPath, null, null, null, false, false, false, string.Empty, null);
                        }
                    }
                    return null;
                }
                catch (Exception ex)
                {
                    Mouse.OverrideCursor = null;
                    // The error is shown as a looked-up prefix plus the exception text, and the
                    // path box value is left to the null result.
                    MessageService.ShowError(StringTable.Lookup(1419658864) + ex.Message, null);
                    return null;
                }
            }));
            // GetExistsAction and SetExistsAction cast between SelectedIndex and the enum, so the
            // items must load in enum value order.
            existsActionBox.LoadEnumItems<FileExistsAction>();
        }

        public FileTransferCommandSftpUpload GetCommand()
        {
            return (FileTransferCommandSftpUpload)GetCommandBase();
        }

        public override void LoadFromCommand()
        {
            SetLocalPath(GetCommand().LocalFilePath.Clone());
            SetRemoteFolder(GetCommand().RemoteFolderPath.Clone());
            SetExistsAction(GetCommand().FileExistsAction);
        }

        public override void RecordChanges(ChangeRecorder changes)
        {
            // Each field is compared with Equals and recorded with its label, old value and new
            // value only if it differs.
            if (!GetLocalPath().Equals(GetCommand().LocalFilePath))
            {
                changes.AddChange(GetCommand(), StringTable.Lookup(1419661638), GetCommand().LocalFilePath, GetLocalPath());
            }
            if (!GetRemoteFolder().Equals(GetCommand().RemoteFolderPath))
            {
                changes.AddChange(GetCommand(), StringTable.Lookup(1419665340), GetCommand().RemoteFolderPath, GetRemoteFolder());
            }
            if (GetExistsAction() != GetCommand().FileExistsAction)
            {
                changes.AddChange(GetCommand(), StringTable.Lookup(1419665189), GetCommand().FileExistsAction, GetExistsAction());
            }
        }

        public override void ApplyToCommand()
        {
            // Assigns without comparing; RecordChanges must run first, because afterwards the
            // controls and command hold equal values and no change would be logged.
            GetCommand().LocalFilePath = GetLocalPath();
            GetCommand().RemoteFolderPath = GetRemoteFolder();
            GetCommand().FileExistsAction = GetExistsAction();
        }

        public override bool ValidateControls()
        {
            // Stops at the first box that fails, so only one problem is reported at a time.
            if (!localPathBox.Validate(StringTable.Lookup(1419658625), null))
            {
                return false;
            }
            if (!remotePathBox.Validate(StringTable.Lookup(1419661397), null))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// A null connector clears the client and disables the remote path text box; otherwise an
        /// SFTP client is built and the box is enabled.
        /// </summary>
        public override void SetConnector(SshDataConnector connector)
        {
            if (connector != null)
            {
                browserClient = FilesBrowserClientFactory.Build(FileTransferProtocol.Sftp, connector);
                remotePathBox.SetTextBoxState(true);
                return;
            }
            browserClient = null;
            remotePathBox.SetTextBoxState(false);
        }

        private TypifiedPath GetLocalPath()
        {
            return localPathBox.TypifiedPath;
        }

        private void SetLocalPath(TypifiedPath path)
        {
            localPathBox.TypifiedPath = path;
        }

        private TypifiedText GetRemoteFolder()
        {
            return remotePathBox.TypifiedText;
        }

        private void SetRemoteFolder(TypifiedText folder)
        {
            remotePathBox.TypifiedText = folder;
        }

        private FileExistsAction GetExistsAction()
        {
            // The index is the enum's underlying value, for example index 1 gives the member whose
            // value is 1.
            return (FileExistsAction)existsActionBox.SelectedIndex;
        }

        private void SetExistsAction(FileExistsAction action)
        {
            existsActionBox.SelectedIndex = (int)action;
        }
    }
}
