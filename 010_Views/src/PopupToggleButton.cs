/*
 * Provides a toggle button whose checked state opens and closes a popup that holds content from
 * the subclass. The button's Content is one of two arrow paths chosen by IsChecked, and
 * SetExpanded swaps the shapes of both paths. When the popup closes by itself, the button unchecks
 * only if the mouse is not over it. isHandlingClose stops that uncheck from closing the popup a
 * second time. Opening and Opened events are raised around each open.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Shapes;

internal abstract class PopupToggleButton :
	ToggleButton
{
	/// <summary>
	/// Called once from the base constructor, before the subclass constructor body runs, so it
	/// cannot rely on fields the subclass sets there.
	/// </summary>
	protected abstract UIElement CreateContent();

	private readonly Path checkedArrow;
	private readonly Path uncheckedArrow;
	protected Popup popup;
	private readonly Border menuBorder;
	private bool isExpanded;
	/// <summary>
	/// True only while OnPopupClosed runs, so the Close reached through IsChecked = false and
	/// OnUnchecked returns early.
	/// </summary>
	private bool isHandlingClose;

	public PopupToggleButton()
	{
		Width = 24;
		Height = 24;
		// FindResource throws if the key cannot be found, so these templates and brushes must be
		// in scope when the button is built.
		Template = (ControlTemplate)FindResource("NavigationButtonControlTemplate");
		Path checkedPath;
		(checkedPath = new Path())
																					.Focusable = false;
		checkedPath.Fill = (System.Windows.Media.Brush)FindResource("NavigationButtonArrowFill");
		checkedPath.HorizontalAlignment = HorizontalAlignment.Center;
		checkedPath.VerticalAlignment = VerticalAlignment.Center;
		checkedArrow = checkedPath;
		Path path;
		(path = new Path()).Focusable = false;
		path.Fill = (System.Windows.Media.Brush)FindResource("NavigationButtonArrowFill");
		path.HorizontalAlignment = HorizontalAlignment.Center;
		path.VerticalAlignment = VerticalAlignment.Center;
		uncheckedArrow = path;
		menuBorder = ControlFactory.CreateBorder(CreateContent(), "NavigationButtonMenuControlTemplate", "borderTemplate", null, null, null, null);
		// StaysOpen = false lets a click outside close the popup, which raises Closed and reaches
		// OnPopupClosed.
		popup = new Popup
		{
			Child = menuBorder,
			Focusable = false,
			StaysOpen = false,
			PlacementTarget = this,
			Placement = PlacementMode.Bottom,
			HorizontalAlignment = HorizontalAlignment.Left
		};
		popup.Closed += OnPopupClosed;
		// The paths get their geometry before the first UpdateArrow picks one of them.
		SetExpanded(false);
		UpdateArrow();
	}

	protected override void OnChecked(RoutedEventArgs e)
	{
		Open();
		base.OnChecked(e);
	}

	protected override void OnUnchecked(RoutedEventArgs e)
	{
		Close();
		base.OnUnchecked(e);
	}

	private void OnPopupClosed(object sender, EventArgs e)
	{
		isHandlingClose = true;
		// A click on the button itself is left to the toggle, so the button does not uncheck here
		// and then recheck at once. A click elsewhere unchecks it, which runs OnUnchecked and
		// Close, and Close returns early.
		if (this != Mouse.DirectlyOver && !(Mouse.DirectlyOver is System.Windows.Media.Visual over && this.IsAncestorOf(over)))
		{
			IsChecked = false;
		}
		isHandlingClose = false;
		UpdateArrow();
	}

	private void UpdateArrow()
	{
		// IsChecked.Value throws if the button is ever in the null, three-state position.
		Content = IsChecked!.Value ? checkedArrow : uncheckedArrow;
	}

	public bool GetIsExpanded()
	{
		return isExpanded;
	}

	/// <summary>
	/// UpdateArrow is not needed here because Content already holds one of these Path objects, so
	/// changing its Data redraws the arrow.
	/// </summary>
	public void SetExpanded(bool expanded)
	{
		isExpanded = expanded;
		if (isExpanded)
		{
			uncheckedArrow.Data = System.Windows.Media.Geometry.Parse("M1002 512l-470-362v268H0v188h532v268z");
			checkedArrow.Data = System.Windows.Media.Geometry.Parse("M992.289 483.3815 L362.0045 0 0 0 521.253 483.3815 0 1000 362.0045 1000 L992.289 483.3815 Z");
			return;
		}
		uncheckedArrow.Data = System.Windows.Media.Geometry.Parse("M122.625 1000H0l378.375-483.375L0 0h122.625L500.25 483.375 122.625 1000z");
		checkedArrow.Data = System.Windows.Media.Geometry.Parse("M999.95,265.825L315.117,999.88l-120.15-120.15l509.325-508.275L194.825,0 L316.59,0L999.95,265.825L999.95,265.825z");
	}

	public void Open()
	{
		// Opening is raised before IsOpen is set so handlers can prepare the content, and Opened
		// after.
		OnOpening(EventArgs.Empty);
		popup.IsOpen = true;
		UpdateArrow();
		OnOpened(EventArgs.Empty);
	}

	public void Close()
	{
		if (isHandlingClose)
		{
			return;
		}
		popup.IsOpen = false;
		UpdateArrow();
	}

	private EventHandler? opening;

	/// <summary>
	/// Lock-free subscribe: the combined delegate is stored only if the field still holds the value
	/// that was read, and otherwise the loop retries with the newer value.
	/// </summary>
	public void AddOpening(EventHandler handler)
	{
		EventHandler eventHandler = opening;
		EventHandler eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler value = (EventHandler)Delegate.Combine(eventHandler2, handler);
			eventHandler = System.Threading.Interlocked.CompareExchange(ref opening, value, eventHandler2);
		} while (eventHandler != eventHandler2);
	}

	/// <summary>
	/// Delegate.Remove leaves the list unchanged when the handler was never added, so removing an
	/// unknown handler is harmless.
	/// </summary>
	public void RemoveOpening(EventHandler handler)
	{
		EventHandler eventHandler = opening;
		EventHandler eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler value = (EventHandler)Delegate.Remove(eventHandler2, handler);
			eventHandler = System.Threading.Interlocked.CompareExchange(ref opening, value, eventHandler2);
		} while (eventHandler != eventHandler2);
	}

	private EventHandler? opened;

	/// <summary>
	/// Same compare-and-swap loop as AddOpening, applied to the opened field.
	/// </summary>
	public void AddOpened(EventHandler handler)
	{
		EventHandler eventHandler = opened;
		EventHandler eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler value = (EventHandler)Delegate.Combine(eventHandler2, handler);
			eventHandler = System.Threading.Interlocked.CompareExchange(ref opened, value, eventHandler2);
		} while (eventHandler != eventHandler2);
	}

	public void RemoveOpened(EventHandler handler)
	{
		EventHandler eventHandler = opened;
		EventHandler eventHandler2;
		do
		{
			eventHandler2 = eventHandler;
			EventHandler value = (EventHandler)Delegate.Remove(eventHandler2, handler);
			eventHandler = System.Threading.Interlocked.CompareExchange(ref opened, value, eventHandler2);
		} while (eventHandler != eventHandler2);
	}

	/// <summary>
	/// Overrides that skip the base call stop the event from reaching subscribers.
	/// </summary>
	protected virtual void OnOpening(EventArgs e)
	{
		opening?.Invoke(this, e);
	}

	protected virtual void OnOpened(EventArgs e)
	{
		opened?.Invoke(this, e);
	}
}
