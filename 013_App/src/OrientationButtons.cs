/*
 * A UserControl that builds its layout in code: a grid set as its content, two row and two column
 * definitions, and collapse and expand image buttons. Each button gets a 16 by 16 icon from
 * ImageLoader, a text key, left and centred alignment, and its own click handler. Both buttons
 * send the start of a drag to the same OnDragStarted handler. The constructor ends by passing the
 * starting orientation, which is vertical, to ApplyOrientation.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using Morph.Controls;
using Morph.CSContracts.Util;

sealed partial class OrientationButtons : UserControl
{
    private readonly Grid grid;
    private readonly ImageButton btncollapse;
    private readonly ImageButton btnexpand;
    private readonly RowDefinition rdbuttons;
    private readonly RowDefinition rdcontent;
    private readonly ColumnDefinition cdfull;
    private readonly ColumnDefinition cdcollapsed;
    /// <summary>
    /// Starts as Vertical, and the constructor passes this value to ApplyOrientation.
    /// </summary>
    private System.Windows.Controls.Orientation expanded = Orientation.Vertical;
    private EventHandler expand_handler, collapse_handler, direction_changed_handler;
    public OrientationButtons()
    {
        grid = new Grid();
        // Each of the four definitions starts at one star, so their rows or columns share space
        // equally.
        rdbuttons = new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) };
        rdcontent = new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) };
        cdfull = new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) };
        cdcollapsed = new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) };
        this.Content = grid;
        btncollapse = ControlFactory.CreateImageButton(ImageLoader.LoadImage("icons16x16_collapse"),
            "JobView_collapse_noun", null, null, 16, 16, null, null, null, true, HorizontalAlignment.Left, VerticalAlignment.Center, null, null,
            OnCollapseClick);
        btncollapse.ImageMargin = 2;
        btncollapse.AddDragStartedHandler(OnDragStarted);
        btnexpand = ControlFactory.CreateImageButton(ImageLoader.LoadImage("icons16x16_expand"),
            "JobView_expand_noun", null, null, 16, 16, null, null, null, true, HorizontalAlignment.Left, VerticalAlignment.Center, null, null,
            OnExpandClick);
        btnexpand.ImageMargin = 2;
        btnexpand.AddDragStartedHandler(OnDragStarted);
        // This call comes last, so the grid, the definitions and both buttons already exist when
        // ApplyOrientation runs.
        ApplyOrientation(expanded);
    }
}
