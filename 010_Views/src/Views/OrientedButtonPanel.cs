/*
 * Holds a primary and a secondary image button in a grid that stacks them in two rows when
 * vertical or places them side by side in two columns when horizontal. Clicks on the buttons are
 * re-raised as PrimaryClicked and SecondaryClicked. The mouse handler on either button raises
 * PointerActivated. The row and column definitions are created once and moved in and out of the
 * grid as the orientation changes. SetButtonVisibility hides buttons and, in vertical layout only,
 * collapses their rows.
 */
namespace Views;

using Morph.Controls;
using Morph.CSContracts.Util;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

internal sealed class OrientedButtonPanel : UserControl
{
    private Grid buttonGrid;

    private ImageButton primaryButton;

    private ImageButton secondaryButton;

    private RowDefinition primaryRow;

    private RowDefinition secondaryRow;

    private ColumnDefinition primaryColumn;

    private ColumnDefinition secondaryColumn;

    /// <summary>
    /// Defaults to vertical; the constructor lays out the buttons for this value.
    /// </summary>
    private Orientation orientation = Orientation.Vertical;

    public OrientedButtonPanel()
    {
        this.buttonGrid = new Grid();
        // Equal star sizes split the grid evenly, so with both buttons shown each gets half.
        this.primaryRow = new RowDefinition { Height = new GridLength(1.0, GridUnitType.Star) };
        this.secondaryRow = new RowDefinition { Height = new GridLength(1.0, GridUnitType.Star) };
        this.primaryColumn = new ColumnDefinition
        {
            Width = new GridLength(1.0, GridUnitType.Star)
        };
        this.secondaryColumn = new ColumnDefinition
        {
            Width = new GridLength(1.0, GridUnitType.Star)
        };
        base.Content = this.buttonGrid;
        this.primaryButton = new ImageButton
        {
            ToolTip = ResourceStrings.Lookup(1419716716),
            Image = AppServices.GetImage(ResourceStrings.Lookup(1419716734)),
            ImageWidth = 16.0,
            ImageHeight = 16.0,
            ImageMargin = 2.0
        };
        this.primaryButton.Click += delegate(object sender, RoutedEventArgs e)
        {
            this.RaisePrimaryClicked(EventArgs.Empty);
        };
        // Both buttons feed the same PointerActivated event, so subscribers cannot tell which
        // button raised it.
        this.primaryButton.AddMouseHandler(delegate(object sender, MouseEventArgs e)
        {
            this.RaisePointerActivated(EventArgs.Empty);
        });
        this.secondaryButton = new ImageButton
        {
            ToolTip = ResourceStrings.Lookup(1419716617),
            Image = AppServices.GetImage(ResourceStrings.Lookup(1419716633)),
            ImageWidth = 16.0,
            ImageHeight = 16.0,
            ImageMargin = 2.0
        };
        this.secondaryButton.Click += delegate
        {
            this.RaiseSecondaryClicked(EventArgs.Empty);
        };
        this.secondaryButton.AddMouseHandler(delegate
        {
            this.RaisePointerActivated(EventArgs.Empty);
        });
        // The first call runs on an empty grid, so only the row definitions are added.
        this.ApplyOrientation(this.orientation);
    }

    /// <summary>
    /// The secondary flag comes first. A hidden button's row drops to zero height only in vertical
    /// layout; in horizontal layout its column keeps its star width, so the space stays empty.
    /// </summary>
    public void SetButtonVisibility(bool showSecondary, bool showPrimary)
    {
        WpfUtil.SetVisibility(showSecondary, this.secondaryButton);
        WpfUtil.SetVisibility(showPrimary, this.primaryButton);
        if (this.orientation == Orientation.Vertical)
        {
            this.secondaryRow.Height = (showSecondary ? new GridLength(1.0, GridUnitType.Star) : new GridLength(0.0));
            this.primaryRow.Height = (showPrimary ? new GridLength(1.0, GridUnitType.Star) : new GridLength(0.0));
        }
    }

    /// <summary>
    /// Lays out according to the orientation field rather than the parameter, so callers set the
    /// field before calling.
    /// </summary>
    private void ApplyOrientation(Orientation value)
    {
        // Children are removed first because a WPF element cannot be added to a panel it is
        // already in.
        this.buttonGrid.Children.Clear();
        if (this.orientation == Orientation.Vertical)
        {
            // Only the other axis's definitions are cleared, which works because each call
            // alternates orientation, so the grid never holds both rows and columns. For example,
            // V then H then V clears rows, then columns.
            this.buttonGrid.ColumnDefinitions.Clear();
            this.buttonGrid.RowDefinitions.Add(this.primaryRow);
            this.buttonGrid.RowDefinitions.Add(this.secondaryRow);
            WpfUtil.AddToGrid(this.primaryButton, this.buttonGrid, 0, 0, 1, 1);
            // The second index places the secondary button in row one here, while the horizontal
            // branch puts it in column one.
            WpfUtil.AddToGrid(this.secondaryButton, this.buttonGrid, 0, 1, 1, 1);
        }
        else
        {
            this.buttonGrid.RowDefinitions.Clear();
            this.buttonGrid.ColumnDefinitions.Add(this.primaryColumn);
            this.buttonGrid.ColumnDefinitions.Add(this.secondaryColumn);
            WpfUtil.AddToGrid(this.primaryButton, this.buttonGrid, 0, 0, 1, 1);
            WpfUtil.AddToGrid(this.secondaryButton, this.buttonGrid, 1, 0, 1, 1);
        }
    }

    public Orientation GetOrientation()
    {
        return this.orientation;
    }

    public void SetOrientation(Orientation value)
    {
        // Returns early for an unchanged value, so the grid is not rebuilt needlessly.
        if (this.orientation != value)
        {
            this.orientation = value;
            this.ApplyOrientation(this.orientation);
        }
    }

    public event EventHandler PrimaryClicked;

    public event EventHandler SecondaryClicked;

    public event EventHandler PointerActivated;

    protected void RaisePrimaryClicked(EventArgs e)
    {
        // Skips raising when nothing is subscribed.
        if (this.PrimaryClicked != null)
        {
            this.PrimaryClicked(this, e);
        }
    }

    protected void RaiseSecondaryClicked(EventArgs e)
    {
        if (this.SecondaryClicked != null)
        {
            this.SecondaryClicked(this, e);
        }
    }

    protected void RaisePointerActivated(EventArgs e)
    {
        if (this.PointerActivated != null)
        {
            this.PointerActivated(this, e);
        }
    }
}
