/*
 * Extends the scroll viewer with the "MorphScrollViewer" template, forwarding of scroll-bar mouse
 * presses, drag panning of the content and timer-driven auto-scroll near the viewport edges. The
 * template parts are looked up in OnInitialized, so the Small/LargeChange properties work only
 * after that and never in design mode. Panning runs from left press (CanStartPan, StartPan)
 * through moves (Pan) to release (FinishPan), with IsPanning tracking the state. Auto-scroll needs
 * InitializeAutoScroll first to create the timer. After that, EnableAutoScroll starts the timer,
 * AutoScroll picks a direction from the pointer position, and each tick scrolls by
 * AutoScrollAmount in that direction.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

using Morph.CSContracts.Util;
using Morph.Util;

namespace Morph.Controls
{
    internal class ScrollViewerEx : ScrollViewer
    {
        private ScrollBar _hScrollBar;
        private ScrollBar _vScrollBar;
        private Grid _grid;
        private Brush _backgroundBrush;
        private DispatcherTimer _tmrAutoScroll;
        /// <summary>
        /// -1 scrolls toward the start, 1 toward the end and 0 means no scrolling; it is written by
        /// AutoScroll and read on each timer tick.
        /// </summary>
        private int _autoScrollDirection;
        /// <summary>
        /// Holds the last pan position rather than the first one, so each move scrolls only by the
        /// distance since the previous move.
        /// </summary>
        private Point _ptStartPan;
        private Cursor _prevCursor;

        public int AutoScrollInterval
        {
            get;
            set;
        } = 50;

        public int AutoScrollTriggerDistance
        {
            get;
            set;
        } = 50;

        public int AutoScrollAmount
        {
            get;
            set;
        } = 10;

        public Orientation AutoScrollOrientation
        {
            get;
            set;
        } = Orientation.Vertical;

        public event MouseButtonEventHandler HScrollBarPreviewMouseDown;

        public event MouseButtonEventHandler VScrollBarPreviewMouseDown;

        protected override void OnInitialized(EventArgs e)
        {
            if (WpfUtil.IsDesignMode())
            {
                base.OnInitialized(e);
                return;
            }

            // The resource must be reachable from this control, or FindResource throws;
            // ApplyTemplate then builds the visual tree so FindName can return the parts.
            Template = (ControlTemplate)FindResource("MorphScrollViewer");

            ApplyTemplate();

            // The template must define these named parts with these types, or the casts and the
            // handler hookups below fail.
            _hScrollBar = (ScrollBar)Template.FindName("PART_HorizontalScrollBar", this);
            _vScrollBar = (ScrollBar)Template.FindName("PART_VerticalScrollBar", this);

            _hScrollBar.PreviewMouseDown += (sender, e1) =>
            {
                OnHScrollBarPreviewMouseDown(e1);
            };

            _vScrollBar.PreviewMouseDown += (sender, e1) =>
            {
                OnVScrollBarPreviewMouseDown(e1);
            };

            _grid = (Grid)Template.FindName("PART_Grid", this);
            // Applies a brush that was assigned to InnerBackground before the template existed.
            if (_backgroundBrush != null)
                _grid.Background = _backgroundBrush;
            
            base.OnInitialized(e);
        }

        protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            Point pt = e.GetPosition(this);

            if (CanStartPan(pt))
                StartPan(pt);

            base.OnMouseLeftButtonDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // IsPanning is only set by StartPan, so moves are ignored unless a pan began on the
            // content.
            if (((e.LeftButton == MouseButtonState.Pressed)) && (IsPanning))
                Pan(e.GetPosition(this));

            base.OnMouseMove(e);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (IsPanning)
                FinishPan();
            
            base.OnMouseLeftButtonUp(e);
        }

        public bool AllowPan
        {
            get;
            set;
        }

        public bool IsPanning
        {
            get;
            private set;
        }

        /// <summary>
        /// Can be set before or after initialization: the brush is kept and applied to the grid
        /// whenever the grid exists.
        /// </summary>
        public Brush InnerBackground
        {
            get
            {
                return _backgroundBrush;
            }
            set
            {
                _backgroundBrush = value;

                if (_grid != null)
                    _grid.Background = _backgroundBrush;
            }
        }

        /// <summary>
        /// These four properties go straight to the template's scroll bars, so they need
        /// OnInitialized to have run.
        /// </summary>
        public double HorizontalSmallChange
        {
            get
            {
                return _hScrollBar.SmallChange;
            }
            set
            {
                _hScrollBar.SmallChange = value;
            }
        }

        public double HorizontalLargeChange 
        {
            get
            {
                return _hScrollBar.LargeChange;
            }
            set
            {
                _hScrollBar.LargeChange = value;
            }
        }

        public double VerticalSmallChange
        {
            get
            {
                return _vScrollBar.SmallChange;
            }
            set
            {
                _vScrollBar.SmallChange = value;
            }
        }

        public double VerticalLargeChange
        {
            get
            {
                return _vScrollBar.LargeChange;
            }
            set
            {
                _vScrollBar.LargeChange = value;
            }
        }
        
        private FrameworkElement ContentElement
        {
            get
            {
                return (FrameworkElement)Content;
            }
        }

        /// <summary>
        /// Panning starts only when AllowPan is set, there is content, and the extent is larger
        /// than the viewport in either direction. The element under the point must also be the
        /// content element itself, so a press on a child of the content does not pan.
        /// </summary>
        private bool CanStartPan(Point pt)
        {
            if (AllowPan)
            {
                if (ContentElement != null)
                {
                    if ((ExtentWidth > ViewportWidth) || (ExtentHeight > ViewportHeight))
                    {
                        UIElement element = WpfUtil.ObjectFromPoint(this, pt);
                        return element == ContentElement;
                    }
                }
            }

            return false;
        }

        private void StartPan(Point pt)
        {
           if (!IsPanning)
           {
                _prevCursor = ContentElement.Cursor;
                _ptStartPan = pt;
                // Capturing on the content keeps mouse moves and the release routed through it up
                // to this viewer even when the pointer leaves the viewport.
                ContentElement.CaptureMouse();
                ContentElement.Cursor = Cursors.ScrollAll;
                IsPanning = true;
           }
        }

        private void Pan(Point pt)
        {
            // Positions are in viewer coordinates, which stay fixed while the content scrolls.
            // Example: dragging 10 px right gives dx = 10, so the horizontal offset drops by 10
            // and the content follows the pointer.
            double dx = pt.X - _ptStartPan.X;
            double dy = pt.Y - _ptStartPan.Y;

            if (dx != 0)
                ScrollToHorizontalOffset(HorizontalOffset - dx);

            if (dy != 0)
                ScrollToVerticalOffset(VerticalOffset - dy);

            // Moving the reference point makes the next move incremental instead of repeating the
            // whole drag distance.
            _ptStartPan = pt;
        }

        private void FinishPan()
        {
            ContentElement.ReleaseMouseCapture();
            ContentElement.Cursor = _prevCursor;
            IsPanning = false;
        }

        protected virtual void OnHScrollBarPreviewMouseDown(MouseButtonEventArgs e)
        {
            HScrollBarPreviewMouseDown?.Invoke(this, e);
        }

        protected virtual void OnVScrollBarPreviewMouseDown(MouseButtonEventArgs e)
        {
            VScrollBarPreviewMouseDown?.Invoke(this, e);
        }

        public void InitializeAutoScroll()
        {
            // The interval is read once here, so changing AutoScrollInterval later does not affect
            // a timer that already exists.
            _tmrAutoScroll = new DispatcherTimer()
            {
                Interval = new TimeSpan(0, 0, 0, 0, AutoScrollInterval)
            };

            _tmrAutoScroll.Tick += tmrAutoScroll_Tick;
        }

        public void EnableAutoScroll()
        {
            // Starts with no direction, so nothing scrolls until AutoScroll reports the pointer
            // inside an edge band.
            _autoScrollDirection = 0;
            _tmrAutoScroll.IsEnabled = true;
        }

        public void DisableAutoScroll()
        {
            _autoScrollDirection = 0;
            _tmrAutoScroll.IsEnabled = false;
        }

        public void AutoScroll(DragEventArgs e)
        {
            AutoScroll(e.GetPosition(this));
        }

        /// <summary>
        /// Example with ViewportHeight 400 and the default trigger distance of 50: Y = 30 gives -1
        /// (up), Y = 370 gives 1 (down) and Y = 200 gives 0. If the relevant scroll bar is not
        /// visible, the previous direction is kept.
        /// </summary>
        public void AutoScroll(Point pt)
        {
            if (AutoScrollOrientation == Orientation.Vertical)
            {
                if (ComputedVerticalScrollBarVisibility == Visibility.Visible)
                {
                    if (NumberUtil.IsBetween(pt.Y, 0, AutoScrollTriggerDistance))
                    {
                        _autoScrollDirection = -1;
                    }
                    else if (NumberUtil.IsBetween(pt.Y, ViewportHeight - AutoScrollTriggerDistance, ViewportHeight))
                    {
                        _autoScrollDirection = 1;
                    }
                    else
                    {
                        _autoScrollDirection = 0;
                    }
                }
            }

            else if (ComputedHorizontalScrollBarVisibility == Visibility.Visible)
            {
                // Horizontal mode applies the same bands to X and ViewportWidth.
                if (NumberUtil.IsBetween(pt.X, 0, AutoScrollTriggerDistance))
                {
                    _autoScrollDirection = -1;
                }
                else if (NumberUtil.IsBetween(pt.X, ViewportWidth - AutoScrollTriggerDistance, ViewportWidth))
                {
                    _autoScrollDirection = 1;
                }
                else
                {
                    _autoScrollDirection = 0;
                }
            }
        }

        /// <summary>
        /// With the defaults, 10 units every 50 ms, the view moves about 200 units per second while
        /// the pointer stays in an edge band.
        /// </summary>
        private void tmrAutoScroll_Tick(object sender, EventArgs e)
        {
            if (_autoScrollDirection == 0)
                return;

            if (AutoScrollOrientation == Orientation.Vertical)
            {
                ScrollToVerticalOffset(VerticalOffset + (AutoScrollAmount * _autoScrollDirection));
            }
            else
            {
                ScrollToHorizontalOffset(HorizontalOffset + (AutoScrollAmount * _autoScrollDirection));
            }
        }
    }
}
