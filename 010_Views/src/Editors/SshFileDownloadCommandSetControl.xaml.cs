/*
 * Edits an SFTP download command's remote file path, local folder path and file-exists option.
 * ShowProperties loads the command's values into the controls. GetPropertyChanges reports each
 * value that differs from the command to a change tracker, and Apply writes the control values
 * back. Validate checks the two path controls in turn. SetDataConnector also tells the remote path
 * box whether a connector is set.
 */
using System;
using Microsoft.Win32;
using Morph.CSContracts;
using Morph.CSContracts.Boards.Table;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Util;


namespace Editors {
    /// <summary>
    /// SshFileDownloadCommandSetControl.xaml の相互作用ロジック
    /// </summary>
    internal sealed class SshFileDownloadCommandSetControl : DataConnectorEditorBase, System.Windows.Markup.IComponentConnector {
        internal TypifiedTextBox remotePathBox;
        internal Morph.Controls.TypifiedFolderPathControl localFolderControl;
        internal EnumComboBox2 fileExistsCombo;
        private bool contentLoaded;
        /// <summary>
        /// The remote path box can be configured only after InitializeComponent, because its field
        /// is assigned while the markup loads.
        /// </summary>
        public SshFileDownloadCommandSetControl() {
            this.InitializeComponent();
            this.remotePathBox.oeb();
            this.remotePathBox.odl(Morph.Global.GetImageSource(LocalizedStrings.mal(977522689)), LocalizedStrings.mal(977521561), new Func<string, System.Threading.Tasks.Task<string>>(this.mbm));
            this.fileExistsCombo.qrs<FileExistsOption>();
        }
        public FileTransferCommandSftpDownload GetCommand() {
            return (FileTransferCommandSftpDownload)this.mbe();
        }
        public override void ShowProperties() {
            // GetPropertyChanges later compares the controls against the command's own values, so
            // those values must stay as loaded until Apply.
            this.SetRemoteFilePath(this.GetCommand().RemoteFilePath.Clone());
            this.SetLocalFolderPath(this.GetCommand().LocalFolderPath.Clone());
            this.SetFileExistsOption(this.GetCommand().FileExistsOption);
        }
        /// <summary>
        /// Records only changed properties, each with the command, a property key, the old value
        /// and the new value. Equals compares the two path objects, and != compares the enum.
        /// </summary>
        public override void GetPropertyChanges(ChangeTracker d) {
            if (!this.GetRemoteFilePath().Equals(this.GetCommand().RemoteFilePath)) {
                d.jxg(this.GetCommand(), LocalizedStrings.mal(977465316), this.GetCommand().RemoteFilePath, this.GetRemoteFilePath());
            }
            if (!this.GetLocalFolderPath().Equals(this.GetCommand().LocalFolderPath)) {
                d.jxg(this.GetCommand(), LocalizedStrings.mal(977465056), this.GetCommand().LocalFolderPath, this.GetLocalFolderPath());
            }
            if (this.GetFileExistsOption() != this.GetCommand().FileExistsOption) {
                d.jxg(this.GetCommand(), LocalizedStrings.mal(977523822), this.GetCommand().FileExistsOption, this.GetFileExistsOption());
            }
        }
        public override void Apply() {
            this.GetCommand().RemoteFilePath = this.GetRemoteFilePath();
            this.GetCommand().LocalFolderPath = this.GetLocalFolderPath();
            this.GetCommand().FileExistsOption = this.GetFileExistsOption();
        }
        /// <summary>
        /// Stops at the first failing control, checking the remote path first.
        /// </summary>
        public override bool Validate() {
            if (!this.remotePathBox.ocm(LocalizedStrings.mal(977458194), null)) {
                return false;
            }
            if (!this.localFolderControl.Validate(LocalizedStrings.mal(977465050), null)) {
                return false;
            }
            return true;
        }
        public override void SetDataConnector(Morph.CSContracts.DataConnectors.SshDataConnector d) {
            base.SetDataConnector(d);
            // Passes true to the remote path box only when a connector was given; null passes
            // false.
            this.remotePathBox.odm(d != null);
        }
        #region Properties
        private TypifiedText GetRemoteFilePath() {
            return this.remotePathBox.TypifiedText;
        }
        private void SetRemoteFilePath(TypifiedText d) {
            this.remotePathBox.odw(d, this.mbg());
        }
        private TypifiedPath GetLocalFolderPath() {
            return this.localFolderControl.TypifiedPath;
        }
        private void SetLocalFolderPath(TypifiedPath d) {
            this.localFolderControl.SetTypfiedPathWithColumnNames(d, this.mbg());
        }
        /// <summary>
        /// The combo index is cast straight to FileExistsOption, so the combo's order must match
        /// the enum values: index 0 is the enum value 0. SetFileExistsOption uses the reverse cast.
        /// </summary>
        private FileExistsOption GetFileExistsOption() {
            return (FileExistsOption)this.fileExistsCombo.SelectedIndex;
        }
        private void SetFileExistsOption(FileExistsOption d) {
            this.fileExistsCombo.SelectedIndex = (int)d;
        }
        #endregion
        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            #pragma warning disable 436
            if (this.contentLoaded) {
                return;
            }
            this.contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(LocalizedStrings.mal(977457747), System.UriKind.Relative);

            #line 1 "..\..\..\Morph.CS\Controls\SshFileDownloadCommandSetControl.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);

            #line default
            #line hidden
            #pragma warning restore 436
        }

        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate CreateEventHandler(System.Type d, string e) {
            return System.Delegate.CreateDelegate(d, this, e);
        }
        
        [global::System.Diagnostics.DebuggerNonUserCode()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int d, object e) {
            #pragma warning disable 436
            // Stores each named control in its field; none of these elements gets event handlers.
            switch (d) {
            case 1:
            this.remotePathBox = ((TypifiedTextBox)(e));
            return;
            case 2:
            this.localFolderControl = ((Morph.Controls.TypifiedFolderPathControl)(e));
            return;
            case 3:
            this.fileExistsCombo = ((EnumComboBox2)(e));
            return;
            }
            this.contentLoaded = true;
            #pragma warning restore 436
        }
    }
}
