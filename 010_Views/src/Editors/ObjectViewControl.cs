/*
 * A WPF control that wraps a scrollable content element in a host from ControlFactory, keeps one
 * selected object and raises events around it. A mouse press first raises a cancellable preview
 * event; unless a listener cancels it, the selection is cleared. Scrolling to the start or end
 * picks the horizontal or vertical axis from a flag on the metrics object. SetActive and
 * GetHandler rely on a handler, so SetHandler must run before SetActive.
 */
using Morph.CSContracts;
using System;
using System.Windows;
using System.Windows.Controls;



namespace Editors
{



    internal sealed class ObjectViewControl : UserControl
    {



        private ScrollMetrics metrics;

        private ViewHandler handler;

        private ScrollContent scrollContent;

        private ContentHost contentHost;

        private Object selectedObject;

        public event CancelObjectEventHandler PreviewObjectSelecting;

        public event EventHandler SelectionChanged;





        public ObjectViewControl()
        {
            this.SizeChanged += OnSizeChanged;
            this.IsTabStop = false;
            scrollContent = new ScrollContent();
            contentHost = ControlFactory.epd(scrollContent, true, null, ScrollBarVisibility.Auto, ScrollBarVisibility.Auto);
            contentHost.Focusable = true;
            contentHost.FocusVisualStyle = null;
            scrollContent.ScrollOwner = contentHost;
            this.Content = contentHost;
            this.Background = (System.Windows.Media.Brush)this.FindResource(ResourceLookup.aus(167720407));
            // The metrics object is created before it is passed to the scroll content, so
            // GetMetrics never returns null once construction ends.
            SetMetrics(new ScrollMetrics());
            scrollContent.etv(GetMetrics());
        }





        public ScrollMetrics GetMetrics()
        {
            return metrics;
        }





        private void SetMetrics(ScrollMetrics e)
        {
            metrics = e;
        }





        protected override void OnPreviewMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            CancelObjectEventArgs args = new CancelObjectEventArgs(this);
            RaisePreviewObjectSelecting(args);
            // A cancelled preview marks the mouse event handled, which stops routing, and keeps
            // the current selection. Either way the base handler still runs.
            if ((e.Handled = args.Cancel) == false)
            {
                SetSelectedObject(null);
            }

            base.OnPreviewMouseDown(e);
        }





        private void OnSizeChanged(object e, EventArgs s)
        {
            // Skips the content refresh in the designer.
            if (Util.WpfUtil.IsDesignMode() == false)
            {
                scrollContent.etz();
            }
        }





        public Object GetSelectedObject()
        {
            return selectedObject;
        }





        public void SetSelectedObject(Object e)
        {
            // Uses reference equality on object, so setting the same instance again, or null when
            // nothing is selected, raises no SelectionChanged.
            if (selectedObject != e)
            {
                selectedObject = e;
                RaiseSelectionChanged();
            }
        }

        public void SetActive(bool e)
        {
            if (e)
            {
                handler.__n4d71ecc5a1da5b910a0a8791();
            }
            else
            {
                handler.__n8b95e6c6f1c331d8a50b064b();
            }

            // Runs after either branch, so the content is refreshed both when activating and
            // deactivating.
            scrollContent.etz();
            handler.__n578f0e050b8c1e3490a15f5e();
        }

        public void ScrollToStart()
        {
            scrollContent.eua();
            if (GetMetrics().dfb())
            {
                scrollContent.SetHorizontalOffset(0);
            }
            else
            {
                scrollContent.SetVerticalOffset(0);
            }
        }

        public void ScrollToEnd()
        {
            scrollContent.eua();
            // Metrics are read only after eua has run on the content.
            if (GetMetrics().dfb())
            {
                // The end offset is dfa minus deh; with 500 and 120 the offset becomes 380.
                scrollContent.SetHorizontalOffset(GetMetrics().dfa() - GetMetrics().deh());
            }
            else
            {
                scrollContent.SetVerticalOffset(GetMetrics().dfa() - GetMetrics().deh());
            }
        }

        public void FocusHost()
        {
            contentHost.Focus();
        }

        public ViewHandler GetHandler()
        {
            return handler;
        }





        public void SetHandler(ViewHandler e)
        {
            handler = e;
            // The handler is stored before it receives this control.
            handler.hiz(this);
        }





        public System.Drawing.Bitmap CaptureBitmap()
        {
            return scrollContent.etw();
        }





        protected void RaisePreviewObjectSelecting(CancelObjectEventArgs e)
        {
            // With no subscribers nothing is raised and the cancel flag stays false.
            PreviewObjectSelecting?.Invoke(this, e);
        }





        protected void RaiseSelectionChanged()
        {
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }



    }



}
