using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;

namespace App.Controls;

/// <summary>
/// ScrollViewer with click-and-drag scrolling and edge auto-scrolling
/// </summary>
internal class DragScrollViewer : ScrollViewer
{
	#region Private Attributes

	/// <summary>
	/// Drag scrolling stays off until SetDragEnabled(true) is called.
	/// </summary>
	private bool dragEnabled;
	/// <summary>
	/// This is used as the auto-scroll timer interval in ms and not as a scroll distance.
	/// </summary>
	private int lineStep = 1;

	// Scroll bar speeds
	private int edgeZone = 70;
	/// <summary>
	/// Pixels moved on each auto-scroll tick; the scroll speed is this value divided by lineStep.
	/// </summary>
	private int wheelStep = 16;

	// mouse scrolling
	private Point lastDragPosition;
	private Cursor? savedCursor;
	private bool isDragging;
	private Brush? backgroundBrush;
	/// <summary>
	/// Press point, kept until the pointer moves past the drag threshold; null means no drag can
	/// start from this press.
	/// </summary>
	private Point? dragOrigin;
	private System.Windows.Controls.Orientation orientation = System.Windows.Controls.Orientation.Vertical;
	private ScrollBar? verticalScrollBar;
	private ScrollBar? horizontalScrollBar;
	private DispatcherTimer? autoScrollTimer;
	private int autoScrollDirection;
	private Grid? scrollBarJunction;
	/// <summary>
	/// Becomes true only after a drag has actually moved the content, so callers can tell a click
	/// from a drag.
	/// </summary>
	private bool isDragActive;

	#endregion Private Attributes

	#region Method Overloads

	/// <summary>
	/// Override the OnInitialized method to apply the template and look up its scroll bars
	/// </summary>
	/// <param name="e">EventArgs</param>
	protected override void OnInitialized(EventArgs e)
	{
		// Check if we're in DesignMode
		if (WpfUtil.IsDesignMode())
		{
			// The template and scroll-bar lookup are skipped in design mode, so the scroll-bar
			// fields stay null there.
			base.OnInitialized(e);
			return;
		}

		// Define the Template
		this.Template = (ControlTemplate)this.FindResource("MorphViewerTemplate");
		// The template must be applied before FindName can locate the PART_ elements.
		this.ApplyTemplate();

		// Find the VerticalScrollBar in the Template
		this.verticalScrollBar = (ScrollBar)this.Template.FindName("PART_VerticalScrollBar", this);

		// Find the HorizontalScrollBar in the Template
		this.horizontalScrollBar = (ScrollBar)this.Template.FindName("PART_HorizontalScrollBar", this);

		// Forward the PreviewMouseDown events of the scroll bars
		this.verticalScrollBar.PreviewMouseDown += this.OnVerticalScrollBarPreviewMouseDown;
		// The template must contain both scroll-bar parts and the junction Grid, or the casts or
		// the subscriptions below fail.
		this.horizontalScrollBar.PreviewMouseDown += this.OnHorizontalScrollBarPreviewMouseDown;

		// Find the Grid in the Template
		this.scrollBarJunction = (Grid)this.Template.FindName("PART_ScrollBarJunction", this);

		// Apply the background to the scroll bar junction
		if (this.backgroundBrush is not null)
		{
			// A background set before initialization is applied here, because SetBackground could
			// not reach the junction yet.
			this.scrollBarJunction.Background = this.backgroundBrush;
		}

		base.OnInitialized(e);
	}

	/// <summary>
	/// Override OnMouseLeftButtonDown for a Click and Drag ScrollViewer
	/// </summary>
	/// <param name="e">MouseEventArgs</param>
	protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
	{
		// Set Orgin - StartPoint
		this.dragOrigin = e.GetPosition(this);

		// Each press starts with the moved flag cleared.
		this.SetDragActive(false);

		base.OnMouseLeftButtonDown(e);
	}

	/// <summary>
	/// Override OnMouseMove for a Click and Drag ScrollViewer
	/// </summary>
	/// <param name="e">MouseEventArgs</param>
	protected override void OnMouseMove(MouseEventArgs e)
	{
		if (e.LeftButton == MouseButtonState.Pressed)
		{
			Point position = e.GetPosition(this);
			// Once a drag is under way, every move while the button is held scrolls the content.
			if (this.IsDragging())
			{
				// Drag Mouse ScrollViewer
				this.PerformDrag(position);
			}
			else if (this.dragOrigin.HasValue && WpfHelpers.IsDragBeyondThreshold(position, this.dragOrigin.Value, 10.0, 10.0))
			{
				// The origin is cleared after the first move past the threshold, so there is only
				// one try to start a drag for each press.
				this.dragOrigin = null;
				if (this.CanStartDrag(position))
				{
					this.BeginDrag(position);
				}
			}
		}
		base.OnMouseMove(e);
	}

