#pragma warning disable 1591

namespace Editors {
    
    
    internal sealed partial class CellProfilerWindow : System.Windows.Window, System.Windows.Markup.IComponentConnector {
        
        internal ActionScroller contentScroller;
        
        internal System.Windows.Controls.TextBlock valueTextBlock;
        
        internal System.Windows.Controls.ItemsControl propertiesList;
        
        private bool contentLoaded;
        
        public CellProfilerWindow(Morph.FSContracts.Cell cell, Morph.FSContracts.ColumnFormat format) {
            this.InitializeComponent();
            this.RestoreWindowPlacement();
            this.ShowCell(cell, format);
        }
        protected override void OnClosed(System.EventArgs e) {
            this.SaveWindowPlacement();
            base.OnClosed(e);
        }
        public void ShowCell(Morph.FSContracts.Cell cell, Morph.FSContracts.ColumnFormat format) {
            if ((cell != null)) {
                string cellStr = cell.ToString();
                this.valueTextBlock.Text = cellStr;
                System.Collections.Generic.List<System.Tuple<string, string>> itemSource = new System.Collections.Generic.List<System.Tuple<string, string>>();
                if (cell.IsText) {
                    itemSource.Add(new System.Tuple<string, string>(this.Localize(StringTable.bgw(1647302942)), StringTable.bgw(1647271367)));
                    itemSource.Add(new System.Tuple<string, string>(this.Localize(StringTable.bgw(1647248733)), cellStr.Length.ToString()));
                    string withoutBegin = cellStr.TrimStart(new char[0]);
                    int beginSpaces = (cellStr.Length - withoutBegin.Length);
                    itemSource.Add(new System.Tuple<string, string>(this.Localize(StringTable.bgw(1647248744)), beginSpaces.ToString()));
                    int endSpaces = (withoutBegin.Length - withoutBegin.TrimEnd(new char[0]).Length);
                    itemSource.Add(new System.Tuple<string, string>(this.Localize(StringTable.bgw(1647248755)), endSpaces.ToString()));
                }
                else if (cell.IsNumber) {
                    decimal cellVal = ((Morph.FSContracts.Cell.Number)(cell)).Item;
                    itemSource.Add(new System.Tuple<string, string>(this.Localize(StringTable.bgw(1647302942)), StringTable.bgw(1647248773)));
                    itemSource.Add(new System.Tuple<string, string>(this.Localize(StringTable.bgw(1647248784)), Morph.CSContracts.Util.NumberUtil.CountDecimalPlaces(cellVal).ToString()));
                    if ((format != Morph.FSContracts.ColumnFormat.CExt)) {
                        itemSource.Add(new System.Tuple<string, string>(this.Localize(StringTable.bgw(1647248801)), Morph.CSContracts.Util.ContractsUtil.GetCellText(cell, format, null)));
                    }
                }
                else {
                    if (cell.IsBoolean) {
                        itemSource.Add(new System.Tuple<string, string>(this.Localize(StringTable.bgw(1647302942)), StringTable.bgw(1647248843)));
                    }
                    else {
                        if (cell.IsError) {
                            itemSource.Add(new System.Tuple<string, string>(this.Localize(StringTable.bgw(1647302942)), StringTable.bgw(1647293745)));
                        }
                        else {
                            if (cell.IsNothing) {
                                itemSource.Add(new System.Tuple<string, string>(this.Localize(StringTable.bgw(1647302942)), StringTable.bgw(1647248837)));
                            }
                        }
                    }
                }
                this.propertiesList.ItemsSource = itemSource;
            }
            else {
                this.valueTextBlock.Text = this.Localize(StringTable.bgw(1647248852));
                this.propertiesList.ItemsSource = null;
            }
            this.contentScroller.ScrollToHome();
        }
        private void RestoreWindowPlacement() {
            Morph.CSContracts.Configuration.ConfigurationUtil.ReadWindowLocationAndSize(this, AppHost.hcm().CellProfilerWindowLocationAndSize, true);
        }
        private void SaveWindowPlacement() {
            Morph.CSContracts.Configuration.ConfigurationUtil.SaveWindowLocationAndSize(this, AppHost.hcm().CellProfilerWindowLocationAndSize);
        }
        private string Localize(string text) {
            return Morph.CSContracts.Localization.Localizer.Localize(this, text);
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
            System.Uri resourceLocater = new System.Uri(StringTable.bgw(1647248893), System.UriKind.Relative);
            
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal System.Delegate CreateHandler(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId) {
            case 1:
                this.contentScroller = ((ActionScroller)(target));
                return;
            case 2:
                this.valueTextBlock = ((System.Windows.Controls.TextBlock)(target));
                return;
            case 3:
                this.propertiesList = ((System.Windows.Controls.ItemsControl)(target));
                return;
            }
            this.contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
