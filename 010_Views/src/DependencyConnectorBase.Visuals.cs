using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

/// <summary>
/// The visuals of a dependency connector: the route line, the arrow tips and the label at the end of the route,
/// which the highlighter puts on the group canvas (GetVisualElements); the label shows the dependency's name
/// (GetProjectLabels' second label, else the default title) over the default subtitle, opens the action's popup
/// on the mouse and the context menu on a right click. A connector under the mouse, or whose menu is open, is
/// drawn highlighted; Refresh redraws it for that state.
/// </summary>
internal abstract partial class DependencyConnectorBase
{
	private const double NormalThickness = 1.0;
	private const double HighlightThickness = 2.0;

	private void InitializeVisuals()
	{
		var stroke = (Brush)Application.Current.FindResource("HighlightStroke");
		SetDependencyPath(ControlFactory.CreatePath(stroke, NormalThickness, this));
		SetActionPath(ControlFactory.CreatePath(stroke, NormalThickness, this));

		var labels = GetActionLabels();
		var title = string.IsNullOrEmpty(labels.Item2) ? GetDefaultTitle() : labels.Item2;
		var subtitle = GetDefaultSubtitle();
		var text = ControlFactory.CreateTextBlock(string.IsNullOrEmpty(subtitle) ? title : title + "\n" + subtitle,
			new Thickness(4, 1, 4, 1), HorizontalAlignment.Left, VerticalAlignment.Center, false, false, false, null, null);
		var label = ControlFactory.CreateBorder(text, null, null, new Thickness(NormalThickness), null, new CornerRadius(2), null);
		label.BorderBrush = stroke;
		label.Background = Brushes.White;
		label.Tag = this;
		SetLabelBorder(label);

		_Popup = new NotificationPopup
		{
			PlacementTarget = label,
			Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom
		};
		_Popup.SetDetailsProvider(GetActionLabels);

		label.Loaded += (s, e) => Selector_OnLoadedSetupContextMenu();
		label.MouseEnter += Selector_OnMouseEnter;
		label.MouseLeave += Selector_OnMouseEnterInternal;
		label.MouseRightButtonUp += Selector_OnMouseRightButtonUp;
	}

	private void Selector_OnMouseEnter(object sender, MouseEventArgs e)
	{
		Selector_OnMouseEnterInternal(sender, e);

		if (Action != null)
			_Popup.ShowAction(Action, GetDependencyKind(), null, null, Action.DisplayName);
	}

	private void Selector_OnMouseRightButtonUp(object sender, MouseButtonEventArgs e)
	{
		// The menu is built when the label is loaded.
		if (_ContextMenu == null)
			return;

		_Popup.Hide();
		_ContextMenu.IsOpen = true;
		e.Handled = true;
	}

	/// <summary>
	/// The connector that kept its highlight while its menu was open is redrawn with the others.
	/// </summary>
	private void ContextMenu_Closed(object sender, RoutedEventArgs e)
	{
		GetDependencyHighlighter().RefreshAll();
	}

	/// <summary>
	/// Draws the route, the tips and the label highlighted while the label is under the mouse or the menu is open.
	/// </summary>
	public void Refresh()
	{
		var highlighted = GetLabelBorder().IsMouseOver || (_ContextMenu != null && _ContextMenu.IsOpen);
		var thickness = highlighted ? HighlightThickness : NormalThickness;

		GetDependencyPath().StrokeThickness = thickness;
		GetActionPath().StrokeThickness = thickness;
		GetLabelBorder().BorderThickness = new Thickness(thickness);
	}

	/// <summary>
	/// Takes the connector's elements off its group canvas and lets go of its popup and menu; the highlighter
	/// keeps the connector in its list.
	/// </summary>
	public void RemoveFromCanvasAndClear()
	{
		_Popup.Hide();
		if (_ContextMenu != null)
			_ContextMenu.IsOpen = false;

		foreach (var element in GetVisualElements())
			GetCanvas().Children.Remove(element);

		GetDependencyPath().Data = null;
		GetActionPath().Data = null;
	}
}