	/// <summary>
	/// Override OnMouseLeftButtonUp for a Click and Drag ScrollViewer.
	/// </summary>
	/// <param name="e">MouseButtonEventArgs</param>
	protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
	{
		// End of Mouse Scrolling
		if (this.IsDragging())
		{
			// Release MouseCapture from the ScrollableObject
			this.EndDrag();
		}
		base.OnMouseLeftButtonUp(e);
	}

	#endregion Method Overloads

	#region Public Methods

	/// <summary>
	/// Method to get the BackgroundBrush of the ScrollViewer
	/// </summary>
	/// <returns>Brush BackgroundBrush</returns>
	public Brush? GetBackground()
		=> this.backgroundBrush;

	/// <summary>
	/// Method set the BackgroundBrush of the ScrollViewer
	/// </summary>
	/// <param name="value">Input Brush</param>
	public void SetBackground(Brush? value)
	{
		// The brush is stored even before the template exists; OnInitialized applies it later.
		this.backgroundBrush = value;

		if (this.scrollBarJunction is not null)
		{
			// Apply the background to the scroll bar junction
			this.scrollBarJunction.Background = this.backgroundBrush;
		}
	}

	/// <summary>
	/// Method to get the ScrollViewer's ScrollBar SmallChange
	/// </summary>
	/// <returns></returns>
	public double GetPrimarySmallChange() =>
		this.verticalScrollBar.SmallChange;

	/// <summary>
	/// Method to set the ScollViewer's ScrollBar SmallChange
	/// </summary>
	/// <param name="value">Input Double for small change in the ScrollViewer</param>
	public void SetPrimarySmallChange(double value)
	{
		// These accessors use the scroll bars from the template and will throw if called before
		// OnInitialized or in design mode.
		this.verticalScrollBar.SmallChange = value;
	}

	/// <summary>
	/// Method to get ScrollViewer's ScollBar LargeChange
	/// </summary>
	/// <returns></returns>
	public double GetPrimaryLargeChange() =>
		this.verticalScrollBar.LargeChange;

	/// <summary>
	/// Method to set the ScrollViewer's ScollBar LargeChange
	/// </summary>
	/// <param name="value">Input Double for large change in the ScrollViewer</param>
	public void SetPrimaryLargeChange(double value)
	{
		this.verticalScrollBar.LargeChange = value;
	}

	/// <summary>
	/// Method to get the ScrollViewer's ScrollBar SmallChange
	/// </summary>
	/// <returns></returns>
	public double GetSecondarySmallChange() =>
		this.horizontalScrollBar.SmallChange;

	/// <summary>
	/// Method to set the ScollViewer's ScrollBar SmallChange
	/// </summary>
	/// <param name="value">Input Double for small change in the ScrollViewer</param>
	public void SetSecondarySmallChange(double value)
	{
		this.horizontalScrollBar.SmallChange = value;
	}

	/// <summary>
	/// Method to get ScrollViewer's ScollBar LargeChange
	/// </summary>
	/// <returns></returns>
	public double GetSecondaryLargeChange() =>
		this.horizontalScrollBar.LargeChange;

	/// <summary>
	/// Method to set the ScrollViewer's ScollBar LargeChange
	/// </summary>
	/// <param name="value">Input Double for LargeChange in the ScrollViewer</param>
	public void SetSecondaryLargeChange(double value)
	{
		this.horizontalScrollBar.LargeChange = value;
	}

	/// <summary>
	/// Method to get the content of the ScrollViewer
	/// </summary>
	/// <returns></returns>
	private FrameworkElement? GetContentElement()
	{
		return this.Content as FrameworkElement;
	}

	/// <summary>
	/// Method to disable the ScrollViewer
	/// </summary>
	public void DisableScrollBars()
	{
		this.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
		this.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
	}

	/// <summary>
	/// Method to get Timer Interval in ms
	/// </summary>
	/// <returns></returns>
	public int GetLineStep() =>
		this.lineStep;

	/// <summary>
	/// Method to set Timer Interval in ms
	/// </summary>
	/// <param name="value">Timer Interval in ms</param>
	public void SetLineStep(int value)
	{
		this.lineStep = value;
	}

