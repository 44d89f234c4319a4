namespace Views {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Ink;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Media3D;
    using System.Windows.Media.TextFormatting;
    using System.Windows.Shapes;
    
    
    internal sealed partial class CellValueView : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        private Morph.FSContracts.Cell cell;
        private Morph.FSContracts.ColumnFormat columnFormat;
        private Morph.DatasetCellType? cellType;
        internal System.Windows.Controls.Border outerBorder;
        internal System.Windows.Controls.TextBlock typeLabel;
        internal System.Windows.Controls.Border valueBorder;
        internal System.Windows.Controls.TextBlock valueText;
        internal System.Windows.Shapes.Rectangle separatorLine;
        internal System.Windows.Controls.TextBlock secondaryText;
        private bool contentLoaded;
        
        public CellValueView() {
            InitializeComponent();
        }
        
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e) {
            base.OnMouseLeftButtonDown(e);
            if (e.ClickCount == 2) {
                MessageDialogs.ShowInformation(ResourceStrings.ResolveString(548571698), this);
            }
        }
        
        private void OnSecondaryTextRightClick(object sender, MouseButtonEventArgs e) {
            ContextMenu menu = (ContextMenu)base.FindResource(ResourceStrings.ResolveString(548571558));
            if (menu != null) {
                menu.IsOpen = true;
            }
        }
        
        private void OnCopyValueClick(object sender, RoutedEventArgs e) {
            CopyValue();
        }
        
        private void OnCopySecondaryClick(object sender, RoutedEventArgs e) {
            CopySecondaryText();
        }
        
        private void CopyValue() {
            CopyText(this.valueText.Text);
        }
        
        private void CopySecondaryText() {
            CopyText(this.secondaryText.Text);
        }
        
        private void CopyText(string text) {
            try {
                Morph.Wpf.Common.Utils.WinFormsUtil.CopyToClipboard(text, 10, 10);
            } catch (Exception ex) {
                MessageDialogs.ShowError(string.Format(ResourceStrings.ResolveString(548571470), ex.Message), this);
            }
        }
        
        private void UpdateVisibility() {
            if (this.cell != null) {
                Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(true, new UIElement[] { this.typeLabel, this.valueText });
                Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(!string.IsNullOrEmpty(this.secondaryText.Text), new UIElement[] { this.separatorLine, this.secondaryText });
                return;
            }
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(false, new UIElement[] { this.typeLabel, this.valueText, this.separatorLine, this.secondaryText });
        }
        
        /// <summary>
        /// The item a cell type box (an EnumComboBox of DatasetCellType) shows for the type: its description; none
        /// for no type.
        /// </summary>
        public static object GetCellTypeItem(Morph.DatasetCellType? cellType) {
            return cellType.HasValue ? Morph.CSContracts.Util.EnumUtil.GetEnumDescription(cellType.Value) : null;
        }
        
        public static Morph.DatasetCellType? GetCellType(Morph.FSContracts.Cell cell) {
            if (cell != null) {
                if (cell.IsNothing) {
                    return Morph.DatasetCellType.Empty;
                }
                if (cell.IsBoolean) {
                    return Morph.DatasetCellType.Boolean;
                }
                if (cell.IsNumber) {
                    return Morph.DatasetCellType.Number;
                }
                if (cell.IsError) {
                    return Morph.DatasetCellType.Error;
                }
                return Morph.DatasetCellType.Text;
            }
            return null;
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        public void InitializeComponent() {
            if (this.contentLoaded) {
                return;
            }
            this.contentLoaded = true;
            System.Uri resourceLocater = new System.Uri(ResourceStrings.ResolveString(548571324), System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "10.0.14.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            ((System.Windows.Controls.MenuItem)(target)).Click += this.OnCopyValueClick;
            return;
            case 2:
            ((System.Windows.Controls.MenuItem)(target)).Click += this.OnCopySecondaryClick;
            return;
            case 3:
            this.outerBorder = ((System.Windows.Controls.Border)(target));
            return;
            case 4:
            this.typeLabel = ((System.Windows.Controls.TextBlock)(target));
            return;
            case 5:
            this.valueBorder = ((System.Windows.Controls.Border)(target));
            return;
            case 6:
            this.valueText = ((System.Windows.Controls.TextBlock)(target));
            this.valueText.MouseRightButtonUp += new System.Windows.Input.MouseButtonEventHandler((sender, e) => {
                     ContextMenu cm = (ContextMenu)base.FindResource(ResourceStrings.ResolveString(548571573));
                     if (cm != null) {
                         cm.IsOpen = true;
                     }
                 });
            return;
            case 7:
            this.separatorLine = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 8:
            this.secondaryText = ((System.Windows.Controls.TextBlock)(target));
            this.secondaryText.MouseRightButtonUp += this.OnSecondaryTextRightClick;
            return;
            }
            this.contentLoaded = true;
        }
    }
}
