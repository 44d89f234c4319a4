/*
 * Wraps a VirtualizedRowGrid in a scroll host and exposes the grid's settings under this control's
 * own names. The grid gets its row content from per-row callbacks keyed by an integer row index.
 * These callbacks supply text, labels, tooltips, checked state, images and image tooltips, and
 * handlers receive check and click events. Each public member forwards to the grid member it
 * calls, whose name can differ; for example, ClearRows calls FocusFirstRow and GetAllowsSorting
 * reads ShowImages.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Views
{
    internal class ScrollGridHostControl : UserControl
    {
        private readonly VirtualizedRowGrid grid;
        private readonly ScrollHost scrollHost;

        public ScrollGridHostControl()
        {
            // Keeps this wrapper out of the Tab order.
            IsTabStop = false;
            grid = new VirtualizedRowGrid();
            scrollHost = ControlFactory.CreateContentScroller(grid, true, null, ScrollBarVisibility.Auto, ScrollBarVisibility.Auto, null);
            // Links the grid back to the scroll host that contains it.
            grid.ScrollOwner = scrollHost;
            Content = scrollHost;
            // Every resize rebuilds the rows with false as the argument.
            SizeChanged += (s, e) => grid.RebuildRows(false);
            // FindResource throws if no Window_BackgroundColor resource can be found.
            Background = (Brush)FindResource("Window_BackgroundColor");
        }

        /// <summary>
        /// Rebuilds the rows immediately, passing the flag on to the grid.
        /// </summary>
        public void SetHeadersEnabled(bool enabled) => grid.RebuildRows(enabled);

        public void ResetColumns() => grid.RefreshRows();

        public void ClearRows() => grid.FocusFirstRow();

        public int GetRowCount() => grid.GetRowCount();

        public void SetRowCount(int count) => grid.SetRowCount(count);

        /// <summary>
        /// The selection setting maps to the grid's radio-button mode.
        /// </summary>
        public bool IsSelectionEnabled
        { get => grid.GetUseRadioButtons();
            set => grid.SetUseRadioButtons(value); }

        public System.Func<int, string> GetCellTextProvider() => grid.GetRowTextProvider();

        public void SetCellTextProvider(System.Func<int, string> provider) => grid.SetRowTextProvider(provider);

        public System.Func<int, string> GetHeaderTextProvider() => grid.GetRowLabelProvider();

        public void SetHeaderTextProvider(System.Func<int, string> provider) => grid.SetRowLabelProvider(provider);

        public System.Func<int, string> GetTooltipProvider() => grid.GetRowTooltipProvider();

        public void SetTooltipProvider(System.Func<int, string> provider) => grid.SetRowTooltipProvider(provider);

        public System.Func<int, bool> GetRowEnabledProvider() => grid.GetRowCheckedProvider();

        public void SetRowEnabledProvider(System.Func<int, bool> provider) => grid.SetRowCheckedProvider(provider);

        public System.Action<int, bool> GetRowCheckedHandler() => grid.GetRowCheckedHandler();

        public void SetRowCheckedHandler(System.Action<int, bool> handler) => grid.SetRowCheckedHandler(handler);

        public System.Func<int, ImageSource> GetRowImageProvider() => grid.GetRowImageProvider();

        public void SetRowImageProvider(System.Func<int, ImageSource> provider) => grid.SetRowImageProvider(provider);

        /// <summary>
        /// Reads the grid's image tooltip provider.
        /// </summary>
        public System.Func<int, string> GetRowTextProvider() => grid.GetRowImageTooltipProvider();

        public void SetRowTextProvider(System.Func<int, string> provider) => grid.SetRowImageTooltipProvider(provider);

        public System.Action<int, bool> GetRowActivatedHandler() => grid.GetRowClickHandler();

        public void SetRowActivatedHandler(System.Action<int, bool> handler) => grid.SetRowClickHandler(handler);

        /// <summary>
        /// Reads the grid's ShowImages setting.
        /// </summary>
        public bool GetAllowsSorting() => grid.GetShowImages();

        public void SetAllowsSorting(bool value) => grid.SetShowImages(value);

        /// <summary>
        /// Width and height here are the grid's image width and height.
        /// </summary>
        public double GetColumnWidth() => grid.GetImageWidth();

        public void SetColumnWidth(double value) => grid.SetImageWidth(value);

        public double GetRowHeight() => grid.GetImageHeight();

        public void SetRowHeight(double value) => grid.SetImageHeight(value);
    }
}
