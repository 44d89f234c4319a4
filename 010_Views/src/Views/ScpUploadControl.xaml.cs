/*
 * Edits an SCP upload command through a local file path control and a remote folder editor.
 * __n475c70667b7fc33995350606 loads the command's two paths into the controls, and
 * __nd28b75230fdab70da5257819 validates them. __ncadc2c3aefc7f4df13fa5b7b lists each path whose
 * control value no longer equals the command's, and __nc1d0c20cfc48dfc348b00001 assigns both
 * control values back. Each of them reaches the command through ScpUploadCommand, which casts the
 * object returned by faw.
 */
namespace Views {
    internal sealed partial class ScpUploadControl : CommandControl2 {
        
        public ScpUploadControl() {
            this.InitializeComponent();
            this.remoteFolderEditor.SelectParameterLabel();
        }
        
        public Morph.CSContracts.Commands.FileTransferCommandScpUpload ScpUploadCommand() {
            return ((Morph.CSContracts.Commands.FileTransferCommandScpUpload)(this.faw()));
        }
        
        public override void __n475c70667b7fc33995350606() {
            // The controls receive the results of Clone() instead of the command's own path
            // objects, and the change step compares them with Equals rather than by reference.
            this.SetLocalFilePath(this.ScpUploadCommand().LocalFilePath.Clone());
            this.SetRemoteFolderPath(this.ScpUploadCommand().RemoteFolderPath.Clone());
        }
        
        public override void __ncadc2c3aefc7f4df13fa5b7b(PropertyChangeList e) {
            if ((this.GetLocalFilePath().Equals(this.ScpUploadCommand().LocalFilePath) == false)) {
                e.agk(this.ScpUploadCommand(), ResourceStrings.Lookup(1419661638), this.ScpUploadCommand().LocalFilePath, this.GetLocalFilePath());
            }
            if ((this.GetRemoteFolderPath().Equals(this.ScpUploadCommand().RemoteFolderPath) == false)) {
                e.agk(this.ScpUploadCommand(), ResourceStrings.Lookup(1419665340), this.ScpUploadCommand().RemoteFolderPath, this.GetRemoteFolderPath());
            }
        }
        
        public override void __nc1d0c20cfc48dfc348b00001() {
            this.ScpUploadCommand().LocalFilePath = this.GetLocalFilePath();
            this.ScpUploadCommand().RemoteFolderPath = this.GetRemoteFolderPath();
        }
        
        public override bool __nd28b75230fdab70da5257819() {
            // Validation stops at the first failing control, so the remote folder is checked only
            // after the local path passes.
            if ((this.localFilePathControl.Validate(ResourceStrings.Lookup(1419658625), null) == false)) {
                return false;
            }
            if ((this.remoteFolderEditor.Validate(ResourceStrings.Lookup(1419661397), null) == false)) {
                return false;
            }
            return true;
        }
        
        private Morph.CSContracts.TypifiedPath GetLocalFilePath() {
            return this.localFilePathControl.TypifiedPath;
        }
        
        private void SetLocalFilePath(Morph.CSContracts.TypifiedPath e) {
            this.localFilePathControl.TypifiedPath = e;
        }
        
        private Morph.CSContracts.TypifiedText GetRemoteFolderPath() {
            return this.remoteFolderEditor.TypifiedText;
        }
        
        private void SetRemoteFolderPath(Morph.CSContracts.TypifiedText e) {
            this.remoteFolderEditor.TypifiedText = e;
        }
    }
}
