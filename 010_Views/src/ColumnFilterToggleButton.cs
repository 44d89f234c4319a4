using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Morph.Wpf.Common.Utils;
using Morph.CSContracts.Configuration;
using Morph.FSContracts;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

/// <summary>
/// Describes the UI for an entry (button) that shows a count and opens a context menu.
/// </summary>
internal abstract class ColumnFilterToggleButton : ToggleButton
{
    private readonly TextBlock text;
    private readonly Rectangle icon;
    private int numMorphed;
    private Brush iconBrush;
    private ColumnProfile columnProfile;
    private ContextMenu contextMenu;
    private bool bypassContextClosed = false;
    private bool disableContextEvents = false;
    private string textHelper = string.Empty;
    private string toolTipHelper = string.Empty;

    /// <summary>
    /// Called when a non-null ColumnProfile is set.
    /// </summary>
    protected abstract void OnColumnProfileChanged(ColumnProfile profile);
    /// <summary>
    /// Adds the derived button's items to the context menu.
    /// </summary>
    protected abstract void OnCreateContextMenu(ContextMenu menu);

    /// <summary>
    /// C'tor
    /// </summary>
    public ColumnFilterToggleButton()
    {
        // The designer gets a bare button: the fields stay null and no menu is built, so the
        // handlers below must not run there.
        if (WpfUtil.IsDesignMode()) { return; }

        Width = 42;

        Grid grid = new Grid();
        WpfUtil.AddGridRows(grid, new GridLength(6, GridUnitType.Pixel),
            new GridLength(1, GridUnitType.Star),
            new GridLength(6, GridUnitType.Pixel));

        text = ControlFactory.CreateTextBlock(string.Empty, new Thickness(0), HorizontalAlignment.Center, VerticalAlignment.Center, false, false, false, null, null);
        WpfUtil.AddToGrid(text, grid, 0, 1);

        icon = new Rectangle
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch,
            Margin = new Thickness(0, 0, 0, 2)
        };
        WpfUtil.AddToGrid(icon, grid, 0, 2);

