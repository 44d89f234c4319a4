using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

/// <summary>
/// The handlers and layout of the two buttons (written from DraggableItemBorder, which wires them): the first
/// (collapse) button raises the first click handlers, the second (expand) button the second, and a drag begun on
/// either raises the third.
/// </summary>
sealed partial class OrientationButtons
{
    public void AddFirstClickHandler(EventHandler handler)
    {
        collapse_handler += handler;
    }

    public void AddSecondClickHandler(EventHandler handler)
    {
        expand_handler += handler;
    }

    public void AddThirdClickHandler(EventHandler handler)
    {
        direction_changed_handler += handler;
    }

    public void SetOrientation(Orientation orientation)
    {
        ApplyOrientation(orientation);
    }

    public void SetFirstEnabled(bool value)
    {
        btncollapse.IsEnabled = value;
    }

    public void SetSecondEnabled(bool value)
    {
        btnexpand.IsEnabled = value;
    }

    public void FocusFirst()
    {
        btncollapse.Focus();
    }

    public void FocusSecond()
    {
        btnexpand.Focus();
    }

    private void OnCollapseClick(object sender, RoutedEventArgs e)
    {
        collapse_handler?.Invoke(this, EventArgs.Empty);
    }

    private void OnExpandClick(object sender, RoutedEventArgs e)
    {
        expand_handler?.Invoke(this, EventArgs.Empty);
    }

    private void OnDragStarted(object sender, MouseEventArgs e)
    {
        direction_changed_handler?.Invoke(this, e);
    }

    /// <summary>
    /// Vertical: the buttons one above the other in the two rows; horizontal: side by side in the two columns.
    /// </summary>
    private void ApplyOrientation(Orientation orientation)
    {
        expanded = orientation;
        grid.Children.Clear();
        grid.RowDefinitions.Clear();
        grid.ColumnDefinitions.Clear();
        grid.Children.Add(btncollapse);
        grid.Children.Add(btnexpand);
        if (orientation == Orientation.Vertical)
        {
            grid.RowDefinitions.Add(rdbuttons);
            grid.RowDefinitions.Add(rdcontent);
            Grid.SetColumn(btnexpand, 0);
            Grid.SetRow(btnexpand, 1);
        }
        else
        {
            grid.ColumnDefinitions.Add(cdfull);
            grid.ColumnDefinitions.Add(cdcollapsed);
            Grid.SetRow(btnexpand, 0);
            Grid.SetColumn(btnexpand, 1);
        }
    }
}
