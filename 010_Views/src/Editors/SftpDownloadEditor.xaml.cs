/*
 * Edits an SFTP download command: remote file path, local folder and what to do when the file
 * exists. The editor base drives it: __nee3b27a912c213347598cdaf loads the command into the
 * controls, __ndda43a8b10429abed1981e32 validates them, CollectChanges records each difference,
 * and ApplyValues writes the controls back. __n1e9482b0bf65bebde4183df2 sets the connector, and
 * the remote-file browse callback works only after it has been given a non-null connector.
 */
namespace Editors {
    internal sealed partial class SftpDownloadEditor : CommandEditorBase {
        private Morph.DataDrivers.FileTransfer.Service.SftpFilesBrowserClient sftpBrowser;
        public SftpDownloadEditor() {
            InitializeComponent();
            RemoteFileBox.wzd();
            // BrowseFileSftpAction is passed as the browse callback for the remote file box.
            RemoteFileBox.wys(CommandContext.dwt(ResourceLookup.aus(167716491)), ResourceLookup.aus(167716019), new System.Func<string, string>(BrowseFileSftpAction));
            ExistsOptionBox.xld<Morph.CSContracts.FileExistsOption>();
        }
        public Morph.CSContracts.Commands.FileTransferCommandSftpDownload GetCommand() {
            return (Morph.CSContracts.Commands.FileTransferCommandSftpDownload)jea();
        }
        /// <summary>
        /// Fills the controls from the Clone() results of the command's paths and from its
        /// file-exists option.
        /// </summary>
        public override void __nee3b27a912c213347598cdaf() {
            SetInputFolder(GetCommand().RemoteFilePath.Clone());
            SetToFolder(GetCommand().LocalFolderPath.Clone());
            SetFileExistsOption(GetCommand().FileExistsOption);
        }
        /// <summary>
        /// Must run before ApplyValues, because afterwards the command holds the control values and
        /// no differences would be found. Each entry gets the old command value, then the new
        /// control value.
        /// </summary>
        public override void CollectChanges(ChangeLog historyCommand) {
            if (!GetInputFolder().Equals(GetCommand().RemoteFilePath)) {
                historyCommand.fjs(GetCommand(), ResourceLookup.aus(167748134), GetCommand().RemoteFilePath, GetInputFolder());
            }
            if (!GetToFolder().Equals(GetCommand().LocalFolderPath)) {
                historyCommand.fjs(GetCommand(), ResourceLookup.aus(167748506), GetCommand().LocalFolderPath, GetToFolder());
            }
            if (GetFileExistsOption() != GetCommand().FileExistsOption) {
                historyCommand.fjs(GetCommand(), ResourceLookup.aus(167715822), GetCommand().FileExistsOption, GetFileExistsOption());
            }
        }
        public override void ApplyValues() {
            GetCommand().RemoteFilePath = GetInputFolder();
            GetCommand().LocalFolderPath = GetToFolder();
            GetCommand().FileExistsOption = GetFileExistsOption();
        }
        /// <summary>
        /// Checks the remote file first, then the local folder, returning false at the first
        /// failure.
        /// </summary>
        public override bool __ndda43a8b10429abed1981e32() {
            if (!RemoteFileBox.wyc(ResourceLookup.aus(167750604), null)) {
                return false;
            }
            if (!LocalFolderPicker.Validate(ResourceLookup.aus(167748492), null)) {
                return false;
            }
            return true;
        }
        /// <summary>
        /// The browser is cleared and wyt(false) is called first, so a null connector leaves
        /// browsing off; wyt(true) follows only once a client is built.
        /// </summary>
        public override void __n1e9482b0bf65bebde4183df2(Morph.CSContracts.DataConnectors.SshDataConnector con) {
            sftpBrowser = null;
            RemoteFileBox.wyt(false);
            if (con != null) {
                sftpBrowser = Morph.DataDrivers.FileTransfer.Service.FilesBrowserClientFactory.Build((Morph.CSContracts.FileTransferProtocol)0, con);
                RemoteFileBox.wyt(true);
            }
        }
        private Morph.CSContracts.TypifiedText GetInputFolder() {
            return RemoteFileBox.TypifiedText;
        }
        private void SetInputFolder(Morph.CSContracts.TypifiedText value) {
            RemoteFileBox.TypifiedText = value;
        }
        private Morph.CSContracts.TypifiedPath GetToFolder() {
            return LocalFolderPicker.TypifiedPath;
        }
        private void SetToFolder(Morph.CSContracts.TypifiedPath value) {
            LocalFolderPicker.TypifiedPath = value;
        }
        private Morph.CSContracts.FileExistsOption GetFileExistsOption() {
            // The combo index is cast to the enum, so the box's item order must match the enum's
            // values.
            return (Morph.CSContracts.FileExistsOption)ExistsOptionBox.SelectedIndex;
        }
        private void SetFileExistsOption(Morph.CSContracts.FileExistsOption value) {
            ExistsOptionBox.SelectedIndex = (int)value;
        }
        /// <summary>
        /// Returns the path picked in the remote picker, or null when no browser is set or opening
        /// the session or the picker throws.
        /// </summary>
        private string BrowseFileSftpAction(string currentPath) {
            try {
                if (sftpBrowser != null) {
                    // The wait cursor covers only the session opening and is cleared before the
                    // picker opens.
                    System.Windows.Input.Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
                    // The session stays open while the picker is shown and is disposed when it
                    // returns.
                    using (Morph.DataDrivers.FileTransfer.Models.FileBrowserSession session = sftpBrowser.OpenSession(System.Threading.CancellationToken.None)) {
                        SftpBrowserContext browserConfig = new SftpBrowserContext(sftpBrowser, session, true, null);
                        System.Windows.Input.Mouse.OverrideCursor = null;
                        return FilePicker.acgq(browserConfig, currentPath, null, null, null, false, true, false, string.Empty, System.Windows.Window.GetWindow(this));
                    }
                }
                return null;
            } catch (System.Exception ex) {
                // The cursor is reset here too, since an exception from OpenSession would skip the
                // reset above.
                System.Windows.Input.Mouse.OverrideCursor = null;
                MessageService.gvs(ResourceLookup.aus(167749775) + ex.Message, this);
                return null;
            }
        }
    }
}
