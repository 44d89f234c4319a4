namespace App.Views {
    using Morph.CSContracts;
    using Morph.CSContracts.Commands;
    using Morph.CSContracts.Util;
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Ink;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    
    
    /// <summary>
    /// GoogleDriveCommandDownloadFile
    /// </summary>
    internal sealed class GoogleDriveDownloadFileView : CommandEditorBase3, System.Windows.Markup.IComponentConnector {
        
        internal dje_zPARPJK98BWR492ERX68LYUJMW7FG9S6DN3_ejd RemotePathControl;
        
        internal Morph.Controls.TypifiedFolderPathControl FolderPathControl;
        
        internal dje_zGX5FRQUA6ZL4NUL7KUDSY3M76MAQ_ejd FileExistsOptionCombo;
        
        private bool contentLoaded;
        
        public GoogleDriveDownloadFileView(Morph.CSContracts.Commands.GoogleDriveCommandDownloadFile command) : 
                base(command) {
            this.InitializeComponent();
            this.RemotePathControl.HideChoiceMode();
            this.RemotePathControl.ConfigureTextSuggestions(AppContext2.bws("Web.RemoteFilePath"), "GoogleDrive.RemoteFilePath.Help", new Func<string, string>(this.ExpandText));
            this.FileExistsOptionCombo.wdu<FileExistsOption>();
        }
        
        public Morph.CSContracts.Commands.GoogleDriveCommandDownloadFile GetCommand() {
            return ((Morph.CSContracts.Commands.GoogleDriveCommandDownloadFile)(this.eil()));
        }
        
        public override void LoadFromCommand() {
            this.SetRemoteFilePath(this.GetCommand().RemoteFilePath.Clone());
            this.SetLocalFolderPath(this.GetCommand().LocalFolderPath.Clone());
            this.SetFileExistsOption(this.GetCommand().FileExistsOption);
            this.__n51513a51dedc85a613042c51();
        }
        
        public override void __ndda7b0b1370c4647bce9069a(ChangeRecorder recorder) {
            if ((this.GetRemoteFilePath().Equals(this.GetCommand().RemoteFilePath) == false)) {
                recorder.cxd(this.GetCommand(), "GoogleDrive.RemoteFilePath", this.GetCommand().RemoteFilePath, this.GetRemoteFilePath());
            }
            if ((this.GetLocalFolderPath().Equals(this.GetCommand().LocalFolderPath) == false)) {
                recorder.cxd(this.GetCommand(), "ActionCommand.FolderPathAndFileName", this.GetCommand().LocalFolderPath, this.GetLocalFolderPath());
            }
            if ((this.GetFileExistsOption() != this.GetCommand().FileExistsOption)) {
                recorder.cxd(this.GetCommand(), "Action.FileExistsOption.Title", this.GetCommand().FileExistsOption, this.GetFileExistsOption());
            }
        }
        
        public override void ApplyToCommand() {
            this.GetCommand().RemoteFilePath = this.GetRemoteFilePath();
            this.GetCommand().LocalFolderPath = this.GetLocalFolderPath();
            this.GetCommand().FileExistsOption = this.GetFileExistsOption();
        }
        
        public override bool ValidateInput() {
            if ((this.RemotePathControl.ValidateInput("GoogleDrive.RemoteFilePath", null) == false)) {
                return false;
            }
            if ((this.FolderPathControl.Validate("Settings.LocalFolderPath", null) == false)) {
                return false;
            }
            return true;
        }
        
        public override void __n51513a51dedc85a613042c51() {
            this.RemotePathControl.SetTextSuggestionsEnabled(this.eip());
        }
        
        private string ExpandText(string text) {
            return this.eio(text, true, true);
        }
        
        private Morph.CSContracts.TypifiedText GetRemoteFilePath() {
            return this.RemotePathControl.TypifiedText;
        }
        
        private void SetRemoteFilePath(Morph.CSContracts.TypifiedText value) {
            this.RemotePathControl.BindWithMetaData(value, this.ein());
        }
        
        private Morph.CSContracts.TypifiedPath GetLocalFolderPath() {
            return this.FolderPathControl.TypifiedPath;
        }
        
        private void SetLocalFolderPath(Morph.CSContracts.TypifiedPath value) {
            this.FolderPathControl.SetTypfiedPathWithColumnNames(value, this.ein());
        }
        
        private Morph.CSContracts.FileExistsOption GetFileExistsOption() {
            return ((Morph.CSContracts.FileExistsOption)(this.FileExistsOptionCombo.SelectedIndex));
        }
        
        private void SetFileExistsOption(Morph.CSContracts.FileExistsOption value) {
            this.FileExistsOptionCombo.SelectedIndex = ((int)(value));
        }
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (this.contentLoaded) {
                return;
            }
            this.contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/Morph;component/panes/commands/googledrive_controls.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [DebuggerNonUserCodeAttribute()]
        internal System.Delegate CreateBindingDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        /// <summary>
        /// Connect
        /// </summary>
        [GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [DebuggerNonUserCodeAttribute()]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId) {
            case 1:
                this.RemotePathControl = ((dje_zPARPJK98BWR492ERX68LYUJMW7FG9S6DN3_ejd)(target));
                return;
            case 2:
                this.FolderPathControl = ((Morph.Controls.TypifiedFolderPathControl)(target));
                return;
            case 3:
                this.FileExistsOptionCombo = ((dje_zGX5FRQUA6ZL4NUL7KUDSY3M76MAQ_ejd)(target));
                return;
            }
            this.contentLoaded = true;
        }
    }
}
