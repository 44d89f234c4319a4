namespace Workbench {


    /// <summary>
    /// LicenseManagementWindow
    /// </summary>
    internal sealed class LicenseManagementWindow : DialogWindow, System.Windows.Markup.IComponentConnector {
        
        
        #line 19 "..\..\..\Windows\LicenseManagementWindow.g.xaml"
        internal System.Windows.Controls.Grid RootGrid;
        
        #line default
        #line hidden
        
        
        #line 41 "..\..\..\Windows\LicenseManagementWindow.g.xaml"
        internal ConditionRowControl ContentPanel;
        
        #line default
        #line hidden
        
        
        #line 57 "..\..\..\Windows\LicenseManagementWindow.g.xaml"
        internal System.Windows.Controls.TextBox MachineIdTextBox;
        
        #line default
        #line hidden
        
        
        #line 75 "..\..\..\Windows\LicenseManagementWindow.g.xaml"
        internal System.Windows.Controls.RadioButton EvaluationRadioButton;
        
        #line default
        #line hidden
        
        
        #line 80 "..\..\..\Windows\LicenseManagementWindow.g.xaml"
        internal System.Windows.Controls.RadioButton LicenseKeyRadioButton;
        
        #line default
        #line hidden
        
        
        #line 104 "..\..\..\Windows\LicenseManagementWindow.g.xaml"
        internal LicenseKeyInput LicenseKeyInput;
        
        #line default
        #line hidden
        
        
        #line 108 "..\..\..\Windows\LicenseManagementWindow.g.xaml"
        internal ConditionRowControl StatusPanel;
        
        #line default
        #line hidden
        
        
        #line 111 "..\..\..\Windows\LicenseManagementWindow.g.xaml"
        internal System.Windows.Controls.GroupBox LicenseInfoGroup;
        
        #line default
        #line hidden
        
        
        #line 117 "..\..\..\Windows\LicenseManagementWindow.g.xaml"
        internal System.Windows.Controls.TextBlock CustomerNameText;
        
        #line default
        #line hidden
        
        
        #line 123 "..\..\..\Windows\LicenseManagementWindow.g.xaml"
        internal System.Windows.Controls.TextBlock ExpiryDateText;
        
        #line default
        #line hidden
        
        
        #line 134 "..\..\..\Windows\LicenseManagementWindow.g.xaml"
        internal ErrorMessageBlock ErrorText;
        
        #line default
        #line hidden
        
        private bool contentLoaded;

        private string lastLicenseKeyPath = string.Empty;

        /// <summary>
        /// Default Constructor
        /// </summary>
        public LicenseManagementWindow() {
            this.InitializeComponent();
            DragDataHelper.ApplyDialogStyle<System.Windows.Controls.Button>(RootGrid, "License Management", new string[0]);
            ErrorText.Initialize();
        }

        protected override void OnInitialized(System.EventArgs e) {
            base.OnInitialized(e);
            this.ResizeMode = System.Windows.ResizeMode.CanResizeWithGrip;
            this.SizeToContent = System.Windows.SizeToContent.Manual;
        }

        private void OnWindowLoaded(object e, System.Windows.RoutedEventArgs s) {
            Morph.CSContracts.Util.WpfUtil.RemoveWindowMinimizeButton(this);
            Morph.CSContracts.Util.WpfUtil.RemoveWindowMaximizeButton(this);
            if (string.IsNullOrEmpty(GetLicenseKeyPath())) {
                this.SetLicenseKeyPath(AppContext.GetSettings().LicenseKeyFilePath);
            }
            this.SetLicenseKeySelected(!string.IsNullOrEmpty(GetLicenseKeyPath()));
            this.RefreshLicenseInfo();
        }

        private void RefreshLicenseInfo() {
            this.MachineIdTextBox.Text = LicenseService.GetMachineId();
            if (this.IsLicenseKeySelected()) {
                Morph.CSContracts.Util.WpfUtil.SetVisibility(true, this.LicenseKeyInput, this.StatusPanel);
                if (!string.IsNullOrEmpty(GetLicenseKeyPath())) {
                    LicenseValidation v = LicenseValidation.Load(GetLicenseKeyPath());
                    if (v.HasError()) {
                        Morph.CSContracts.Util.WpfUtil.SetVisibility(false, this.LicenseInfoGroup);
                        Morph.CSContracts.Util.WpfUtil.SetVisibility(true, this.ErrorText);
                        Morph.CSContracts.Errors.Error a = v.GetError();
                        if (null != a) {
                            string s = string.Empty;
                            Morph.CSContracts.Errors.LicenseKeyError b = a as Morph.CSContracts.Errors.LicenseKeyError;
                            if (null != b) {
                                s = b.Details;
                            } else {
                                Morph.CSContracts.Errors.LicenseValidationError c = a as Morph.CSContracts.Errors.LicenseValidationError;
                                if (null != c) {
                                    s = c.Details;
                                }
                            }
                            string e = a.Message;
                            if (!string.IsNullOrEmpty(s)) {
                                e = e + (System.Environment.NewLine + s);
                            }
                            this.ErrorText.Text = e;
                        }
                    } else {
                        Morph.CSContracts.Util.WpfUtil.SetVisibility(true, this.LicenseInfoGroup);
                        Morph.CSContracts.Util.WpfUtil.SetVisibility(false, this.ErrorText);
                        Morph.Engine.Licensing.CustomerInfo r = v.GetCustomerInfo();
                        this.CustomerNameText.Text = r.Name;
                        System.Nullable<System.DateTime> q = v.GetExpiryDate();
                        if (q.HasValue) {
                            this.ExpiryDateText.Text = q.Value.ToShortDateString();
                        } else {
                            this.ExpiryDateText.Text = string.Empty;
                        }
                    }
                } else {
                    Morph.CSContracts.Util.WpfUtil.SetVisibility(false, this.LicenseInfoGroup, this.ErrorText);
                }
            } else {
                Morph.CSContracts.Util.WpfUtil.SetVisibility(false, this.LicenseInfoGroup, this.ErrorText, this.LicenseKeyInput, this.StatusPanel);
            }
            this.lastLicenseKeyPath = GetLicenseKeyPath();
        }

        private void OnCopyMachineIdClick(object e, System.Windows.RoutedEventArgs s) {
            ClipboardHelper.SetText(this.MachineIdTextBox.Text);
            AccessGuard.ShowMessage("Copied...");
        }

        private void OnLicenseKeyChecked(object e, System.Windows.RoutedEventArgs s) {
            this.RefreshLicenseInfo();
        }

        private void OnLicenseKeyLostFocus(object e, System.Windows.RoutedEventArgs s) {
            if (!Morph.CSContracts.Util.StringUtil.AreStringsEqualCaseInsensitive(GetLicenseKeyPath(), this.lastLicenseKeyPath)) {
                this.RefreshLicenseInfo();
            }
        }

        private void OnBrowseClick(object e, System.Windows.RoutedEventArgs s) {
            string s0 = FolderPicker.PickFile("Choose A License Key File", "Morph Server License Key Files (*.dat)|*.dat|All Files (*.*)|*.*", "LicenseKeyFile", null, true, this);
            if (!string.IsNullOrEmpty(s0)) {
                this.SetLicenseKeyPath(s0);
                if (!Morph.CSContracts.Util.StringUtil.AreStringsEqualCaseInsensitive(GetLicenseKeyPath(), this.lastLicenseKeyPath)) {
                    this.RefreshLicenseInfo();
                }
            }
        }

        private void OnOkClick(object e, System.Windows.RoutedEventArgs s) {
            if (this.IsLicenseKeySelected()) {
                if (!this.LicenseKeyInput.Validate("License Key File", false, null)) {
                    return;
                }
                if (!Morph.CSContracts.Util.StringUtil.AreStringsEqualCaseInsensitive(GetLicenseKeyPath(), AppContext.GetSettings().LicenseKeyFilePath)) {
                    LicenseService.SetLicenseKeyFilePath(GetLicenseKeyPath());
                    AppContext.GetSettingsStore().Save();
                    LicenseChangeNotifier.NotifyChanged();
                    if (LicenseService.IsLicensed()) {
                        AccessGuard.ShowInfo("License Key Saved." + (System.Environment.NewLine + LicenseService.GetLicenseSummary()), this);
                    } else {
                        AccessGuard.ShowMessage("License Key NOT Saved.", this);
                    }
                }
            } else {
                bool b = !string.IsNullOrEmpty(AppContext.GetSettings().LicenseKeyFilePath);
                LicenseService.ClearLicenseKey();
                AppContext.GetSettingsStore().Save();
                LicenseChangeNotifier.NotifyChanged();
                if (b) {
                    AccessGuard.ShowInfo("License Key Cleared", this);
                }
            }
            base.DialogResult = true;
        }

        private bool IsLicenseKeySelected() {
            return this.LicenseKeyRadioButton.IsChecked.Value;
        }

        private void SetLicenseKeySelected(bool e) {
            if (e) {
                this.LicenseKeyRadioButton.IsChecked = true;
            } else {
                this.EvaluationRadioButton.IsChecked = true;
            }
        }

        private string GetLicenseKeyPath() {
            return this.LicenseKeyInput.Text.Trim();
        }

        private void SetLicenseKeyPath(string e) {
            this.LicenseKeyInput.Text = e;
        }

        public static void Show(System.Windows.Window e) {
            Show(string.Empty, e);
        }

        public static void Show(string e, System.Windows.Window s) {
            LicenseManagementWindow i = new LicenseManagementWindow();
            i.SetLicenseKeyPath(e);
            if (null != s) {
                i.Owner = s;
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
            System.Uri resourceLocater = new System.Uri("/SOLROLORWebServiceClient;component/windows/licensemanagementwindow" +
                    ".xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\Windows\LicenseManagementWindow.g.xaml"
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
            this.RootGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 2:
            this.ContentPanel = ((ConditionRowControl)(target));
            return;
            case 3:
            this.MachineIdTextBox = ((System.Windows.Controls.TextBox)(target));
            return;
            case 4:
            this.EvaluationRadioButton = ((System.Windows.Controls.RadioButton)(target));
            
            #line 76 "..\..\..\Windows\LicenseManagementWindow.g.xaml"
            this.EvaluationRadioButton.Checked += new System.Windows.RoutedEventHandler((s, e) => { this.RefreshLicenseInfo(); });
            
            #line default
            #line hidden
            return;
            case 5:
            this.LicenseKeyRadioButton = ((System.Windows.Controls.RadioButton)(target));
            
            #line 81 "..\..\..\Windows\LicenseManagementWindow.g.xaml"
            this.LicenseKeyRadioButton.Checked += new System.Windows.RoutedEventHandler(this.OnLicenseKeyChecked);
            
            #line default
            #line hidden
            return;
            case 6:
            this.LicenseKeyInput = ((LicenseKeyInput)(target));
            return;
            case 7:
            this.StatusPanel = ((ConditionRowControl)(target));
            return;
            case 8:
            this.LicenseInfoGroup = ((System.Windows.Controls.GroupBox)(target));
            return;
            case 9:
            this.CustomerNameText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 10:
            this.ExpiryDateText = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 11:
            this.ErrorText = ((ErrorMessageBlock)(target));
            return;
            case 12:
            
            #line 148 "..\..\..\Windows\LicenseManagementWindow.g.xaml"
            ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.OnOkClick);
            
            #line default
            #line hidden
            return;
            }
            this.contentLoaded = true;
        }
    }
}