	/// <summary>
	/// Method to get auto-scroll area size in px
	/// </summary>
	/// <returns></returns>
	public int GetEdgeZone() =>
		this.edgeZone;

	/// <summary>
	/// Method to set auto-scroll area size in px
	/// (changes size of the scroll area)
	/// </summary>
	/// <param name="value">auto-scroll area size in px</param>
	public void SetEdgeZone(int value)
	{
		this.edgeZone = value;
	}

	/// <summary>
	/// Metho to get auto-scroll step value in px
	/// (changes speed of the auto-scroll)
	/// </summary>
	/// <returns></returns>
	public int GetWheelStep() =>
		this.wheelStep;

	/// <summary>
	/// Method to set auto-scroll step value in px
	/// (changes speed of the auto-scroll)
	/// </summary>
	/// <param name="value">auto-scroll step value in px</param>
	public void SetWheelStep(int value)
	{
		this.wheelStep = value;
	}

	/// <summary>
	/// Method to get the Orientation for the ScrollableArea
	/// </summary>
	/// <returns></returns>
	public System.Windows.Controls.Orientation GetOrientation() =>
		this.orientation;

	/// <summary>
	/// Method to set the Orientation for the ScrollableArea
	/// </summary>
	/// <param name="value"></param>
	public void SetOrientation(System.Windows.Controls.Orientation value)
	{
		this.orientation = value;
	}

	/// <summary>
	/// Method to start auto-scroll
	/// </summary>
	public void StartAutoScroll()
	{
		// Creates the timer but does not start it; ResumeAutoScroll enables it. The interval is
		// read at creation, so SetLineStep has no effect afterwards.
		this.autoScrollTimer = ControlFactory.CreateTimer(this.GetLineStep(), false, this.OnAutoScrollTick);
	}

	/// <summary>
	/// Method to enable the auto-scroll timer
	/// </summary>
	public void ResumeAutoScroll()
	{
		if (this.autoScrollTimer is not null)
		{
			// The direction is reset so that an old edge state never scrolls until the next
			// position update.
			this.autoScrollDirection = 0;
			this.autoScrollTimer.IsEnabled = true;
		}
	}

	/// <summary>
	/// Method to disable the auto-scroll timer
	/// </summary>
	public void PauseAutoScroll()
	{
		if (this.autoScrollTimer is not null)
		{
			this.autoScrollDirection = 0;
			this.autoScrollTimer.IsEnabled = false;
		}
	}

	/// <summary>
	/// Method to process drag'n'drop events over the scrollable area
	/// </summary>
	/// <param name="e">DragEventArgs</param>
	public void UpdateScrollZone(DragEventArgs e)
	{
		this.UpdateScrollDirection(e.GetPosition(this));
	}

	/// <summary>
	/// Method to process drag'n'drop events over the scrollable area
	/// </summary>
	/// <param name="point">Point</param>
	public void UpdateScrollDirection(Point point)
	{
		if (this.GetOrientation() == System.Windows.Controls.Orientation.Vertical)
		{
			// Edge zones only apply when the content overflows on this axis; otherwise the
			// direction is left unchanged.
			if (this.ExtentHeight > this.ViewportHeight)
			{
				// Both bounds are inclusive. With edgeZone 70 and a viewport height of 400, Y from
				// 0 to 70 scrolls up and Y from 330 to 400 scrolls down.
				if (NumberUtil.IsBetween(point.Y, 0.0, this.GetEdgeZone(), true, true))
				{
					// activate top auto-scroll
					this.autoScrollDirection = -1;
					return;
				}
				// When the viewport is less than twice edgeZone high, the zones overlap and the
				// top zone wins because it is checked first.
				if (NumberUtil.IsBetween(point.Y, this.ViewportHeight - this.GetEdgeZone(), this.ViewportHeight, true, true))
				{
					// activate bottom auto-scroll
					this.autoScrollDirection = 1;
					return;
				}

				// stop auto-scroll
				this.autoScrollDirection = 0;
				return;
			}
		}
		else if (this.ExtentWidth > this.ViewportWidth)
		{
			if (NumberUtil.IsBetween(point.X, 0.0, this.GetEdgeZone(), true, true))
			{
				// activate left auto-scroll
				this.autoScrollDirection = -1;
				return;
			}
			if (NumberUtil.IsBetween(point.X, this.ViewportWidth - this.GetEdgeZone(), this.ViewportWidth, true, true))
			{
				// activate right auto-scroll
				this.autoScrollDirection = 1;
				return;
			}

			// stop auto-scroll
			this.autoScrollDirection = 0;
		}
	}

