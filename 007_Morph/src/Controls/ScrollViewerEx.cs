/*
 * Extends ScrollViewer with a themed template, drag-to-pan, timer-driven auto-scroll near the
 * viewport edges, re-raised scroll bar mouse-down events and access to the scroll bar step sizes.
 * OnInitialized swaps in the template and caches its parts, which the step-size properties and
 * InnerBackground use. Panning spans the mouse overrides: a left press records a start point, a
 * large enough move starts a pan that captures the mouse on the content, and a release or lost
 * capture ends it. Auto-scroll needs InitializeAutoScroll first; AutoScroll(point) then sets a
 * direction that each timer tick applies.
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
using Morph.Wpf.Common.Utils;

namespace Morph.Controls
{
	internal class ScrollViewerEx
		: ScrollViewer
	{
		#region Protected Methods

		protected override void OnInitialized(
			EventArgs e)
		{
			var isDesignMode = WpfUtil.IsDesignMode();

			if (isDesignMode)
			{
				base.OnInitialized(e);
				return;
			}

			Template = (ControlTemplate)FindResource("MorphScrollViewer");

			// ApplyTemplate builds the visual tree now so FindName can return the parts; the
			// template must provide both scroll bars, because the subscriptions below dereference
			// them.
			ApplyTemplate();

			_hScrollBar = (ScrollBar)
				Template.FindName("PART_HorizontalScrollBar", this);

			_vScrollBar = (ScrollBar)
				Template.FindName("PART_VerticalScrollBar", this);

			_hScrollBar.PreviewMouseDown +=
				(
				sender,
				e1
				) => OnHScrollBarPreviewMouseDown(e1);

			_vScrollBar.PreviewMouseDown +=
				(
				sender,
				e1
				) => OnVScrollBarPreviewMouseDown(e1);

			_grid = (Grid)
				Template.FindName("PART_Grid", this);

			// A brush set through InnerBackground before initialization was only stored, because
			// the grid did not exist yet; it is applied here.
			if (_backgroundBrush != null)
				_grid.Background = _backgroundBrush;

			base.OnInitialized(e);
		}

		protected override void OnMouseLeftButtonDown(
			MouseButtonEventArgs e)
		{
			// The press point is the reference for the big-move test in OnMouseMove; WasPanned is
			// reset so callers can tell after release whether this press scrolled the content.
			_ptStartMove =
				e.GetPosition(this);

			WasPanned = false;

			base.OnMouseLeftButtonDown(e);
		}

		protected override void OnMouseMove(
			MouseEventArgs e)
		{
			if (e.LeftButton == MouseButtonState.Pressed)
			{
				var pt =
					e.GetPosition(this);

				if (IsPanning)
				{
					Pan(pt);
				}
				else
					if (_ptStartMove != null && ControlsUtil.IsBigMouseMove(pt, _ptStartMove.Value))
				{
					// Clearing the start point makes the pan test run once per press: if panning
					// is refused at that moment, later moves in the same press do not try again.
					_ptStartMove = null;

					if (CanStartPan(pt))
					{
						StartPan(pt);
					}
				}
			}

			base.OnMouseMove(e);
		}

		protected override void OnMouseLeftButtonUp(
			MouseButtonEventArgs e)
		{
			if (IsPanning)
				FinishPan();

			base.OnMouseLeftButtonUp(e);
		}

		protected override void OnLostMouseCapture(
			MouseEventArgs e)
		{
			// Only capture lost by the content element, which StartPan captured, ends the pan, for
			// example when another element takes capture.
			if (IsPanning && e.OriginalSource == ContentElement)
				FinishPan();

			base.OnLostMouseCapture(e);
		}

		#endregion Protected Methods

		#region Private Members

		private ScrollBar _hScrollBar;
		private ScrollBar _vScrollBar;
		private Grid _grid;
		private Brush _backgroundBrush;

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

		// for AllowPan
		private Point? _ptStartMove;

		#endregion Private Members

		#region Public Properties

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

		#endregion Public Properties

		#region Public Methods

		/// <summary>
		/// Hidden, unlike Disabled, removes the bars but still lets the content scroll by offset,
		/// panning or auto-scroll.
		/// </summary>
		public void HideScrollBars()
		{
			HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
			VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
		}

		#endregion Public Methods

		#region Auto-scroll Methods

		public int AutoScrollInterval { get; set; } = 1;

		public int AutoScrollTriggerDistance { get; set; } = 70;

		public int AutoScrollAmount { get; set; } = 16;

		public Orientation AutoScrollOrientation { get; set; }
			= Orientation.Vertical;

		private DispatcherTimer _tmrAutoScroll;

		public void InitializeAutoScroll()
		{
			_tmrAutoScroll = ControlFactories.CreateDispatcherTimer(
				AutoScrollInterval, false, tmrAutoScroll_Tick);
		}

		public void EnableAutoScroll()
		{
			if (_tmrAutoScroll != null)
			{
				// Direction restarts at zero, so nothing scrolls until AutoScroll reports a point
				// near an edge.
				_autoScrollDirection = 0;
				_tmrAutoScroll.IsEnabled = true;
			}
		}

		public void DisableAutoScroll()
		{
			if (_tmrAutoScroll != null)
			{
				_autoScrollDirection = 0;
				_tmrAutoScroll.IsEnabled = false;
			}
		}

		public void AutoScroll(
			DragEventArgs e)
		{
			AutoScroll(e.GetPosition(this));
		}

		public void AutoScroll(
			Point pt)
		{
			// Example with ViewportHeight 400 and trigger distance 70: Y 30 gives direction -1, Y
			// 350 falls in 330..400 and gives +1, and Y 200 gives 0. When the content fits the
			// viewport, the direction is left unchanged.
			if (AutoScrollOrientation == Orientation.Vertical)
			{
				if (ExtentHeight > ViewportHeight)
				{
					if (NumberUtil.IsBetween(pt.Y
						, 0, AutoScrollTriggerDistance))
					{
						_autoScrollDirection = -1;

						return;
					}

					if (NumberUtil.IsBetween(pt.Y
						, ViewportHeight - AutoScrollTriggerDistance
						, ViewportHeight))
					{
						_autoScrollDirection = 1;

						return;
					}

					_autoScrollDirection = 0;
				}
			} else // Horizontal
			{
				if (ExtentWidth > ViewportWidth)
				{
					if (NumberUtil.IsBetween(pt.X
						, 0, AutoScrollTriggerDistance))
					{
						_autoScrollDirection = -1;

						return;
					}

					if (NumberUtil.IsBetween(pt.X
						, ViewportWidth - AutoScrollTriggerDistance
						, ViewportWidth))
					{
						_autoScrollDirection = 1;

						return;
					}

					_autoScrollDirection = 0;
				}
			}
		}

		private void tmrAutoScroll_Tick(
			object sender,
			EventArgs e)
		{
			if (_autoScrollDirection == 0)
				return;

			if (AutoScrollOrientation == Orientation.Vertical)
			{
				// Each tick moves by AutoScrollAmount times the direction, so at +1 the offset
				// grows by 16; ScrollViewer keeps the offset within its range.
				ScrollToVerticalOffset(VerticalOffset
					+ (AutoScrollAmount * _autoScrollDirection));
			}
			else  // Horizontal
			{
				ScrollToHorizontalOffset(HorizontalOffset
					+ (AutoScrollAmount * _autoScrollDirection));
			}
		}

		#endregion Auto-scroll Methods

		#region Auto-pan Methods

		public bool AllowPan { get; set; }

		public bool IsPanning { get; private set; }

		public bool WasPanned { get; private set; }

		private bool CanStartPan(
			Point pt)
		{
			if (AllowPan && ContentElement != null)
			{
				// A pan starts only when the content overflows in either direction and
				// WpfUtil.ObjectFromPoint returns the content element itself at the point.
				if (ExtentWidth > ViewportWidth || ExtentHeight > ViewportHeight)
				{
					var isContentAtPoint = WpfUtil.ObjectFromPoint(this, pt)
						== ContentElement;

					return isContentAtPoint;
				}
			}

			return false;
		}

		private void StartPan(
			Point pt)
		{
			if (!IsPanning)
			{
				// The cursor is saved so FinishPan can restore it. Capturing the mouse on the
				// content keeps move and up events arriving while the pointer is outside the
				// control.
				_prevCursor = ContentElement.Cursor;
				_ptStartPan = pt;

				ContentElement.CaptureMouse();
				ContentElement.Cursor = Cursors.ScrollAll;
				WasPanned = false;
				IsPanning = true;
			}
		}

		private void Pan(
			Point pt)
		{
			// Offsets move opposite to the mouse so the content follows the pointer: dragging 10
			// px right lowers HorizontalOffset by 10. The start point then advances, so each delta
			// is measured from the previous move.
			var deltaX = pt.X - _ptStartPan.X;
			var deltaY = pt.Y - _ptStartPan.Y;

			if (deltaX != 0)
				ScrollToHorizontalOffset(HorizontalOffset - deltaX);

			if (deltaY != 0)
				ScrollToVerticalOffset(VerticalOffset - deltaY);

			_ptStartPan = pt;

			// WasPanned becomes true on the first nonzero move and stays true until the next press
			// or pan start.
			if (!WasPanned)
				WasPanned = deltaX != 0 || deltaY != 0;
		}

		private void FinishPan()
		{
			ContentElement.ReleaseMouseCapture();
			ContentElement.Cursor = _prevCursor;
			IsPanning = false;
		}

		#endregion Auto-pan Methods

		#region Public Events

		public event MouseButtonEventHandler HScrollBarPreviewMouseDown;
		public event MouseButtonEventHandler VScrollBarPreviewMouseDown;

		#endregion Public Events

		#region Protected Methods

		protected virtual void OnHScrollBarPreviewMouseDown(
			MouseButtonEventArgs e)
		{
			HScrollBarPreviewMouseDown?.Invoke(this, e);
		}

		protected virtual void OnVScrollBarPreviewMouseDown(
			MouseButtonEventArgs e)
		{
			VScrollBarPreviewMouseDown?.Invoke(this, e);
		}

		#endregion Protected Methods

		#region Private Members

		private int _autoScrollDirection;

		private Point _ptStartPan;
		private Cursor _prevCursor;

		/// <summary>
		/// Null when Content is not a FrameworkElement; CanStartPan checks for this before any pan
		/// begins.
		/// </summary>
		private FrameworkElement ContentElement
		{
			get
			{
				return Content as FrameworkElement;
			}
		}

		#endregion Private Members
	}
}
