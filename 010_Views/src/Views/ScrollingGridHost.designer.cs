namespace Views {
    using System;
    
    
    /// <summary>
    /// ScrollingGridHost
    /// </summary>
    internal class ScrollingGridHost : global::System.Windows.Controls.UserControl {
        
        private readonly VirtualGridPanel _gridPanel;
        
        private readonly EmptyStatePanel _scrollViewer;
        
        /// <summary>
        /// ScrollingGridHost Constructor
        /// </summary>
        public ScrollingGridHost()  {
            this.IsTabStop = false;
            _gridPanel = new VirtualGridPanel();
            _scrollViewer = ControlFactory.CreateScrollViewer(_gridPanel, true, default(global::System.Windows.Thickness?), global::System.Windows.Controls.ScrollBarVisibility.Auto, global::System.Windows.Controls.ScrollBarVisibility.Auto, null);
            _gridPanel.ScrollOwner = _scrollViewer;
            this.Content = _scrollViewer;
            this.SizeChanged += this.ScrollingGridHostSizeChanged;
            this.Background = (global::System.Windows.Media.Brush)this.FindResource("Morph.Brush2");
        }
        
        public void SetAutoScroll(bool value) {
            _gridPanel.SetAutoScroll(value);
        }
        
        public void ScrollToStart() {
            _gridPanel.ScrollToStart();
        }
        
        public void ScrollToEnd() {
            _gridPanel.ScrollToEnd();
        }
        
        public int GetColumnCount() {
            return _gridPanel.GetColumnCount();
        }
        
        public void SetColumnCount(int value) {
            _gridPanel.SetColumnCount(value);
        }
        
        /// <summary>
        /// Indicates if panning is enabled.
        /// </summary>
        public bool IsPanEnabled {
            get {
                return _gridPanel.GetPanEnabled();
            }
            set {
                _gridPanel.SetPanEnabled(value);
            }
        }
        
        /// <summary>
        /// Gets the function to retrieve the cell text.
        /// </summary>
        public global::System.Func<int, string> GetTextFormatter() {
            return _gridPanel.GetTextFormatter();
        }
        
        /// <summary>
        /// Sets the function to retrieve the cell text.
        /// </summary>
        public void SetTextFormatter(global::System.Func<int, string> value) {
            _gridPanel.SetTextFormatter(value);
        }
        
        /// <summary>
        /// Gets the function to retrieve the header text.
        /// </summary>
        public global::System.Func<int, string> GetHeaderFormatter() {
            return _gridPanel.GetHeaderFormatter();
        }
        
        /// <summary>
        /// Sets the function to retrieve the header text.
        /// </summary>
        public void SetHeaderFormatter(global::System.Func<int, string> value) {
            _gridPanel.SetHeaderFormatter(value);
        }
        
        /// <summary>
        /// Gets the function to retrieve the footer text.
        /// </summary>
        public global::System.Func<int, string> GetFooterFormatter() {
            return _gridPanel.GetFooterFormatter();
        }
        
        /// <summary>
        /// Sets the function to retrieve the footer text.
        /// </summary>
        public void SetFooterFormatter(global::System.Func<int, string> value) {
            _gridPanel.SetFooterFormatter(value);
        }
        
        public global::System.Func<int, bool> GetEnabledPredicate() {
            return _gridPanel.GetEnabledPredicate();
        }
        
        public void SetEnabledPredicate(global::System.Func<int, bool> value) {
            _gridPanel.SetEnabledPredicate(value);
        }
        
        public global::System.Action<int, bool> GetRowAction() {
            return _gridPanel.GetRowAction();
        }
        
        public void SetRowAction(global::System.Action<int, bool> value) {
            _gridPanel.SetRowAction(value);
        }
        
        public global::System.Func<int, global::System.Windows.Media.ImageSource> GetImageProvider() {
            return _gridPanel.GetImageProvider();
        }
        
        public void SetImageProvider(global::System.Func<int, global::System.Windows.Media.ImageSource> value) {
            _gridPanel.SetImageProvider(value);
        }
        
        public global::System.Func<int, string> GetTooltipProvider() {
            return _gridPanel.GetTooltipProvider();
        }
        
        public void SetTooltipProvider(global::System.Func<int, string> value) {
            _gridPanel.SetTooltipProvider(value);
        }
        
        public global::System.Action<int, bool> GetSelectionAction() {
            return _gridPanel.GetSelectionAction();
        }
        
        public void SetSelectionAction(global::System.Action<int, bool> value) {
            _gridPanel.SetSelectionAction(value);
        }
        
        public bool GetShowGridlines() {
            return _gridPanel.GetShowGridlines();
        }
        
        public void SetShowGridlines(bool value) {
            _gridPanel.SetShowGridlines(value);
        }
        
        public double GetRowHeight() {
            return _gridPanel.GetRowHeight();
        }
        
        public void SetRowHeight(double value) {
            _gridPanel.SetRowHeight(value);
        }
        
        public double GetColumnWidth() {
            return _gridPanel.GetColumnWidth();
        }
        
        public void SetColumnWidth(double value) {
            _gridPanel.SetColumnWidth(value);
        }
        
        private void ScrollingGridHostSizeChanged(object sender, global::System.Windows.SizeChangedEventArgs e) {
            _gridPanel.SetAutoScroll(false);
        }
    }
}
