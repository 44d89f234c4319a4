#pragma warning disable CS1591
#pragma warning disable CS0219
#pragma warning disable CS1701

namespace App.Views {
    using System;
    using Morph.CSContracts.Util;
    using Morph.Controls;
    using Morph.CSContracts;
    
    
    /// <summary>
    /// FileCopyMove
    /// </summary>
    internal sealed class FileCopyMoveEditor : FileCommandEditorBase, System.Windows.Markup.IComponentConnector {
        
        internal CopyMoveModeSelector modeSelector;
        
        internal Morph.Controls.TypifiedFilePathControl sourcePathControl;
        
        internal Morph.Controls.TypifiedFolderPathControl destinationPathControl;
        
        internal OptionComboBox notFoundCombo;
        
        internal OptionComboBox existsCombo;
        
        private bool contentLoaded;
        
        public FileCopyMoveEditor(Morph.CSContracts.Commands.FileCommandCopyMoveFile cmd) : 
                base(cmd) {
            InitializeComponent();
            notFoundCombo.LoadEnumItems<FileNotFoundOption>();
            existsCombo.LoadEnumItems<FileExistsOptionWithRename>();
        }
        
        public Morph.CSContracts.Commands.FileCommandCopyMoveFile GetCommand() {
            return ((Morph.CSContracts.Commands.FileCommandCopyMoveFile)(GetBaseCommand()));
        }
        
        public override void LoadValues() {
            DisplayMode = GetCommand().Mode;
            DisplayFilePath = GetCommand().FilePath.Clone();
            DisplayDestinationPath = GetCommand().DestinationPath.Clone();
            DisplayFileNotFoundOption = GetCommand().FileNotFoundOption;
            DisplayFileExistsOption = GetCommand().FileExistsOption;
        }
        
        public override void CollectChanges(ChangeLog e) {
            if ((DisplayMode.Equals(GetCommand().Mode) == false)) {
                e.ModifiedProperty(GetCommand(), StringLookup.Get(1634176921), GetCommand().Mode, DisplayMode);
            }
            
            if ((DisplayFilePath.Equals(GetCommand().FilePath) == false)) {
                e.ModifiedProperty(GetCommand(), StringLookup.Get(1634187302), GetCommand().FilePath, DisplayFilePath);
            }
            
            if ((DisplayDestinationPath.Equals(GetCommand().DestinationPath) == false)) {
                e.ModifiedProperty(GetCommand(), StringLookup.Get(1634149972), GetCommand().DestinationPath, DisplayDestinationPath);
            }
            
            if ((DisplayFileNotFoundOption.Equals(GetCommand().FileNotFoundOption) == false)) {
                e.ModifiedProperty(GetCommand(), StringLookup.Get(1634152210), GetCommand().FileNotFoundOption, DisplayFileNotFoundOption);
            }
            
            if ((DisplayFileExistsOption.Equals(GetCommand().FileExistsOption) == false)) {
                e.ModifiedProperty(GetCommand(), StringLookup.Get(1634188395), GetCommand().FileExistsOption, DisplayFileExistsOption);
            }
        }
        
        public override void ApplyValues() {
            GetCommand().Mode = DisplayMode;
            GetCommand().FilePath = DisplayFilePath;
            GetCommand().DestinationPath = DisplayDestinationPath;
            GetCommand().FileNotFoundOption = DisplayFileNotFoundOption;
            GetCommand().FileExistsOption = DisplayFileExistsOption;
        }
        
        public override bool ValidateInputs() {
            if ((sourcePathControl.Validate(StringLookup.Get(1634143165), null) == false)) {
                return false;
            }
            
            if ((destinationPathControl.Validate(StringLookup.Get(1634150078), null) == false)) {
                return false;
            }
            
            return true;
        }
        
        public override bool ValidateRelativePath() {
            return sourcePathControl.ValidateRelativePath();
        }
        
        private FileCopyMoveMode DisplayMode {
            get {
                return ((FileCopyMoveMode)(modeSelector.GetSelectedIndex()));
            }
            set {
                modeSelector.SetSelectedIndex((int)(value));
            }
        }
        
        private TypifiedPath DisplayFilePath {
            get {
                return sourcePathControl.TypifiedPath;
            }
            set {
                sourcePathControl.SetTypfiedPathWithColumnNames(value, GetColumnNames());
            }
        }
        
        private TypifiedPath DisplayDestinationPath {
            get {
                return destinationPathControl.TypifiedPath;
            }
            set {
                destinationPathControl.SetTypfiedPathWithColumnNames(value, GetColumnNames());
            }
        }
        
        private FileNotFoundOption DisplayFileNotFoundOption {
            get {
                return ((FileNotFoundOption)(notFoundCombo.SelectedIndex));
            }
            set {
                notFoundCombo.SelectedIndex = ((int)(value));
            }
        }
        
        private FileExistsOptionWithRename DisplayFileExistsOption {
            get {
                return ((FileExistsOptionWithRename)(existsCombo.SelectedIndex));
            }
            set {
                existsCombo.SelectedIndex = ((int)(value));
            }
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (contentLoaded) {
                return;
            }
            contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/Morph;component/views/analysisview/fileexpressionbuilders/filecopymove.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\..\Views\AnalysisView\FileExpressionBuilders\FileCopyMove.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate CreateHandler(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.modeSelector = ((CopyMoveModeSelector)(target));
            return;
            case 2:
            this.sourcePathControl = ((Morph.Controls.TypifiedFilePathControl)(target));
            return;
            case 3:
            this.destinationPathControl = ((Morph.Controls.TypifiedFolderPathControl)(target));
            return;
            case 4:
            this.notFoundCombo = ((OptionComboBox)(target));
            return;
            case 5:
            this.existsCombo = ((OptionComboBox)(target));
            return;
            }
            this.contentLoaded = true;
        }
    }
}
