/*
 * Extends ScrollViewer with a template loaded from resources. Mouse presses on its vertical and
 * horizontal scroll bars are republished as leading and trailing events, and the step sizes of
 * those bars are exposed. It also scrolls automatically while a drag hovers near an edge:
 * CreateScrollTimer builds a timer, EnableEdgeScroll and DisableEdgeScroll start and stop it, and
 * HandleDragEdge or UpdateScrollDirection sets the direction each tick moves by ScrollStep along
 * the chosen orientation. CreateScrollTimer has to run before the enable and disable calls, and
 * the scroll-bar accessors need OnInitialized to have run, since the template lookups happen
 * there.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Morph.CSContracts.Util;

namespace Views
{
	internal sealed class ScrollContainer : ScrollViewer
	{
		private ScrollBar verticalScrollBar;

		private ScrollBar horizontalScrollBar;

		private Grid contentGrid;

		private Brush scrollBackground;

		private int timerInterval = 50;

		private int edgeZoneSize = 50;

		private int scrollStep = 10;

		private Orientation orientation = Orientation.Vertical;

		private DispatcherTimer scrollTimer;

		private int scrollDirection;

		private MouseButtonEventHandler leadingScrollBarMouseDown;

		private MouseButtonEventHandler trailingScrollBarMouseDown;

		public ScrollContainer()
		{
		}

		protected override void OnInitialized(EventArgs e)
		{
			// In design mode the template is not loaded, so the scroll bars and the content grid
			// stay null.
			if (WpfUtil.IsDesignMode())
			{
				base.OnInitialized(e);
				return;
			}
			base.Template = (ControlTemplate)FindResource(StringTable.Get(-891060260));
			ApplyTemplate();
			verticalScrollBar = (ScrollBar)base.Template.FindName(StringTable.Get(-891060316), this);
			horizontalScrollBar = (ScrollBar)base.Template.FindName(StringTable.Get(-891060341), this);
			verticalScrollBar.PreviewMouseDown += OnVerticalScrollBarPreviewMouseDown;
			horizontalScrollBar.PreviewMouseDown += delegate(object sender, MouseButtonEventArgs args)
			{
				RaiseTrailingScrollBarMouseDown(args);
			};
			contentGrid = (Grid)base.Template.FindName(StringTable.Get(-891060632), this);
			// A background assigned before initialization was only stored; it is applied here once
			// the grid exists.
			if (scrollBackground != null)
			{
				contentGrid.Background = scrollBackground;
			}
			base.OnInitialized(e);
		}

		public Brush ScrollBackground
		{
			get
			{
				return scrollBackground;
			}
			set
			{
				scrollBackground = value;
				if (contentGrid != null)
				{
					contentGrid.Background = scrollBackground;
				}
			}
		}

		public double GetLeadingSmallChange()
		{
			return verticalScrollBar.SmallChange;
		}

		public void SetLeadingSmallChange(double value)
		{
			verticalScrollBar.SmallChange = value;
		}

		public double GetLeadingLargeChange()
		{
			return verticalScrollBar.LargeChange;
		}

		public void SetLeadingLargeChange(double value)
		{
			verticalScrollBar.LargeChange = value;
		}

		public double GetTrailingSmallChange()
		{
			return horizontalScrollBar.SmallChange;
		}

		public void SetTrailingSmallChange(double value)
		{
			horizontalScrollBar.SmallChange = value;
		}

		public double GetTrailingLargeChange()
		{
			return horizontalScrollBar.LargeChange;
		}

		public void SetTrailingLargeChange(double value)
		{
			horizontalScrollBar.LargeChange = value;
		}

		public int GetTimerInterval()
		{
			return timerInterval;
		}

		public void SetTimerInterval(int value)
		{
			timerInterval = value;
		}

		public int GetEdgeZoneSize()
		{
			return edgeZoneSize;
		}

		public void SetEdgeZoneSize(int value)
		{
			edgeZoneSize = value;
		}

		public int GetScrollStep()
		{
			return scrollStep;
		}

		public void SetScrollStep(int value)
		{
			scrollStep = value;
		}

		public Orientation GetOrientation()
		{
			return orientation;
		}

		public void SetOrientation(Orientation value)
		{
			orientation = value;
		}

		public void CreateScrollTimer()
		{
			// The interval is read once here, so later SetTimerInterval calls do not affect a
			// timer that already exists.
			TimeSpan interval = new TimeSpan(0, 0, 0, 0, GetTimerInterval());
			scrollTimer = new DispatcherTimer
			{
				Interval = interval
			};
			scrollTimer.Tick += delegate
			{
				// Each tick moves by ScrollStep times the direction. With the defaults of 10 and
				// 50 ms, that is 10 units every 50 ms toward the edge, and nothing while the
				// direction is 0.
				if (scrollDirection != 0)
				{
					if (GetOrientation() == Orientation.Vertical)
					{
						ScrollToVerticalOffset(base.VerticalOffset + (GetScrollStep() * scrollDirection));
					}
					else
					{
						ScrollToHorizontalOffset(base.HorizontalOffset + (GetScrollStep() * scrollDirection));
					}
				}
			};
		}

		public void EnableEdgeScroll()
		{
			// The direction resets to 0 so a newly enabled timer does not move until a position is
			// reported.
			scrollDirection = 0;
			scrollTimer.IsEnabled = true;
		}

		public void DisableEdgeScroll()
		{
			scrollDirection = 0;
			scrollTimer.IsEnabled = false;
		}

		public void HandleDragEdge(DragEventArgs e)
		{
			UpdateScrollDirection(e.GetPosition(this));
		}

		public void UpdateScrollDirection(Point position)
		{
			if (GetOrientation() == Orientation.Vertical)
			{
				// This only acts when the scroll bar along the orientation is computed as visible;
				// in any other state the previous direction is kept.
				switch (base.ComputedVerticalScrollBarVisibility)
				{
				case Visibility.Visible:
					// With a 400-high viewport and the default 50 edge zone, a Y of 30 gives -1, a
					// Y of 370 gives 1, and a Y of 200 gives 0. If the viewport is less than twice
					// the zone, a point inside both ranges takes -1, because the start zone is
					// tested first.
					if (NumberUtil.IsBetween<double>(position.Y, 0.0, GetEdgeZoneSize(), true, true))
					{
						scrollDirection = -1;
					}
					else if (NumberUtil.IsBetween<double>(position.Y, base.ViewportHeight - GetEdgeZoneSize(), base.ViewportHeight, true, true))
					{
						scrollDirection = 1;
					}
					else
					{
						scrollDirection = 0;
					}
					break;
				}
				return;
			}
			// Horizontal orientation applies the same zones to X, measured against ViewportWidth.
			switch (base.ComputedHorizontalScrollBarVisibility)
			{
			case Visibility.Visible:
				if (NumberUtil.IsBetween<double>(position.X, 0.0, GetEdgeZoneSize(), true, true))
				{
					scrollDirection = -1;
				}
				else if (NumberUtil.IsBetween<double>(position.X, base.ViewportWidth - GetEdgeZoneSize(), base.ViewportWidth, true, true))
				{
					scrollDirection = 1;
				}
				else
				{
					scrollDirection = 0;
				}
				break;
			}
		}

		public void AddLeadingScrollBarMouseDown(MouseButtonEventHandler handler)
		{
			leadingScrollBarMouseDown += handler;
		}

		public void RemoveLeadingScrollBarMouseDown(MouseButtonEventHandler handler)
		{
			leadingScrollBarMouseDown -= handler;
		}

		public void AddTrailingScrollBarMouseDown(MouseButtonEventHandler handler)
		{
			trailingScrollBarMouseDown += handler;
		}

		public void RemoveTrailingScrollBarMouseDown(MouseButtonEventHandler handler)
		{
			trailingScrollBarMouseDown -= handler;
		}

		protected void RaiseLeadingScrollBarMouseDown(MouseButtonEventArgs e)
		{
			leadingScrollBarMouseDown?.Invoke(this, e);
		}

		protected void RaiseTrailingScrollBarMouseDown(MouseButtonEventArgs e)
		{
			trailingScrollBarMouseDown?.Invoke(this, e);
		}

		private void OnVerticalScrollBarPreviewMouseDown(object sender, MouseButtonEventArgs args)
		{
			RaiseLeadingScrollBarMouseDown(args);
		}
	}
}
