namespace Views {
    
    
    /// <summary>
    /// PageSetupDialog
    /// </summary>
    internal sealed partial class PageSetupDialog : DialogWindow {
        
        private Morph.CSContracts.Reporting.PageSetup pageSetup;
        
        public PageSetupDialog() {
            this.InitializeComponent();
            // The page gives these boxes no options; they take the enums' members in order, as their selected index is cast to the enum.
            this.orientationSelector.LoadEnumItems<Morph.CSContracts.PageOrientation>();
            this.marginSelector.LoadEnumItems<Morph.CSContracts.PageMarin>();
            this.Loaded += new System.Windows.RoutedEventHandler(this.OnLoaded);
        }
        
        protected override void OnInitialized(System.EventArgs e) {
            base.OnInitialized(e);
            // Height follows the content while the width stays as set, so the dialog grows to fit
            // its selectors.
            this.SizeToContent = System.Windows.SizeToContent.Height;
        }
        
        private void OnLoaded(object sender, System.EventArgs e) {
            // Done on Loaded rather than in the constructor because the window's buttons can be
            // altered only once it has a native handle.
            Morph.CSContracts.Util.WpfUtil.RemoveWindowMinimizeButton(this);
            Morph.CSContracts.Util.WpfUtil.RemoveWindowMaximizeButton(this);
        }
        
        private void LoadSettings() {
            this.sizeComboBox.Initialize<Morph.CSContracts.PageSize>(this.pageSetup.Size);
            // Orientation and margin are mapped by list position, so the radio button order must
            // match the enum values.
            this.orientationSelector.SelectedIndex = ((int)(this.pageSetup.Orientation));
            this.marginSelector.SelectedIndex = ((int)(this.pageSetup.Margin));
        }
        
        private void SaveSettings() {
            this.pageSetup.Size = this.sizeComboBox.SelectedEnumValue<Morph.CSContracts.PageSize>();
            this.pageSetup.Orientation = ((Morph.CSContracts.PageOrientation)(this.orientationSelector.SelectedIndex));
            this.pageSetup.Margin = ((Morph.CSContracts.PageMarin)(this.marginSelector.SelectedIndex));
        }
        
        private void OnOkButtonClick(object sender, System.Windows.RoutedEventArgs e) {
            // Settings are written into the given object only on OK; Cancel leaves it untouched.
            this.SaveSettings();
            this.DialogResult = true;
        }
        
        public Morph.CSContracts.Reporting.PageSetup GetPageSetup() {
            return this.pageSetup;
        }
        
        public void SetPageSetup(Morph.CSContracts.Reporting.PageSetup setup) {
            // The setup object is edited in place, so the caller's instance receives the new
            // values.
            this.pageSetup = setup;
            this.LoadSettings();
        }
        
        /// <summary>
        /// 이전에 설정한 상태로 다이얼로그를 띄우며, 이전 상태를 넘겨준 객체의 상태를 변경하는 정적 함수
        /// </summary>
        /// <param name="setup">
        /// 현재의 페이지 설정 정보
        /// </param>
        /// <returns>
        /// 다이얼로그를 보여주어 페이지 설정에 성공했다면 true, 실패했다면 false 반환
        /// </returns>
        public static bool ShowPageSetupDialog(Morph.CSContracts.Reporting.PageSetup setup) {
            var dialog = new PageSetupDialog();
            dialog.SetPageSetup(setup);
            // ShowDialog returns true only after OK; closing by Cancel or the close box yields
            // false.
            return dialog.ShowDialog().Value;
        }
    }
}
