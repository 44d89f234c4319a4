/*
 * Header strip for a filter facet: a facet-type menu button, a title and a close button in a dock
 * panel, with a background that follows IsSelected. It reports user actions to its owner through
 * three events. FacetChosen carries the facet type of the clicked menu item, and CloseRequested
 * comes from the close button. DragStarted fires once per left-button press, after the pointer has
 * moved past the drag threshold. When the menu opens, it reads the enclosing FilterControl to tick
 * the item that matches the current facet view and to enable the items only when the filter is
 * ready.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.Wpf.Common.Utils;
using Morph.Filters;
using Morph.Controls;
using System.Threading;
using MenuItem = System.Windows.Controls.MenuItem;
namespace Views;
internal sealed class FilterFacetHeader : UserControl
{
	private readonly DockPanel _dockPanel;
	private readonly TextBlock _titleText;
	private readonly ImageButton _closeButton;
	/// <summary>
	/// Drives the background choice; kept separate so UpdateBackground can run without an argument.
	/// </summary>
	private bool _isSelected;
	private FacetMenuHost _facetMenu;
	private MenuItem _basicItem;
	private MenuItem _profilerItem;
	private MenuItem _timePeriodsItem;
	private MenuItem _thresholdsItem;
	private MenuItem _textLengthItem;
	private MenuItem _regexItem;
	/// <summary>
	/// Where the left button went down inside this header; null when no drag can start.
	/// </summary>
	private Point? _mouseDownPosition;
	private MouseEventHandler _dragStarted;
	private ObjectEventHandler<FilterFacetType> _facetChosen;
	private EventHandler _closeRequested;
	public FilterFacetHeader()
	{
		// The facet menu is added first and the title last, so the title sits between the menu and
		// the right-docked close button.
		_dockPanel = ControlFactory.CreateDockPanel(true, null, null);
		base.Content = _dockPanel;
		CreateFacetMenu();
		_closeButton = ControlFactory.CreateImageButton(ResourceLoader.GetImage("=control buttons;p;puru;feefv"), "iy;20", 20.0, 20.0, 16.0, 16.0, new Thickness(2.0), null, null, true, System.Windows.HorizontalAlignment.Left, VerticalAlignment.Center, null, null, OnCloseButtonClick);
		_closeButton.ImageMargin = 0.0;
		_closeButton.Focusable = false;
		DockPanel.SetDock(_closeButton, Dock.Right);
		_dockPanel.Children.Add(_closeButton);
		string title = String.Empty;
		// FindResource throws if no resource with this key is reachable from this control.
		Brush color = (Brush)base.FindResource("FilterNameColor");
		_titleText = ControlFactory.CreateTextBlock(title, null, System.Windows.HorizontalAlignment.Stretch, VerticalAlignment.Center, false, true, false, color, null);
		_titleText.Padding = new Thickness(4.0, 0.0, 4.0, 0.0);
		_dockPanel.Children.Add(_titleText);
        // Applies the unselected background at creation, since nothing else sets it before
        // IsSelected is first assigned.
        UpdateBackground();
	}
	private static readonly Brush SelectedBackground;
	private static readonly Brush NormalBackground;
	private void OnCloseButtonClick(object sender, RoutedEventArgs e)
	{
		RaiseCloseRequested();
	}
	public string Title
	{
		get
		{
			return _titleText.Text;
		}
		set
		{
			_titleText.Text = value;
		}
	}
	public FilterControl GetFilterControl()
	{
		// Walks up the visual tree from this header, so the result depends on where the header is
		// hosted at call time.
		return WpfUtil.FindParentByType<FilterControl>(this);
	}
	public bool IsSelected
	{
		get
		{
			return _isSelected;
		}
		set
		{
			_isSelected = value;
			// Runs on every assignment, even when the value does not change.
			UpdateBackground();
		}
	}
	private void CreateFacetMenu()
	{
	    _facetMenu = new FacetMenuHost();
        _facetMenu.SetIconMargin(2);
        _facetMenu.ImageMargin = 0;
        _facetMenu.TextMargin = 0;
		_facetMenu.Focusable = false;
		_facetMenu.SetIconFill(Brushes.White);
		_facetMenu.SetIconChecked(true);
		_facetMenu.ToolTip = "8TX5F6N75<Click to make a selection>";
		// Hooks the menu that FacetMenuHost created in its constructor; assigning a new Menu later
		// would drop this handler and the items added below.
		_facetMenu.Menu.Opened += OnMenuOpened;
		_basicItem = ControlFactory.CreateMenuItem("aARGKMPZT:Basic Analysis", OnFacetMenuItemClick, FilterFacetType.Basic, null, "eI46<Filter Type>");
		_profilerItem = ControlFactory.CreateMenuItem("Z992K:Profiler Analysis", OnFacetMenuItemClick, FilterFacetType.Profiler, null, "eI46<Filter Type>");
		_timePeriodsItem = ControlFactory.CreateMenuItem("=t time;period;a", OnFacetMenuItemClick, FilterFacetType.TimePeriods, null, "eI46<Filter Type>");
		_thresholdsItem = ControlFactory.CreateMenuItem("MP9HQM5PDES:Threshold Analysis", OnFacetMenuItemClick, FilterFacetType.Thresholds, null, "eI46<Filter Type>");
		_textLengthItem = ControlFactory.CreateMenuItem("=t text;length;patterns", OnFacetMenuItemClick, FilterFacetType.TextLength, null, "eI46<Filter Type>");
		_regexItem = ControlFactory.CreateMenuItem("YF84N6Y466SBGWMHHV3NE:Regex Analysis", OnFacetMenuItemClick, FilterFacetType.Regex, null, "eI46<Filter Type>");
		_facetMenu.Menu.Items.Add(_basicItem);
		_facetMenu.Menu.Items.Add(_profilerItem);
		_facetMenu.Menu.Items.Add(_timePeriodsItem);
		_facetMenu.Menu.Items.Add(_thresholdsItem);
		_facetMenu.Menu.Items.Add(_textLengthItem);
		_facetMenu.Menu.Items.Add(_regexItem);
		_dockPanel.Children.Add(_facetMenu);
	}
	private void OnMenuOpened(object sender, RoutedEventArgs e)
	{
		// Each item is ticked by the runtime type of the current facet view, so at most one of
		// these checks can be true for a given view.
		_basicItem.IsChecked = GetFilterControl().FacetView is Morph.CSContracts.Facets.BasicFacetView;
		_profilerItem.IsChecked = GetFilterControl().FacetView is Morph.CSContracts.Facets.ProfilerFacetView;
		_timePeriodsItem.IsChecked = GetFilterControl().FacetView is Morph.CSContracts.Facets.TimePeriodsFacetView;
		_thresholdsItem.IsChecked = GetFilterControl().FacetView is Morph.CSContracts.Facets.ThresholdsFacetView;
		_textLengthItem.IsChecked = GetFilterControl().FacetView is Morph.CSContracts.Facets.TextLengthFacetView;
		_regexItem.IsChecked = GetFilterControl().FacetView is Morph.CSContracts.Facets.RegexFacetView;
		// All six items are enabled or disabled together, depending only on whether the filter's
		// state is Ready.
		WpfUtil.EnableControls(GetFilterControl().State == FilterControlState.Ready, _basicItem, _profilerItem, _timePeriodsItem, _thresholdsItem, _textLengthItem, _regexItem);
	}
	private void OnFacetMenuItemClick(object sender, RoutedEventArgs e)
	{
		MenuItem menuItem = (MenuItem)sender;
        // Tag is unboxed as a FilterFacetType, so a sender whose Tag holds anything else throws.
        RaiseFacetChosen(new ObjectEventArgs<FilterFacetType>((FilterFacetType)menuItem.Tag));
	}
	protected override void OnMouseDown(MouseButtonEventArgs e)
	{
		// Only a left-button press arms a drag, so drags must start inside this header.
		if (e.LeftButton == MouseButtonState.Pressed)
		{
			_mouseDownPosition = e.GetPosition(this);
		}
		base.OnMouseDown(e);
	}
	protected override void OnMouseUp(MouseButtonEventArgs e)
	{
		// Any button release disarms the drag, so a later move with the button up cannot start
		// one.
		_mouseDownPosition = null;
		base.OnMouseUp(e);
	}
	protected override void OnMouseMove(MouseEventArgs e)
	{
		// A drag needs the button still down, a recorded press and movement past the threshold
		// measured from that press.
		if (e.LeftButton == MouseButtonState.Pressed && _mouseDownPosition.HasValue && WpfHelpers.IsDragBeyondThreshold(e.GetPosition(this), _mouseDownPosition.Value, null, null))
		{
			// Cleared before raising, so one press yields at most one DragStarted.
			_mouseDownPosition = null;
            RaiseDragStarted(e);
		}
		// Every move over the header is marked handled, including moves that do not start a drag.
		e.Handled = true;
	}
	public event MouseEventHandler DragStarted
	{
		add
		{
			// The add and remove accessors retry the CompareExchange until no other thread has
			// changed the field between the read and the swap. Removing a handler that is not
			// subscribed leaves the list as it was.
			MouseEventHandler mouseEventHandler = _dragStarted;
			MouseEventHandler mouseEventHandler2;
			do
			{
				mouseEventHandler2 = mouseEventHandler;
				MouseEventHandler value2 = (MouseEventHandler)Delegate.Combine(mouseEventHandler2, value);
				mouseEventHandler = Interlocked.CompareExchange(ref _dragStarted, value2, mouseEventHandler2);
			}
			while ((object)mouseEventHandler != mouseEventHandler2);
		}
		remove
		{
			MouseEventHandler mouseEventHandler = _dragStarted;
			MouseEventHandler mouseEventHandler2;
			do
			{
				mouseEventHandler2 = mouseEventHandler;
				MouseEventHandler value2 = (MouseEventHandler)Delegate.Remove(mouseEventHandler2, value);
				mouseEventHandler = Interlocked.CompareExchange(ref _dragStarted, value2, mouseEventHandler2);
			}
			while ((object)mouseEventHandler != mouseEventHandler2);
		}
	}
	protected void RaiseDragStarted(MouseEventArgs e)
	{
		// The field is read once, so raising with no subscribers does nothing.
		_dragStarted?.Invoke(this, e);
	}

	public static Brush GetSelectedBackground()
	{
		return SelectedBackground;
	}
	public static Brush GetNormalBackground()
	{
		return NormalBackground;
	}
	private void UpdateBackground()
	{
		// Picks one of the two shared static brushes, so every header uses the same instances.
		base.Background = _isSelected ? GetSelectedBackground() : GetNormalBackground();
	}
	public event ObjectEventHandler<FilterFacetType> FacetChosen
	{
		add
		{
			ObjectEventHandler<FilterFacetType> objectEventHandler = _facetChosen;
			ObjectEventHandler<FilterFacetType> objectEventHandler2;
			do
			{
				objectEventHandler2 = objectEventHandler;
				ObjectEventHandler<FilterFacetType> value2 = (ObjectEventHandler<FilterFacetType>)Delegate.Combine(objectEventHandler2, value);
				objectEventHandler = Interlocked.CompareExchange(ref _facetChosen, value2, objectEventHandler2);
			}
			while ((object)objectEventHandler != objectEventHandler2);
		}
		remove
		{
			ObjectEventHandler<FilterFacetType> objectEventHandler = _facetChosen;
			ObjectEventHandler<FilterFacetType> objectEventHandler2;
			do
			{
				objectEventHandler2 = objectEventHandler;
				ObjectEventHandler<FilterFacetType> value2 = (ObjectEventHandler<FilterFacetType>)Delegate.Remove(objectEventHandler2, value);
				objectEventHandler = Interlocked.CompareExchange(ref _facetChosen, value2, objectEventHandler2);
			}
			while ((object)objectEventHandler != objectEventHandler2);
		}
	}

	public event EventHandler CloseRequested
	{
		add
		{
			EventHandler eventHandler = _closeRequested;
			EventHandler eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler value2 = (EventHandler)Delegate.Combine(eventHandler2, value);
				eventHandler = Interlocked.CompareExchange(ref _closeRequested, value2, eventHandler2);
			}
			while ((object)eventHandler != eventHandler2);
		}
		remove
		{
			EventHandler eventHandler = _closeRequested;
			EventHandler eventHandler2;
			do
			{
				eventHandler2 = eventHandler;
				EventHandler value2 = (EventHandler)Delegate.Remove(eventHandler2, value);
				eventHandler = Interlocked.CompareExchange(ref _closeRequested, value2, eventHandler2);
			}
			while ((object)eventHandler != eventHandler2);
		}
	}
	protected void RaiseFacetChosen(ObjectEventArgs<FilterFacetType> e)
	{
		_facetChosen?.Invoke(this, e);
	}
	protected void RaiseCloseRequested()
	{
		_closeRequested?.Invoke(this, EventArgs.Empty);
	}
}