	#endregion Public Methods

	#region Private Methods

	/// <summary>
	/// Method to scroll to destination
	/// </summary>
	/// <param name="sender">object</param>
	/// <param name="e">EventArgs</param>
	private void OnAutoScrollTick(object? sender, EventArgs e)
	{
		// Zero means the pointer is outside both edge zones, so the timer keeps ticking without
		// scrolling.
		if (this.autoScrollDirection == 0)
		{
			// autoscroll is disabled
			return;
		}

		// perform autoscroll
		if (this.GetOrientation() == System.Windows.Controls.Orientation.Vertical)
		{
			// Direction is -1 or +1, so each tick moves wheelStep pixels, for example 16 px every
			// lineStep ms.
			this.ScrollToVerticalOffset(this.VerticalOffset + (this.GetWheelStep() * this.autoScrollDirection));
			return;
		}
		this.ScrollToHorizontalOffset(this.HorizontalOffset + (this.GetWheelStep() * this.autoScrollDirection));
	}

	/// <summary>
	/// Method to get if Mouse Scrolling is enbaled
	/// </summary>
	/// <returns></returns>
	public bool GetDragEnabled() =>
		this.dragEnabled;

	/// <summary>
	/// Method to enable/disable Mouse Scrolling
	/// </summary>
	/// <param name="value">True to enable, and false to disable</param>
	public void SetDragEnabled(bool value)
	{
		this.dragEnabled = value;
	}

	/// <summary>
	/// Method to indicate if we're Mouse Scrolling
	/// </summary>
	/// <returns></returns>
	public bool IsDragging() =>
		this.isDragging;

	/// <summary>
	/// Method to set Mouse Scrolling
	/// </summary>
	/// <param name="value">True if we start scrolling, or else false</param>
	private void SetDragging(bool value)
	{
		this.isDragging = value;
	}

	public bool IsDragActive() =>
		this.isDragActive;

	private void SetDragActive(bool value)
	{
		this.isDragActive = value;
	}

	private bool CanStartDrag(Point position)
	{
		// Check if Mouse Scrolling is enabled & if the Content is not null
		if (this.GetDragEnabled() && this.GetContentElement() is not null)
		{
			// Check if the ScrollViewer is Scrollable
			if (this.ExtentWidth > this.ViewportWidth || this.ExtentHeight > this.ViewportHeight)
			{
				// Hit Test - See if the Click is on top of the ScrollableObject
				// or else don't turn Mouse Scrolling on
				return WpfUtil.ObjectFromPoint(this, position) == this.GetContentElement();
			}
		}

		// We're not Scrollable, so there is no point of MouseScrolling
		return false;
	}

	/// <summary>
	/// Method to start Mouse Scrolling
	/// </summary>
	/// <param name="position">Origin - StartPoint</param>
	private void BeginDrag(Point position)
	{
		if (!this.IsDragging())
		{
			// Cache the Cursor of the ScrollableArea
			this.savedCursor = this.GetContentElement().Cursor;

			// Set the the Origin - StartPoint
			this.lastDragPosition = position;

			// Capture the Mouse for the ScrollableArea
			this.GetContentElement().CaptureMouse();

			// Set attributes to begin Mouse Scrolling
			this.GetContentElement().Cursor = Cursors.ScrollAll;
			this.SetDragActive(false);
			this.SetDragging(true);
		}
	}

	/// <summary>
	/// Method to perform Mouse Scrolling
	/// </summary>
	/// <param name="position">Desination - EndPoint</param>
	private void PerformDrag(Point position)
	{
		// Find the displacement required
		double num = position.X - this.lastDragPosition.X;
		// Offsets move opposite to the pointer, so the content follows the mouse. Dragging down 5
		// px lowers VerticalOffset by 5.
		double num2 = position.Y - this.lastDragPosition.Y;

		// Determine which way to horizontally scorll
		if (num != 0.0)
		{
			this.ScrollToHorizontalOffset(this.HorizontalOffset - num);
		}

		// Determine which way to vertically scroll
		if (num2 != 0.0)
		{
			this.ScrollToVerticalOffset(this.VerticalOffset - num2);
		}

		// Next time in the loop make the new position old
		this.lastDragPosition = position;

		// Only a nonzero movement marks the drag as active, so a drag with no movement still
		// counts as a click.
		if (!this.IsDragActive() && (num != 0 || num2 != 0))
		{
			// Mark the drag as having moved the content
			this.SetDragActive(true);
		}
	}

