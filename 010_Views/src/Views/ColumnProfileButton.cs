namespace Views {
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Shapes;
    using System.Windows.Automation;
    
    
    /// <summary>
    /// ColumnProfileButton
    /// </summary>
    internal sealed class ColumnProfileButton : System.Windows.Controls.UserControl {
        private static readonly System.Windows.Media.Brush textBrush;
        
        private static readonly System.Windows.Media.Brush numberBrush;
        
        private static readonly System.Windows.Media.Brush errorBrush;
        
        private static readonly System.Windows.Media.Brush nullBrush;
        
        private readonly System.Windows.Controls.Label countLabel;
        
        private readonly System.Windows.Shapes.Rectangle barRectangle;
        
        private string shortCaption = string.Empty;
        
        private string longCaption = string.Empty;
        
        private int count;
        
        private System.Windows.Media.Brush barBrush;
        
        private Morph.FSContracts.ColumnProfile profile;
        
        /// <summary>
        /// ColumnProfileButton Constructor
        /// </summary>
        public ColumnProfileButton() {
            if (Morph.Wpf.Common.Utils.WpfUtil.IsDesignMode()) {
                return;
            }
            System.Windows.Controls.Grid systemMessagePopupGrid;
            systemMessagePopupGrid = new System.Windows.Controls.Grid();
            this.Width = 42;
            Morph.Wpf.Common.Utils.WpfUtil.AddGridRows(systemMessagePopupGrid, new System.Windows.GridLength(6, System.Windows.GridUnitType.Pixel), new System.Windows.GridLength(1, System.Windows.GridUnitType.Star), new System.Windows.GridLength(6, System.Windows.GridUnitType.Pixel));
            this.countLabel = new System.Windows.Controls.Label();
            this.countLabel.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            this.countLabel.Padding = new System.Windows.Thickness(0);
            Morph.Wpf.Common.Utils.WpfUtil.AddToGrid(this.countLabel, systemMessagePopupGrid, 0, 1, 1, 1);
            this.barRectangle = new System.Windows.Shapes.Rectangle();
            this.barRectangle.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
            this.barRectangle.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
            this.barRectangle.Margin = new System.Windows.Thickness(0, 0, 0, 2);
            Morph.Wpf.Common.Utils.WpfUtil.AddToGrid(this.barRectangle, systemMessagePopupGrid, 0, 2, 1, 1);
            base.Content = systemMessagePopupGrid;
        }
        
        /// <summary>
        /// OnMouseEnter
        /// </summary>
        protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e) {
            this.UpdateCaption();
            base.OnMouseEnter(e);
        }
        
        /// <summary>
        /// OnMouseLeave
        /// </summary>
        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e) {
            this.UpdateCaption();
            base.OnMouseLeave(e);
        }
        
        private void UpdateCaption() {
            string p;
            if (this.IsMouseOver) {
                p = FormatCount(this.count);
            }
            else {
                p = this.shortCaption;
            }
            this.countLabel.Content = p;
        }
        
        /// <summary>
        /// The <see cref="T:Morph.FSContracts.ColumnProfile"/> of the column that this button displays information about
        /// </summary>
        public Morph.FSContracts.ColumnProfile GetProfile() {
            return profile;
        }
        
        /// <summary>
        /// SetProfile
        /// </summary>
        public void SetProfile(Morph.FSContracts.ColumnProfile value) {
            profile = value;
            if ((profile == null)) {
                this.count = 0;
            }
            this.UpdateDisplay();
        }
        
        private void UpdateDisplay() {
            this.ToolTip = ((this.count > 0) ? (this.longCaption + ResourceStrings.ResolveString(548543202) + this.count) : (null));
            this.barRectangle.Fill = ((this.count > 0) ? (this.barBrush) : (System.Windows.Media.Brushes.Transparent));
            this.countLabel.Foreground = ((this.count > 0) ? ((System.Windows.Media.Brush)(this.FindResource(ResourceStrings.ResolveString(548664223)))) : ((System.Windows.Media.Brush)(this.FindResource(ResourceStrings.ResolveString(548637001)))));
            this.UpdateCaption();
            this.IsEnabled = ((profile != null) 
                        && (this.count > 0));
        }
        
        /// <summary>
        /// ClearProfile
        /// </summary>
        public void ClearProfile() {
            this.SetProfile(null);
        }
        
        /// <summary>
        /// ShowTextCounts
        /// </summary>
        public void ShowTextCounts() {
            this.shortCaption = "Text";
            this.longCaption = "Text";
            this.barBrush = GetTextBrush();
            this.count = ((this.GetProfile() == null) ? (0) : (this.GetProfile().TextCount));
            this.UpdateDisplay();
        }
        
        /// <summary>
        /// ShowErrorCounts
        /// </summary>
        public void ShowErrorCounts() {
            this.shortCaption = "Error";
            this.longCaption = "Error";
            this.barBrush = GetErrorBrush();
            this.count = ((this.GetProfile() == null) ? (0) : (this.GetProfile().ErrorCount));
            this.UpdateDisplay();
        }
        
        /// <summary>
        /// ShowNullCounts
        /// </summary>
        public void ShowNullCounts() {
            this.shortCaption = "Empty";
            this.longCaption = "Empty";
            this.barBrush = GetNullBrush();
            this.count = ((this.GetProfile() == null) ? (0) : (this.GetProfile().NullCount));
            this.UpdateDisplay();
        }
        
        /// <summary>
        /// ShowNumberCounts
        /// </summary>
        public void ShowNumberCounts() {
            this.shortCaption = "Num";
            this.longCaption = "Number";
            this.barBrush = GetNumberBrush();
            this.count = ((this.GetProfile() == null) ? (0) : (this.GetProfile().NumCount));
            this.UpdateDisplay();
        }
        
        /// <summary>
        /// FormatCount
        /// </summary>
        public static string FormatCount(int value) {
            if ((value < 100000)) {
                return value.ToString();
            }
            if (Morph.CSContracts.Util.NumberUtil.IsBetween<int>(value, 100000, 1000000, true, true)) {
                return value.ToString(ResourceStrings.ResolveString(548499101), System.Globalization.CultureInfo.InvariantCulture);
            }
            return value.ToString(ResourceStrings.ResolveString(548499089), System.Globalization.CultureInfo.InvariantCulture);
        }
        
        /// <summary>
        /// GetTextBrush
        /// </summary>
        public static System.Windows.Media.Brush GetTextBrush() {
            return textBrush;
        }
        
        /// <summary>
        /// GetNumberBrush
        /// </summary>
        public static System.Windows.Media.Brush GetNumberBrush() {
            return numberBrush;
        }
        
        /// <summary>
        /// GetErrorBrush
        /// </summary>
        public static System.Windows.Media.Brush GetErrorBrush() {
            return errorBrush;
        }
        
        /// <summary>
        /// GetNullBrush
        /// </summary>
        public static System.Windows.Media.Brush GetNullBrush() {
            return nullBrush;
        }
    }
}
