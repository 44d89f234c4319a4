/*
 * Wraps a ScrollSurface in a focusable scroll viewer and shares one ChartActionState with it as
 * the layout model that sets scroll direction and lengths. Holds a single selected item object and
 * raises SelectedItemChanged when it changes. Every mouse press first raises a cancellable
 * ItemChanging and clears the selection unless a listener cancels. A DisplayController header is
 * attached through SetViewState and must be set before SetDisplayMode runs.
 */
using System.Windows;
using System.Windows.Media;
using Morph.CSContracts.Util;
using Morph.CSContracts;
using System.Windows.Controls;
using System;
namespace Views
{
    internal sealed class ScrollingSelector : UserControl
    {
        private ChartActionState viewerSettings;
        private DisplayController header;
        private ScrollSurface viewerContainer;
        private AutoScrollViewer viewerScrollViewer;
        private object _tag;
        public ScrollingSelector()
        {
            SizeChanged += this.LineViewer_SizeChanged;
            IsTabStop = false;
            viewerContainer = new ScrollSurface { };
            viewerScrollViewer = ControlFactory.GetScrollViewer(viewerContainer, true, ScrollBarVisibility.Auto, ScrollBarVisibility.Auto);
            viewerScrollViewer.Focusable = true;
            viewerScrollViewer.FocusVisualStyle = null;
            viewerContainer.ScrollOwner = viewerScrollViewer;
            Content = viewerScrollViewer;
            Background = (Brush)FindResource("DarkBrushViewerExpanded");
            // The settings object is created before it is handed to the surface, so the control
            // and the surface hold the same instance.
            SetViewerSettings(new ChartActionState());
            viewerContainer.SetViewerSettings(GetLayoutModel());
        }
        public ChartActionState GetLayoutModel(){return viewerSettings;}

        private void SetViewerSettings(ChartActionState value){viewerSettings = value;}

        /// <summary>
        /// If an ItemChanging listener sets Cancel, the press is marked handled; otherwise the
        /// selection is cleared to null before base handling.
        /// </summary>
        protected override void OnPreviewMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            var eventArgs = new CancelObjectEventArgs(this);
            OnItemChanging(eventArgs);
            e.Handled = eventArgs.Cancel;
            if (!e.Handled) SetSelectedItem(null);
            base.OnPreviewMouseDown(e);
        }

        private void LineViewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (!WpfUtil.IsDesignMode()) viewerContainer.DMLContainerRefresh();
        }
        public object GetSelectedItem(){return _tag;}

        public void SetSelectedItem(object item)
        {
            // Reference comparison: an equal but distinct object still counts as a change and
            // raises SelectedItemChanged.
            if (_tag == item) return;
            _tag = item;
            OnSelectedItemChanged();
        }

        /// <summary>
        /// Needs header from SetViewState. After showing or hiding the data selector, the container
        /// lines are reset and the surface is refreshed.
        /// </summary>
        public void SetDisplayMode(bool visible)
        {
            if (visible)
            {
                header.ShowDataSelector();
            }
            else
            {
                header.HideDataSelector();
            }
            header.ResetAllContainerLines();
            viewerContainer.DMLContainerRefresh();
        }
        public void ScrollToStart()
        {
            viewerContainer.DataRefresh();
            if (GetLayoutModel().IsHorizontal())
            {
                viewerContainer.SetHorizontalOffset(0);
            }
            else
            {
                viewerContainer.SetVerticalOffset(0);
            }
        }
        public void ScrollToEnd()
        {
            // Data is refreshed before the offset is set. The offset is container length minus
            // viewport length, so 1000 - 300 = 700 brings the last 300 units into view.
            // IsHorizontal picks the axis.
            viewerContainer.DataRefresh();
            if (GetLayoutModel().IsHorizontal())
            {
                viewerContainer.SetHorizontalOffset(GetLayoutModel().GetContainerLength() - GetLayoutModel().GetViewportLength());
            }
            else
            {
                viewerContainer.SetVerticalOffset(GetLayoutModel().GetContainerLength() - GetLayoutModel().GetViewportLength());
            }
        }
        public void FocusHost()
        {
            viewerScrollViewer.Focus();
        }
        public DisplayController GetViewState()
        {
            return header;
        }
        public void SetViewState(DisplayController value)
        {
            header = value;
            // Gives the header a back reference to this control.
            header.SetOwner(this);
        }
        public System.Drawing.Bitmap RenderBitmap(){return viewerContainer.GetScreenshot();}
        public event CancelObjectEventHandler ItemChanging;
        public event EventHandler SelectedItemChanged;
        protected void OnItemChanging(CancelObjectEventArgs e){if (ItemChanging != null) ItemChanging(this, e);}
        protected void OnSelectedItemChanged(){if (SelectedItemChanged != null) SelectedItemChanged(this, EventArgs.Empty);}
    }
}