	/// <summary>
	/// Method to end Mouse Scrolling
	/// </summary>
	private void EndDrag()
	{
		// Release MouseCapture from the ScrollableArea
		this.GetContentElement().ReleaseMouseCapture();

		// Restore the Cursor for the ScrollableArea
		this.GetContentElement().Cursor = this.savedCursor;

		// Set attributes to end Mouse Scrolling
		this.SetDragging(false);
	}

	#endregion Private Methods

	#region Events

	/// <summary>
	/// Handlers called when the vertical scroll bar is pressed
	/// </summary>
	private MouseButtonEventHandler? mouseDownHandler;

	/// <summary>
	/// Handlers called when the horizontal scroll bar is pressed
	/// </summary>
	private MouseButtonEventHandler? mouseUpHandler;

	/// <summary>
	/// Method to add a handler for the vertical scroll bar press
	/// </summary>
	/// <param name="value">Handler to add</param>
	public void AddMouseDownHandler(MouseButtonEventHandler value)
	{
		var handler = this.mouseDownHandler;
		MouseButtonEventHandler? currentHandler;

		do
		{
			currentHandler = handler;
			var combinedHandler = (MouseButtonEventHandler)Delegate.Combine(currentHandler, value);
			handler = Interlocked.CompareExchange(ref this.mouseDownHandler, combinedHandler, currentHandler);
		}
		while (handler != currentHandler);
	}

	/// <summary>
	/// Method to remove a handler for the vertical scroll bar press
	/// </summary>
	/// <param name="value">Handler to remove</param>
	public void RemoveMouseDownHandler(MouseButtonEventHandler value)
	{
		var handler = this.mouseDownHandler;
		MouseButtonEventHandler? currentHandler;

		do
		{
			currentHandler = handler;
			var removedHandler = (MouseButtonEventHandler?)Delegate.Remove(currentHandler, value);
			handler = Interlocked.CompareExchange(ref this.mouseDownHandler, removedHandler, currentHandler);
		}
		while (handler != currentHandler);
	}

	/// <summary>
	/// Method to add a handler for the horizontal scroll bar press
	/// </summary>
	/// <param name="value">Handler to add</param>
	public void AddMouseUpHandler(MouseButtonEventHandler value)
	{
		var handler = this.mouseUpHandler;
		MouseButtonEventHandler? currentHandler;

		do
		{
			currentHandler = handler;
			var combinedHandler = (MouseButtonEventHandler)Delegate.Combine(currentHandler, value);
			handler = Interlocked.CompareExchange(ref this.mouseUpHandler, combinedHandler, currentHandler);
		}
		while (handler != currentHandler);
	}

	/// <summary>
	/// Method to remove a handler for the horizontal scroll bar press
	/// </summary>
	/// <param name="value">Handler to remove</param>
	public void RemoveMouseUpHandler(MouseButtonEventHandler value)
	{
		var handler = this.mouseUpHandler;
		MouseButtonEventHandler? currentHandler;

		do
		{
			currentHandler = handler;
			var removedHandler = (MouseButtonEventHandler?)Delegate.Remove(currentHandler, value);
			handler = Interlocked.CompareExchange(ref this.mouseUpHandler, removedHandler, currentHandler);
		}
		while (handler != currentHandler);
	}

	/// <summary>
	/// Method to call the vertical scroll bar handlers
	/// </summary>
	/// <param name="e">MouseButtonEventArgs</param>
	protected virtual void OnScrollBarMouseDown(MouseButtonEventArgs e)
	{
		this.mouseDownHandler?.Invoke(this, e);
	}

	/// <summary>
	/// Method to call the horizontal scroll bar handlers
	/// </summary>
	/// <param name="e">MouseButtonEventArgs</param>
	protected virtual void OnScrollBarMouseUp(MouseButtonEventArgs e)
	{
		this.mouseUpHandler?.Invoke(this, e);
	}

	/// <summary>
	/// A vertical scroll-bar press raises the mouse-down handlers.
	/// </summary>
	private void OnVerticalScrollBarPreviewMouseDown(object sender, MouseButtonEventArgs e)
	{
		this.OnScrollBarMouseDown(e);
	}

	/// <summary>
	/// A horizontal scroll-bar press raises the mouse-up handlers, even though it is a press event.
	/// </summary>
	private void OnHorizontalScrollBarPreviewMouseDown(object sender, MouseButtonEventArgs e)
	{
		this.OnScrollBarMouseUp(e);
	}

	#endregion Events
}
