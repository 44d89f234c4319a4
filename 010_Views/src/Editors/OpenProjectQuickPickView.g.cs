namespace Editors {
    internal sealed class FileMenuPanel : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {

        internal FileMenuView View;

        private bool _contentLoaded;

        public FileMenuPanel() {
            InitializeComponent();
            View.dje_zUWS97F92TPV6WVA_ejd = GetContextMenu();
            View.xlv(Morph.CSContracts.Localization.Localizer.Localize(StringTable.bgw(1647154424)));
        }

        public void Refresh() {
            View.xly(AppHost.hcw().dqj());
        }

        public ViewState2 GetSelection() {
            return View.xlz();
        }

        public void SetSelection(ViewState2 state) {
            View.xma(state);
        }

        public bool IsActive() {
            return View.xlw();
        }

        private void OnUserControlLoaded(object sender, System.EventArgs e) {
            if (Morph.CSContracts.Util.WpfUtil.IsDesignMode()) {
                return;
            }
            if (IsActive()) {
                Refresh();
            }
            AppHost.hcw().dqy(new System.EventHandler(OnFileListChanged));
            AppHost.hde().imb(new System.EventHandler(OnPinnedListChanged));
        }

        private void OnUserControlUnloaded(object sender, System.Windows.RoutedEventArgs e) {
            if (Morph.CSContracts.Util.WpfUtil.IsDesignMode()) {
                return;
            }
            AppHost.hcw().dqz(new System.EventHandler(OnFileListChanged));
            AppHost.hde().imc(new System.EventHandler(OnPinnedListChanged));
        }

        private void OnFileListChanged(object sender, System.EventArgs e) {
            Refresh();
        }

        private void OnPinnedListChanged(object sender, System.EventArgs e) {
            Refresh();
        }

        private System.Windows.Controls.ContextMenu GetContextMenu() {
            return (System.Windows.Controls.ContextMenu)this.FindResource(StringTable.bgw(1647276236));
        }

        private void OnContextMenuOpened(object sender, System.Windows.RoutedEventArgs e) {
            FileNode node = (FileNode)((System.Windows.Controls.ContextMenu)sender).DataContext;
            System.Windows.Controls.MenuItem pinItem = (System.Windows.Controls.MenuItem)System.Windows.LogicalTreeHelper.FindLogicalNode(GetContextMenu(), StringTable.bgw(1647154438));
            System.Windows.Controls.MenuItem unpinItem = (System.Windows.Controls.MenuItem)System.Windows.LogicalTreeHelper.FindLogicalNode(GetContextMenu(), StringTable.bgw(1647154478));
            bool isPinned = AppHost.hde().ilx(node.FullPath);
            Morph.CSContracts.Util.WpfUtil.SetVisibility(!isPinned, new System.Windows.UIElement[] { pinItem });
            Morph.CSContracts.Util.WpfUtil.SetVisibility(isPinned, new System.Windows.UIElement[] { unpinItem });
        }

        private void OnOpenInViewClick(object sender, System.Windows.RoutedEventArgs e) {
            View.xmj(View.xmi(GetContextMenu().PlacementTarget));
        }

        private void OnOpenClick(object sender, System.Windows.RoutedEventArgs e) {
            AppHost.hec(View.xmi(GetContextMenu().PlacementTarget), null);
        }

        private void OnShowInExplorerClick(object sender, System.Windows.RoutedEventArgs e) {
            try {
                Morph.CSContracts.Util.FileSystemUtil.ExploreFile(View.xmi(GetContextMenu().PlacementTarget));
            } catch (System.Exception ex) {
                AppHost.het(ex, null);
            }
        }

        private void OnPinClick(object sender, System.Windows.RoutedEventArgs e) {
            AppHost.hde().ilv(View.xmi(GetContextMenu().PlacementTarget));
        }

        private void OnRemoveClick(object sender, System.Windows.RoutedEventArgs e) {
            AppHost.hcw().dqn(View.xmi(GetContextMenu().PlacementTarget));
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(StringTable.bgw(1647154505), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            ((FileMenuPanel)(target)).Loaded += new System.Windows.RoutedEventHandler(this.OnUserControlLoaded);
            ((FileMenuPanel)(target)).Unloaded += new System.Windows.RoutedEventHandler(this.OnUserControlUnloaded);
            return;
            case 2:
            ((System.Windows.Controls.ContextMenu)(target)).Opened += new System.Windows.RoutedEventHandler(this.OnContextMenuOpened);
            return;
            case 3:
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.OnOpenInViewClick);
            return;
            case 4:
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.OnOpenClick);
            return;
            case 5:
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.OnShowInExplorerClick);
            return;
            case 6:
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.OnPinClick);
            return;
            case 7:
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler((object sender, System.Windows.RoutedEventArgs e) => {
                AppHost.hde().ilw(View.xmi(GetContextMenu().PlacementTarget));
            });
            return;
            case 8:
            ((System.Windows.Controls.MenuItem)(target)).Click += new System.Windows.RoutedEventHandler(this.OnRemoveClick);
            return;
            case 9:
            this.View = ((FileMenuView)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}
