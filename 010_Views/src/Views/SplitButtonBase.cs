/*
 * Abstract split button built entirely in code. A grid holds an IconLabel in a star-sized column
 * and a drop-down toggle in an auto-sized column. The named border from each part's template is
 * fetched so the two parts can be restyled directly. Mouse enter puts both borders in hover style.
 * Pressing either part gives only that part's border the pressed style, and releasing returns it
 * to hover. Mouse leave restores the idle style unless the subclass's IsLeaveSuppressed says
 * otherwise. Clicking the drop-down part or pressing F4 calls the subclass's ShowDropDown with the
 * icon label as placement target. Clicks on the icon label are reported through Clicked. The
 * public properties forward to members of the icon label.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Morph.Wpf.Common.Utils;

namespace Views;

abstract class SplitButtonBase : UserControl
{
    private readonly IconLabel iconLabel;
    private readonly ToggleButton dropDownButton;
    private readonly Border mainBorder;
    private readonly Border dropDownBorder;
    /// <summary>
    /// Brushes are looked up once in the constructor; FindResource throws if a key is missing.
    /// </summary>
    private readonly Brush hoverBackground;
    private readonly Brush hoverBorderBrush;
    private readonly Brush pressedBackground;
    private readonly Brush pressedBorderBrush;
    private readonly Brush idleBackground;
    private readonly Brush activeBorderBrush;
    /// <summary>
    /// Only affects the idle style: it selects the active border brush instead of a transparent
    /// border.
    /// </summary>
    private bool isActive;

    /// <summary>
    /// Determine whether the "hover" styling is kept when the mouse leaves the control
    /// </summary>
    protected abstract bool IsLeaveSuppressed();

    /// <summary>
    /// Called both from the drop-down toggle and from the F4 key, always with the icon label as
    /// target.
    /// </summary>
    protected abstract void ShowDropDown(UIElement placementTarget);

    public SplitButtonBase()
    {
        hoverBackground = (Brush)FindResource(ResourceStrings.ResolveString(548571825));
        hoverBorderBrush = (Brush)FindResource(ResourceStrings.ResolveString(548570150));
        pressedBackground = (Brush)FindResource(ResourceStrings.ResolveString(548571734));
        pressedBorderBrush = (Brush)FindResource(ResourceStrings.ResolveString(548571769));
        idleBackground = (Brush)FindResource(ResourceStrings.ResolveString(548603395));
        activeBorderBrush = (Brush)FindResource(ResourceStrings.ResolveString(548603512));

        Grid grid = new Grid();
        // Star column for the label part and auto width for the arrow part.
        grid.AddGridColumns(new GridLength(1.0, GridUnitType.Star), GridLength.Auto);
        base.Content = grid;

        iconLabel = new IconLabel();
        // The template must be applied before FindName; otherwise the border lookup finds nothing
        // and the next line fails.
        iconLabel.ApplyTemplate();
        mainBorder = (Border)iconLabel.Template.FindName(ResourceStrings.ResolveString(548571838), iconLabel);
        // Rounds only the left corners; the drop-down border rounds the right ones, so the two
        // parts form one outline.
        mainBorder.CornerRadius = new CornerRadius(2.0, 0.0, 0.0, 2.0);
        iconLabel.Click += OnIconLabelClick;
        iconLabel.AddToGrid(grid, 0, 0, 1, 1);

        // IsPressed has no change event, so changes are observed through the property descriptor.
        DependencyPropertyDescriptor.FromProperty(ButtonBase.IsPressedProperty, typeof(ButtonBase)).AddValueChanged(iconLabel, OnIsPressedChanged);

        dropDownButton = new ToggleButton
        {
            Focusable = false,
            Template = (ControlTemplate)FindResource(ResourceStrings.ResolveString(548539475)),
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            VerticalContentAlignment = VerticalAlignment.Stretch,
        };
        // Unchecks right after opening so the toggle never stays checked and the next click raises
        // Checked again.
        dropDownButton.Checked += (sender, e) =>
        {
            ApplyHoverStyle();
            ShowDropDown(iconLabel);
            dropDownButton.IsChecked = false;
        };
        DependencyPropertyDescriptor.FromProperty(ButtonBase.IsPressedProperty, typeof(ButtonBase)).AddValueChanged(dropDownButton, OnIsPressedChanged);
        Loaded += (sender, e) => SetPressedTracking(true);
        Unloaded += (sender, e) => SetPressedTracking(false);

        Path path = new Path
        {
            Data = Geometry.Parse(ResourceStrings.ResolveString(548664131)),
            Fill = (Brush)FindResource(ResourceStrings.ResolveString(548576207)),
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center,
            Margin = new Thickness(3)
        };
        // The arrow is a path drawn from a geometry resource.
        dropDownButton.Content = path;

        dropDownButton.AddToGrid(grid, 1, 0, 1, 1);
        dropDownButton.ApplyTemplate();
        dropDownBorder = (Border)dropDownButton.Template.FindName(ResourceStrings.ResolveString(548571838), dropDownButton);
        dropDownBorder.CornerRadius = new CornerRadius(0.0, 2.0, 2.0, 0.0);
        // The left edge has zero thickness so the edge shared with the main border is not drawn
        // twice.
        dropDownBorder.BorderThickness = new Thickness(0.0, 1.0, 1.0, 1.0);
    }

    protected override void OnMouseEnter(MouseEventArgs e)
    {
        ApplyHoverStyle();
        base.OnMouseEnter(e);
    }

    protected override void OnMouseLeave(MouseEventArgs e)
    {
        // When suppressed, both the idle reset and the base handler are skipped, so the hover look
        // stays.
        if (IsLeaveSuppressed())
        {
            return;
        }

        ApplyIdleStyle();
        base.OnMouseLeave(e);
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        // F4 opens the drop-down, but the event is not marked handled, so the base handler still
        // receives it.
        if (e.Key == Key.F4)
        {
            ShowDropDown(iconLabel);
        }

        base.OnKeyDown(e);
    }

    /// <summary>
    /// Removes before adding so the handlers registered in the constructor and any repeated Loaded
    /// never stack up; Unloaded removes both subscriptions.
    /// </summary>
    private void SetPressedTracking(bool enabled)
    {
        DependencyPropertyDescriptor descriptor = DependencyPropertyDescriptor.FromProperty(ButtonBase.IsPressedProperty, typeof(ButtonBase));
        descriptor.RemoveValueChanged(iconLabel, OnIsPressedChanged);
        descriptor.RemoveValueChanged(dropDownButton, OnIsPressedChanged);
        if (!enabled)
            return;
        descriptor.AddValueChanged(iconLabel, OnIsPressedChanged);
        descriptor.AddValueChanged(dropDownButton, OnIsPressedChanged);
    }

    private void OnIsPressedChanged(object sender, EventArgs e)
    {
        ButtonBase button = (ButtonBase)sender;
        // Any sender other than the icon label is treated as the drop-down button.
        Border border = button == iconLabel ? mainBorder : dropDownBorder;
        if (button.IsPressed)
        {
            SetPressedStyle(border);
        }
        else
        {
            // Releasing returns to hover, not idle; only mouse leave, IsActive or RefreshIdleStyle
            // restore the idle look.
            SetHoverStyle(border);
        }
    }

    private void ApplyHoverStyle()
    {
        SetHoverStyle(mainBorder);
        SetHoverStyle(dropDownBorder);
    }

    private void SetHoverStyle(Border border)
    {
        border.BorderBrush = hoverBorderBrush;
        border.Background = hoverBackground;
    }

    private void SetPressedStyle(Border border)
    {
        border.BorderBrush = pressedBorderBrush;
        border.Background = pressedBackground;
    }

    private void ApplyIdleStyle()
    {
        // Example: with isActive true both parts show the active border over the idle background;
        // with false the border is transparent.
        mainBorder.BorderBrush = isActive ? activeBorderBrush : Brushes.Transparent;
        mainBorder.Background = idleBackground;

        dropDownBorder.BorderBrush = isActive ? activeBorderBrush : Brushes.Transparent;
        dropDownBorder.Background = idleBackground;
    }

    /// <summary>
    /// Lets subclasses restore the idle look that OnMouseLeave skipped while IsLeaveSuppressed
    /// returned true.
    /// </summary>
    protected void RefreshIdleStyle()
    {
        ApplyIdleStyle();
    }

    public ImageSource Image
    {
        get => iconLabel.Image;
        set => iconLabel.Image = value;
    }

    public double IconWidth
    {
        get => iconLabel.IconWidth;
        set => iconLabel.IconWidth = value;
    }

    public double IconHeight
    {
        get => iconLabel.IconHeight;
        set => iconLabel.IconHeight = value;
    }

    public int Rows
    {
        get => iconLabel.TextMargin;
        set => iconLabel.TextMargin = value;
    }

    public string Text
    {
        get => iconLabel.Text;
        set => iconLabel.Text = value;
    }

    public int Columns
    {
        get => iconLabel.IconSpacing;
        set => iconLabel.IconSpacing = value;
    }

    public Orientation StackDirection
    {
        get => iconLabel.Orientation;
        set => iconLabel.Orientation = value;
    }

    public double Spacing
    {
        get => iconLabel.TextFontSize;
        set => iconLabel.TextFontSize = value;
    }

    public bool IsActive
    {
        get => isActive;
        set
        {
            // Applies the idle style at once, replacing any hover style even while the mouse is
            // over the control.
            isActive = value;
            ApplyIdleStyle();
        }
    }

    public ICommand GetCommand() => iconLabel.Command;

    public void SetCommand(ICommand command) => iconLabel.Command = command;

    private RoutedEventHandler clicked;

    /// <summary>
    /// Fires when the button (not the drop-down part) is clicked
    /// </summary>
    public event RoutedEventHandler Clicked
    {
        add => clicked += value;
        remove => clicked -= value;
    }

    /// <summary>
    /// Only the icon label's Click reaches this; the drop-down part never raises Clicked.
    /// </summary>
    protected virtual void OnClicked(RoutedEventArgs e)
    {
        clicked?.Invoke(this, e);
    }

    private void OnIconLabelClick(object sender, RoutedEventArgs e)
    {
        OnClicked(e);
    }
}
