namespace App.Views {
    
    
    internal sealed class FixedWidthColumnsEditor : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        internal ImageTextItem AddColumnButton;
        
        internal ImageTextItem RemoveColumnButton;
        
        internal ImageTextItem MoveColumnButton;
        
        internal ColumnsModel ColumnsModel;
        
        internal System.Windows.Controls.GridSplitter Splitter;
        
        internal ColumnsGrid ColumnsGrid;
        
        private bool _contentLoaded;
        
        public FixedWidthColumnsEditor() {
            this.InitializeComponent();
        }
        
        public Morph.CSContracts.Actions.FixedWidthColumnCollection GetColumns() {
            return this.ColumnsModel.qhf();
        }
        
        public void SetColumns(Morph.CSContracts.Actions.FixedWidthColumnCollection value) {
            this.ColumnsModel.qhg(value);
            ((System.Collections.ObjectModel.ObservableCollection<Morph.CSContracts.Actions.FixedWidthColumn>)(this.ColumnsModel.qhf())).CollectionChanged += this.OnColumnsChanged;
            this.ColumnsModel.qhf().PropertyChanged += this.OnColumnPropertyChanged;
            this.UpdateButtons();
        }
        
        public int GetRowIndex() {
            return this.ColumnsModel.qhh();
        }
        
        public void SetRowIndex(int value) {
            this.ColumnsModel.qhi(value);
        }

        private void OnColumnsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
            this.UpdateButtons();
        }
        
        private void OnColumnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            this.UpdateButtons();
        }
        
        private void dje_zRRAGKY4Z7U2WSEKDXVB9A_ejd(object sender, System.EventArgs e) {
            this.UpdateButtons();
        }
        
        public void RemoveColumn() {
            this.ColumnsModel.qhb();
            this.ColumnsGrid.snq();
            this.UpdateButtons();
        }
        
        public void AddColumn() {
            this.ColumnsModel.qhc();
            this.UpdateButtons();
        }
        
        private void UpdateButtons() {
            this.AddColumnButton.IsEnabled = this.ColumnsModel.qhn();
            this.RemoveColumnButton.IsEnabled = this.ColumnsModel.qho();
            this.MoveColumnButton.IsEnabled = this.ColumnsModel.qhp();
        }
        
        private void dje_zYFLUUFNS94HCXCA_ejd(object sender, System.Windows.RoutedEventArgs e) {
            this.ColumnsModel.qhk();
        }
        
        private void dje_zZLRUCRUCBYUCH9Q_ejd(object sender, System.Windows.RoutedEventArgs e) {
            this.ColumnsModel.qhl();
        }
        
        private void dje_z7YPKJ87ZGGPUZQZWM6W82_ejd(object sender, System.Windows.RoutedEventArgs e) {
            this.ColumnsModel.qhm();
        }
        
        public void ApplyDataset(string text, Morph.FSContracts.Dataset data) {
            try {
                this.UpdateLayout();
                this.ColumnsModel.qha(text);
                this.ColumnsGrid.sqc(data);
                for (int columnCounterFrom1 = 0; (columnCounterFrom1 
                            <= (this.ColumnsGrid.snu().Count - 1)); columnCounterFrom1 = (columnCounterFrom1 + 1)) {
                    if ((columnCounterFrom1 > (this.GetColumns().Count - 1))) {
                        int remainColumnCount = (this.ColumnsModel.qhd() - this.ColumnsModel.qhe());
                        if ((remainColumnCount > 0)) {
                            this.ColumnsGrid.snu()[columnCounterFrom1].Width = ((int)((remainColumnCount * 6.5)));
                        }
                    }
                    else {
                        this.ColumnsGrid.snu()[columnCounterFrom1].Width = ((int)((this.GetColumns()[columnCounterFrom1].Width * 6.5)));
                    }
                    if ((this.ColumnsGrid.snu()[columnCounterFrom1].Width < 25)) {
                        this.ColumnsGrid.snu()[columnCounterFrom1].Width = 25;
                    }
                    if ((this.ColumnsGrid.snu()[columnCounterFrom1].Width > 1000)) {
                        this.ColumnsGrid.snu()[columnCounterFrom1].Width = 1000;
                    }
                }
                this.ColumnsGrid.snp();
                this.UpdateButtons();
            }
            catch (System.Exception ex) {
                this.ShowError(string.Format(this.Localize("Ergebnisdaten sind nicht darstellbar ({0})."), ex.Message));
            }
        }
        
        public void ShowError(string statusText) {
            this.ColumnsModel.qgz(statusText);
            this.ColumnsGrid.snq();
            this.UpdateButtons();
        }
        
        protected string Localize(string text) {
            return (Morph.CSContracts.Localization.Localizer.Localize(this, text) ?? string.Empty);
        }
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/Morph;component/morph.editors/dje_zm2yh5lmn32jpqph6rts966akgp67dz4mywxmlns" +
                    "=https//github.com/dravero/sydelin_morph/xfixedformat_setzeiten_ejd.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate CreateEventDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.AddColumnButton = ((ImageTextItem)(target));
            return;
            case 2:
            this.RemoveColumnButton = ((ImageTextItem)(target));
            return;
            case 3:
            this.MoveColumnButton = ((ImageTextItem)(target));
            return;
            case 4:
            this.ColumnsModel = ((ColumnsModel)(target));
            return;
            case 5:
            this.Splitter = ((System.Windows.Controls.GridSplitter)(target));
            return;
            case 6:
            this.ColumnsGrid = ((ColumnsGrid)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}
