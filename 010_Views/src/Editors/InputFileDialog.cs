#pragma warning disable 1591

namespace Editors {
    
    
    internal sealed partial class InputFileDialog : DialogWindowBase, System.Windows.Markup.IComponentConnector {
        
        private Morph.CSContracts.Actions.InputFileDefinition inputDefinition;
        private Morph.CSContracts.MetaDataset metaDataset;
        
        internal Morph.Controls.TypifiedFolderPathControl folderPathControl;
        
        internal CategoryTabStrip modeSelector;
        
        internal FolderModePanel folderPanel;
        
        internal FileListPanel fileListPanel;
        
        internal AsyncRunCheckBox includePathsCheckBox;
        
        internal System.Windows.Controls.Button okButton;
        
        internal System.Windows.Controls.Button cancelButton;
        
        private bool contentLoaded;
        private string fileNameFilter = string.Empty;
        private System.Collections.Generic.List<string> fileNamesBeforeFolderChange;
        
        public InputFileDialog() {
            this.InitializeComponent();
            this.modeSelector.stk(0);
            this.Loaded += new System.Windows.RoutedEventHandler(this.OnLoaded);
        }
        public Morph.CSContracts.Actions.InputFileDefinition GetInputDefinition() {
            return this.inputDefinition;
        }
        public void SetInputDefinition(Morph.CSContracts.Actions.InputFileDefinition definition) {
            this.inputDefinition = definition;
        }
        public Morph.CSContracts.MetaDataset GetMetaDataset() {
            return this.metaDataset;
        }
        private void SetMetaDataset(Morph.CSContracts.MetaDataset dataset) {
            this.metaDataset = dataset;
        }
        public string GetFileNameFilter() {
            return this.fileNameFilter;
        }
        public void SetFileNameFilter(string filter) {
            this.fileNameFilter = filter;
        }
        private void OnLoaded(object sender, System.Windows.RoutedEventArgs args) {
            Morph.CSContracts.Util.WpfUtil.RemoveWindowMinimizeButton(this);
            Morph.CSContracts.Util.WpfUtil.RemoveWindowMaximizeButton(this);
            this.LoadDefinition();
        }
        protected override void OnInitialized(System.EventArgs e) {
            base.OnInitialized(e);
            this.SizeToContent = System.Windows.SizeToContent.Manual;
            this.ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
        }
        private void UpdatePanelVisibility() {
            Morph.CSContracts.Util.WpfUtil.SetVisibility(this.GetMode() == Morph.CSContracts.InputFileDefinitionMode.Pattern, this.folderPanel);
            Morph.CSContracts.Util.WpfUtil.SetVisibility(this.GetMode() == Morph.CSContracts.InputFileDefinitionMode.Manual, this.fileListPanel);
        }
        private void LoadDefinition() {
            try {
                Morph.CSContracts.TypifiedPath src = this.GetInputDefinition().FolderPath.Clone();
                if ((src.Type == Morph.CSContracts.TypifiedPathType.File)) {
                    if ((string.IsNullOrEmpty(src.Value) == true)) {
                        if ((string.IsNullOrEmpty(AppHost.hea().FilePath) == false)) {
                            src.Value = Morph.CSContracts.Util.FileSystemUtil.SafeGetDirectoryPath(AppHost.hea().FilePath);
                        }
                        else {
                            src.Value = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
                        }
                    }
                }
                if ((this.GetMetaDataset() == null)) {
                    this.folderPathControl.DisallowFirstValue();
                }
                this.folderPathControl.SetTypfiedPathWithColumnNames(src, this.GetMetaDataset());
                this.folderPanel.adpm(this.folderPathControl.TypifiedPath);
                this.fileListPanel.xzl(this.folderPathControl.TypifiedPath);
                this.folderPanel.adpk(this.GetInputDefinition());
                this.fileListPanel.xzw(this.GetFileNameFilter());
                this.fileListPanel.xzq(this.GetInputDefinition());
                this.folderPanel.adpa(this.GetMetaDataset());
                this.fileListPanel.xzn(this.GetMetaDataset());
                this.SetMode(this.GetInputDefinition().Mode);
                this.SetIncludeFilePaths(this.GetInputDefinition().IncludeFilePaths);
                this.UpdatePanelVisibility();
                this.RefreshFileList();
                this.modeSelector.dje_zLYXFB287NHCWWYQ_ejd += new System.EventHandler(this.OnModeChanged);
                this.folderPathControl.ValueChanged += new System.EventHandler(this.OnFolderChanged);
                this.folderPathControl.TypeChanged += new System.EventHandler(this.OnFolderChanged);
            }
            catch (System.Exception ex) {
                abga(ex, null);
            }
        }
        private void RefreshFileList() {
            if ((this.GetMode() == Morph.CSContracts.InputFileDefinitionMode.Pattern)) {
                this.folderPanel.adpf();
                this.folderPanel.adpg();
            }
            else {
                this.fileListPanel.xzu();
            }
        }
        private void OnModeChanged(object sender, System.EventArgs args) {
            this.UpdatePanelVisibility();
            this.RefreshFileList();
        }
        private void OnFolderChanged(object sender, System.EventArgs args) {
            this.fileNamesBeforeFolderChange ??= new System.Collections.Generic.List<string>(this.GetInputDefinition().FileNames);
            this.GetInputDefinition().FileNames.Clear();
            this.RefreshFileList();
        }
        private bool ApplyChanges() {
            if ((this.folderPathControl.Validate(StringTable.bgw(1647256084), null) == false)) {
                return false;
            }
            this.GetInputDefinition().FolderPath = this.folderPathControl.TypifiedPath;
            this.GetInputDefinition().IncludeFilePaths = this.GetIncludeFilePaths();
            if ((this.GetMode() == Morph.CSContracts.InputFileDefinitionMode.Pattern)) {
                this.GetInputDefinition().Mode = Morph.CSContracts.InputFileDefinitionMode.Pattern;
                return this.folderPanel.adpn();
            }
            this.GetInputDefinition().Mode = Morph.CSContracts.InputFileDefinitionMode.Manual;
            return this.fileListPanel.yad();
        }
        private void OnOkClick(object sender, System.Windows.RoutedEventArgs args) {
            try {
                if ((this.ApplyChanges() == true)) {
                    this.DialogResult = true;
                }
            }
            catch (System.Exception ex) {
                abga(ex, null);
            }
        }
        public Morph.CSContracts.InputFileDefinitionMode GetMode() {
            if ((this.modeSelector.stj() == 0)) {
                return Morph.CSContracts.InputFileDefinitionMode.Pattern;
            }
            return Morph.CSContracts.InputFileDefinitionMode.Manual;
        }
        public void SetMode(Morph.CSContracts.InputFileDefinitionMode mode) {
            this.modeSelector.stk(mode == Morph.CSContracts.InputFileDefinitionMode.Pattern ? 0 : 1);
        }
        public bool GetIncludeFilePaths() {
            return this.includePathsCheckBox.IsChecked.Value;
        }
        public void SetIncludeFilePaths(bool include) {
            this.includePathsCheckBox.IsChecked = include;
        }
        public static bool Prompt(Morph.CSContracts.Actions.InputFileDefinition definition, Morph.CSContracts.MetaDataset dataset, string filter, System.Windows.Window owner) {
            InputFileDialog dialog = new InputFileDialog();
            dialog.SetInputDefinition(definition);
            dialog.SetMetaDataset(dataset);
            dialog.SetFileNameFilter(filter);
            dialog.Owner = owner;
            bool accepted = dialog.ShowDialog().Value;
            if ((accepted == false) && (dialog.fileNamesBeforeFolderChange != null)) {
                definition.FileNames.Clear();
                dialog.fileNamesBeforeFolderChange.ForEach(definition.FileNames.Add);
            }
            return accepted;
        }
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (this.contentLoaded) {
                return;
            }
            this.contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(StringTable.bgw(1647244896), System.UriKind.Relative);
            
            System.Windows.Application.LoadComponent(this, resourceLocater);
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
            switch (connectionId) {
            case 1:
                this.folderPathControl = ((Morph.Controls.TypifiedFolderPathControl)(target));
                return;
            case 2:
                this.modeSelector = ((CategoryTabStrip)(target));
                return;
            case 3:
                this.folderPanel = ((FolderModePanel)(target));
                return;
            case 4:
                this.fileListPanel = ((FileListPanel)(target));
                return;
            case 5:
                this.includePathsCheckBox = ((AsyncRunCheckBox)(target));
                return;
            case 6:
                this.okButton = ((System.Windows.Controls.Button)(target));
                
                this.okButton.Click += new System.Windows.RoutedEventHandler(this.OnOkClick);
                
                return;
            case 7:
                this.cancelButton = ((System.Windows.Controls.Button)(target));
                return;
            }
            this.contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
