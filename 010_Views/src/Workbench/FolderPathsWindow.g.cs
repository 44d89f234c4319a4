namespace Workbench {


    /// <summary>
    /// FolderPathsWindow
    /// </summary>
    internal sealed class FolderPathsWindow : DialogWindow, System.Windows.Markup.IComponentConnector {
        
        
        #line 54 "..\..\..\Windows\FolderPathsWindow.g.xaml"
        internal System.Windows.Controls.TabControl TabsControl;
        
        #line default
        #line hidden
        
        
        #line 56 "..\..\..\Windows\FolderPathsWindow.g.xaml"
        internal System.Windows.Controls.TabItem FirstTab;
        
        #line default
        #line hidden
        
        
        #line 60 "..\..\..\Windows\FolderPathsWindow.g.xaml"
        internal System.Windows.Controls.TextBox FirstTabText;
        
        #line default
        #line hidden
        
        
        #line 67 "..\..\..\Windows\FolderPathsWindow.g.xaml"
        internal System.Windows.Controls.TabItem SecondTab;
        
        #line default
        #line hidden
        
        
        #line 71 "..\..\..\Windows\FolderPathsWindow.g.xaml"
        internal System.Windows.Controls.TextBox SecondTabText;
        
        #line default
        #line hidden
        
        
        #line 76 "..\..\..\Windows\FolderPathsWindow.g.xaml"
        internal System.Windows.Controls.Button AcceptButton;
        
        #line default
        #line hidden
        
        
        #line 80 "..\..\..\Windows\FolderPathsWindow.g.xaml"
        internal System.Windows.Controls.Button CancelButton;
        
        #line default
        #line hidden
        
        private bool definitionsPathAvailable;

        private bool logFilesPathAvailable;

        private bool contentLoaded;

        /// <summary>
        /// Default Constructor
        /// </summary>
        public FolderPathsWindow() {
            this.InitializeComponent();
            this.Loaded += new System.Windows.RoutedEventHandler(OnLoaded);
        }

        protected override void OnInitialized(System.EventArgs e) {
            base.OnInitialized(e);
            this.ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
            this.SizeToContent = System.Windows.SizeToContent.Manual;
        }

        private void OnLoaded(object e, System.EventArgs s) {
            Morph.CSContracts.Util.WpfUtil.RemoveWindowMinimizeButton(this);
            this.LoadDefinitionsPath();
            this.LoadLogFilesPath();
            this.UpdateAcceptButton();
        }

        private void OnTabSelectionChanged(object e, System.Windows.Controls.SelectionChangedEventArgs s) {
            this.UpdateAcceptButton();
        }

        private void LoadDefinitionsPath() {
            try {
                this.FirstTabText.Text = Hl7Settings.GetDefinitionsDirectory();
                this.definitionsPathAvailable = true;
            } catch (System.Exception e) {
                ChangeApplier.LogError(e, "Failed to read the HL7 v2 Definition Files Directory Path while initializing the " +
                        "Settings dialog.");
                this.FirstTabText.Text = "[Unavailable: " + e.Message;
                this.definitionsPathAvailable = false;
            }
        }

        private void LoadLogFilesPath() {
            try {
                this.SecondTabText.Text = ChangeApplier.GetLogFilesDirectory();
                this.logFilesPathAvailable = true;
            } catch (System.Exception e) {
                ChangeApplier.LogError(e, "Failed to read the Log Files Directory while initializing the Settings dialog" +
                        ".");
                this.SecondTabText.Text = "[Unavailable: " + e.Message;
                this.logFilesPathAvailable = false;
            }
        }

        private void UpdateAcceptButton() {
            this.AcceptButton.IsEnabled = !string.IsNullOrEmpty(this.GetSelectedPath());
        }

        private string GetSelectedPath() {
            if (this.TabsControl.SelectedItem == this.FirstTab) {
                if (!this.definitionsPathAvailable) {
                    return string.Empty;
                }
                return this.FirstTabText.Text;
            }
            if (!this.logFilesPathAvailable) {
                return string.Empty;
            }
            return this.SecondTabText.Text;
        }

        private void OnAcceptClick(object e, System.Windows.RoutedEventArgs s) {
            if (!string.IsNullOrEmpty(this.GetSelectedPath())) {
                ClipboardHelper.SetText(this.GetSelectedPath());
                AccessGuard.ShowMessage("Copied...", this);
            }
            base.DialogResult = true;
        }

        public static void Show(System.Windows.Window e) {
            FolderPathsWindow i = new FolderPathsWindow();
            if (null != e) {
                i.Owner = e;
            }
            i.ShowDialog();
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (this.contentLoaded) {
                return;
            }
            this.contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/SOLROLORWebServiceClient;component/windows/folderpathswindow" +
                    ".xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\Windows\FolderPathsWindow.g.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal System.Delegate CreateEventDelegate(System.Type e, string s) {
            return System.Delegate.CreateDelegate(e, this, s);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.TabsControl = ((System.Windows.Controls.TabControl)(target));
            
            #line 57 "..\..\..\Windows\FolderPathsWindow.g.xaml"
            this.TabsControl.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.OnTabSelectionChanged);
            
            #line default
            #line hidden
            return;
            case 2:
            this.FirstTab = ((System.Windows.Controls.TabItem)(target));
            return;
            case 3:
            this.FirstTabText = ((System.Windows.Controls.TextBox)(target));
            return;
            case 4:
            this.SecondTab = ((System.Windows.Controls.TabItem)(target));
            return;
            case 5:
            this.SecondTabText = ((System.Windows.Controls.TextBox)(target));
            return;
            case 6:
            this.AcceptButton = ((System.Windows.Controls.Button)(target));
            
            #line 78 "..\..\..\Windows\FolderPathsWindow.g.xaml"
            this.AcceptButton.Click += new System.Windows.RoutedEventHandler(this.OnAcceptClick);
            
            #line default
            #line hidden
            return;
            case 7:
            this.CancelButton = ((System.Windows.Controls.Button)(target));
            return;
            }
            this.contentLoaded = true;
        }
    }
}
