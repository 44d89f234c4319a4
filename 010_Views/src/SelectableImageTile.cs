/*
 * Button tile that shows an icon, text and badge through an inner IconTextTile and paints its own
 * selection and hover colours on the template's content border. Most accessors forward straight to
 * one inner tile member each. When the Tag holds an action with a table, hovering shows one popup
 * shared by every tile, created on first use, and leaving or pressing such a tile hides it.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Morph.CSContracts.Actions;
using Views;

internal sealed class SelectableImageTile : DragInitiatingButton
{
	private readonly IconTextTile _Tile;
	private Border _Border;
	private bool _IsSelected;
	/// <summary>
	/// Static, so every tile shares one popup instance; it stays null until a tile with an action
	/// that has a table is first hovered.
	/// </summary>
	private static ActionDetailsView _SharedPopup;

	public SelectableImageTile()
	{
		HorizontalContentAlignment = HorizontalAlignment.Stretch;
		VerticalContentAlignment = VerticalAlignment.Stretch;
		_Tile = new IconTextTile { Margin = new Thickness(2) };
		Content = _Tile;
		Template = (ControlTemplate)FindResource("AvalonDockTabItemStyle");
		FocusVisualStyle = (Style)FindResource("RectangleButtonNoKeyboardFocusVisualStyle");
		// Applying the template now runs OnApplyTemplate, so _Border is set before any selection
		// or hover update uses it.
		ApplyTemplate();
	}

	public override void OnApplyTemplate()
	{
		// The template must contain a Border named ContentBorder; its thickness is zeroed so the
		// tile draws without a frame.
		_Border = (Border)GetTemplateChild("ContentBorder");
		_Border.BorderThickness = new Thickness(0);
		base.OnApplyTemplate();
	}

	public ImageSource Image
	{
		get => _Tile.Image;
		set => _Tile.Image = value;
	}

	/// <summary>
	/// Reads the inner tile's icon width.
	/// </summary>
	public double GetScale()
	{
		return _Tile.GetIconWidth();
	}

	public void SetScale(double value)
	{
		_Tile.SetIconWidth(value);
	}

	/// <summary>
	/// Reads the inner tile's icon height.
	/// </summary>
	public double GetOpacity()
	{
		return _Tile.GetIconHeight();
	}

	public void SetOpacity(double value)
	{
		_Tile.SetIconHeight(value);
	}

	public ImageSource GetIcon()
	{
		return _Tile.GetBadgeImage();
	}

	public void SetIcon(ImageSource value)
	{
		_Tile.SetBadgeImage(value);
	}

	public string Text
	{
		get => _Tile.Text;
		set => _Tile.Text = value;
	}

	public int GetCount()
	{
		return _Tile.GetTextLines();
	}

	public void SetCount(int value)
	{
		_Tile.SetTextLines(value);
	}

	/// <summary>
	/// Reads the inner tile's selected state, which is separate from this control's IsSelected.
	/// </summary>
	public bool GetIsExpanded()
	{
		return _Tile.IsSelected();
	}

	public void SetIsExpanded(bool value)
	{
		_Tile.SetSelected(value);
	}

	public bool GetIsVisible()
	{
		return _Tile.IsSelectionLineVisible();
	}

	public void SetIsVisible(bool value)
	{
		_Tile.SetSelectionLineVisible(value);
	}

	public bool GetIsActive()
	{
		return _Tile.IsNoteMarkVisible();
	}

	public void SetIsActive(bool value)
	{
		_Tile.SetNoteMarkVisible(value);
	}

	public override string ToString()
	{
		// Falls back to the button's default text when no Tag is set.
		if (Tag == null)
		{
			return base.ToString();
		}
		return Tag.ToString();
	}

	private void UpdateBackground(bool isMouseOver)
	{
		// The hover brush replaces the background whether or not the tile is selected; the border
		// brush depends on selection only.
		if (isMouseOver)
		{
			_Border.Background = (Brush)FindResource(ResourceStrings.ResolveString(548571825));
		}
		else
		{
			_Border.Background = _IsSelected
				? (Brush)FindResource(ResourceStrings.ResolveString(548571734))
				: (Brush)FindResource("TextBoxReadOnlyBackgroundTransparentSolidColor");
		}
		_Border.BorderBrush = _IsSelected
			? (Brush)FindResource(ResourceStrings.ResolveString(548571769))
			: Brushes.Transparent;
	}

	public bool IsSelected
	{
		get => _IsSelected;
		set
		{
			_IsSelected = value;
			// Repaints as not hovered, even if the pointer is over the tile.
			UpdateBackground(false);
		}
	}

	public static ActionDetailsView GetSharedPopup()
	{
		return _SharedPopup;
	}

	private static void SetSharedPopup(ActionDetailsView popup)
	{
		_SharedPopup = popup;
	}

	/// <summary>
	/// Hides the shared popup on any press, then runs the base mouse-down handling.
	/// </summary>
	protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
	{
		// Only tiles whose Tag is an action hide the popup; the popup may still be null if no tile
		// was ever hovered.
		if (Tag is ActionBase)
		{
			GetSharedPopup()?.Hide();
		}
		base.OnPreviewMouseDown(e);
	}

	protected override void OnMouseEnter(MouseEventArgs e)
	{
		UpdateBackground(true);
		var action = Tag as ActionBase;
		// Actions without a table get the hover colour but no popup.
		if (action != null && action.Table != null)
		{
			if (GetSharedPopup() == null)
			{
				// Placed at the mouse pointer.
				SetSharedPopup(new ActionDetailsView { Placement = PlacementMode.Mouse });
			}
			GetSharedPopup().SetActionDeferred(action);
		}
		base.OnMouseEnter(e);
	}

	protected override void OnMouseLeave(MouseEventArgs e)
	{
		UpdateBackground(false);
		if (Tag is ActionBase)
		{
			GetSharedPopup()?.Hide();
		}
		base.OnMouseLeave(e);
	}
}