        Content = grid;
        // The menu is built before SetActive, which needs no menu, and before any check event can
        // open it.
        CreateContextMenu();
        SetActive(true);
    }

    /// <summary>
    /// Raises the System.Windows.Controls.Primitives.ToggleButton.Checked event.
    /// </summary>
    protected override void OnChecked(RoutedEventArgs e)
    {
        if (!IsActive()) { return; }
        // While ContextMenuClosed unchecks the button the menu is already shut, so the handlers
        // skip reopening or closing it.
        if (bypassContextClosed) { return; }
        if (contextMenu.IsOpen == false)
        {
            contextMenu.IsOpen = true;
        }
        base.OnChecked(e);
    }
    protected override void OnUnchecked(RoutedEventArgs e)
    {
        // An inactive button neither opens nor closes the menu and never raises the base Checked
        // or Unchecked events.
        if (!IsActive()) { return; }
        if (bypassContextClosed) { return; }
        if (contextMenu.IsOpen)
        {
            contextMenu.IsOpen = false;
        }
        base.OnUnchecked(e);
    }
    /// <summary>
    /// Raises the System.Windows.UIElement.MouseEnter event.
    /// </summary>
    protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
    {
        HandleMouseEvent();
        base.OnMouseEnter(e);
    }
    /// <summary>
    /// Raises the System.Windows.UIElement.MouseLeave event.
    /// </summary>
    protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
    {
        HandleMouseEvent();
        base.OnMouseLeave(e);
    }
    /// <summary>
    /// Raises the System.Windows.UIElement.KeyDown event.
    /// </summary>
    protected override void OnKeyDown(KeyEventArgs e)
    {
        // The Apps (menu) key opens the menu without toggling IsChecked.
        if (e.Key == Key.Apps && IsEnabled)
        {
            if (contextMenu.IsOpen == false)
            {
                contextMenu.IsOpen = true;
            }
            e.Handled = true;
        }
        base.OnKeyDown(e);
    }
    /// <summary>
    /// Responds when the mouse events occur (enter/leave).
    /// </summary>
    private void HandleMouseEvent()
    {
        // Hovering shows the formatted count; otherwise the helper text set by the derived button
        // shows.
        text.Text = IsMouseOver ? Views.ColumnProfileButton.FormatCount(numMorphed) : textHelper;
    }
    /// <summary>
    /// Handles the tool tip for this plugin button.
    /// </summary>
    private void HandleToolTip()
    {
        // A count of zero or less removes the tool tip altogether.
        ToolTip = numMorphed <= 0 ? null : toolTipHelper + ResourceStrings.ResolveString(548543202) + numMorphed;
    }
    /// <summary>
    /// Based on current count, sets the icon's fill color.
    /// </summary>
    private void SetIconFill()
    {
        icon.Fill = numMorphed <= 0 ? Brushes.Transparent : iconBrush;
    }
    /// <summary>
    /// Sets the text foreground based on the current count.
    /// </summary>
    private void SetControlForeground()
    {
        text.Foreground = numMorphed <= 0
                           ? (Brush)FindResource("itemText_NormalGrey")
                           : (Brush)FindResource("labelText");
    }
    /// <summary>
    /// Formats the text.
    /// </summary>
    protected string FormatCounter(string format, int input)
    {
        // Invariant culture gives the same separators everywhere: 12345 becomes "12,345" before it
        // is put into the format.
        return string.Format(format, input.ToString("N0", System.Globalization.CultureInfo.InvariantCulture));
    }
    /// <summary>
    /// Gets the text helper that is shown when not hovering over the button.
    /// </summary>
    /// <returns></returns>
    protected string GetHelperText()
    {
        return textHelper;
    }
    /// <summary>
    /// Sets the text helper that is shown when not hovering over this button.
    /// </summary>
    protected void SetHelper(string value)
    {
        textHelper = value;
        HandleMouseEvent();
    }
    /// <summary>
    /// Gets the tool tip that is always shown on this button.
    /// </summary>
    /// <returns></returns>
    protected string GetToolTipHelperText()
    {
        return toolTipHelper;
    }
    /// <summary>
    /// Sets the tool tip that is always shown on this button.
    /// </summary>
    protected void SetToolTipHelper(string value)
    {
        toolTipHelper = value;
        HandleToolTip();
    }
    /// <summary>
    /// Returns the current amount in this plugin button.
    /// </summary>
    protected int GetNumMorphed()
    {
        return numMorphed;
    }
    /// <summary>
    /// Sets the amount located in this plugin button.
    /// </summary>
    protected void SetNumMorphed(int value)
    {
        // The four updates below keep text, tool tip, icon and foreground in step with the count;
        // set the count only through here.
        numMorphed = value;

        HandleMouseEvent();
        HandleToolTip();
        SetIconFill();
        SetControlForeground();
    }
    /// <summary>
    /// Gets the brush that exists in this plugin button's icon.
    /// </summary>
    /// <returns></returns>
    protected Brush GetIconBrush()
    {
        return iconBrush;
    }
    /// <summary>
    /// Sets the brush that exists in this plugin button's icon.
    /// </summary>
    protected void SetIconBrush(Brush value)
    {
        iconBrush = value;
        SetIconFill();
    }
    /// <summary>
    /// Gets or sets the column name.
    /// </summary>
    public string ColumnName { get; set; } = string.Empty;
    /// <summary>
    /// Returns the ColumnProfile.
    /// </summary>
    /// <returns></returns>
    public ColumnProfile GetColumnProfile()
    {
        return columnProfile;
    }
    /// <summary>
    /// Sets the ColumnProfile.
    /// </summary>
    public void SetColumnProfile(ColumnProfile value)
    {
        columnProfile = value;

        if (columnProfile != null)
        {
            // The derived button is expected to set the count here, since the enabled state below
            // is read from it afterwards.
            OnColumnProfileChanged(columnProfile);
        }
        else
        {
            SetNumMorphed(0);
        }
        // The button is enabled only with a profile and a positive count; the base setter is used
        // directly.
        base.IsEnabled = columnProfile != null && numMorphed > 0;
    }
    /// <summary>
    /// Deconfigures this control.
    /// </summary>
    public void Deconfigure()
    {
        ColumnName = string.Empty;
        SetColumnProfile(null);
    }
    /// <summary>
    /// SetColumnProfile under the name the column bar calls (a null profile: no data).
    /// </summary>
    public void Update(ColumnProfile profile) => SetColumnProfile(profile);
    /// <summary>
    /// Deconfigure under the name the column bar calls.
    /// </summary>
    public void Clear() => Deconfigure();
    /// <summary>
    /// Sets the Button's Context Menu.
    /// </summary>
    private void CreateContextMenu()
    {
        contextMenu = new ContextMenu
        {
            PlacementTarget = this,
            Placement = PlacementMode.Bottom
        };

        // The items come from the derived button.
        OnCreateContextMenu(contextMenu);

        contextMenu.Closed += ContextMenuClosed;
    }
    private void ContextMenuClosed(object sender, RoutedEventArgs e)
    {
        bypassContextClosed = true;
        // If the pointer is on the button the click that closed the menu will toggle it itself, so
        // it is not unchecked twice.
        if (this != Mouse.DirectlyOver && !(Mouse.DirectlyOver is System.Windows.Media.Visual over && this.IsAncestorOf(over)))
        {
            IsChecked = false;
        }
        bypassContextClosed = false;
    }
    /// <summary>
    /// True if active, false otherwise.
    /// </summary>
    public bool IsActive()
    {
        // The field name reads the other way round, but true here means active: SetActive(true)
        // stores true.
        return disableContextEvents;
    }
    /// <summary>
    /// Sets whether this control is active and applies the matching template.
    /// </summary>
    public void SetActive(bool value)
    {
        disableContextEvents = value;
        SetEnabled();
    }

    private void SetEnabled()
    {
        // Active buttons take the focusable template; inactive ones drop focus and the focus
        // visual.
        if (disableContextEvents)
        {
            Template = (ControlTemplate)FindResource(ResourceStrings.ResolveString(548428780));
            FocusVisualStyle = (Style)FindResource(ResourceStrings.ResolveString(548428467));
            Focusable = true;
        }
        else
        {
            Template = (ControlTemplate)FindResource(ResourceStrings.ResolveString(548428372));
            FocusVisualStyle = null;
            Focusable = false;
        }
    }
}
