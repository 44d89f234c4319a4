/*
 * Shows a bordered row made of an optional 16x16 icon, a text block and a horizontal strip of
 * three buttons, laid out in a three-column grid. Any mouse press makes the row active and, for
 * the left button, records where the press happened. A later move compares against that point and
 * starts a drag once the pointer has moved far enough. The recorded point is cleared on release
 * and before the drag starts, so one press starts at most one drag. Clicks on the three buttons
 * are routed to this class's own click methods.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Morph.Wpf.Common.Utils;


internal sealed partial class DraggableItemBorder : Border
{
    private readonly Grid grid;
    private readonly Image image;
    private readonly TextBlock text;
    private readonly OrientationButtons buttons;
    private bool isActive;
    /// <summary>
    /// Null means no drag is pending; only a left-button press sets it, in coordinates relative to
    /// this control.
    /// </summary>
    private Point? dragStart;
    private MouseEventHandler dragStartedHandler;
    private EventHandler activatedHandler;
    private EventHandler firstActionHandler;
    private EventHandler secondActionHandler;
    private EventHandler thirdActionHandler;

    public DraggableItemBorder()
    {
        AllowDrop = true;
        // FindResource throws when the key cannot be resolved, so both brush resources must be
        // reachable from this element or the application when the control is built.
        Background = (Brush)FindResource("itemBackgroundBrush");
        BorderThickness = new Thickness(1);
        CornerRadius = new CornerRadius(2);
        BorderBrush = (Brush)FindResource("itemBorderBrush");

        grid = new Grid { AllowDrop = true };
        // Column 0 sizes to the icon, column 1 takes all remaining width for the text, and column
        // 2 is fixed at 58 units for the button strip.
        WpfUtil.AddGridColumns(grid, new[] { GridLength.Auto, new GridLength(1, GridUnitType.Star), new GridLength(58) });
        Child = grid;

        image = ControlFactory.CreateImage(null, 16, 16, new Thickness(5, 5, 0, 5), HorizontalAlignment.Left, VerticalAlignment.Center, null);
        image.AllowDrop = true;
        WpfUtil.AddToGrid(image, grid, 0, 0, 1, 1);

        text = ControlFactory.CreateTextBlock(string.Empty, new Thickness(5), HorizontalAlignment.Stretch, VerticalAlignment.Center, false, true, false, null, null);
        text.AllowDrop = true;
        WpfUtil.AddToGrid(text, grid, 1, 0, 1, 1);

        var orientationButtons = new OrientationButtons();
        orientationButtons.SetOrientation(Orientation.Horizontal);
        orientationButtons.Margin = new Thickness(5);
        buttons = orientationButtons;
        // Preview handlers run before the buttons' own handling, so the row sees presses and focus
        // changes on the buttons first.
        buttons.PreviewMouseDown += OnButtonsPreviewMouseDown;
        buttons.PreviewGotKeyboardFocus += OnButtonsPreviewGotKeyboardFocus;
        buttons.AddFirstClickHandler(OnFirstButtonClick);
        buttons.AddSecondClickHandler(OnSecondButtonClick);
        buttons.AddThirdClickHandler(OnThirdButtonClick);
        WpfUtil.AddToGrid(buttons, grid, 2, 0, 1, 1);

        // Assigning through the property rather than the field runs the visibility update, so the
        // icon starts out matching having no source.
        Image = null;
    }

    public ImageSource Image
    {
        get => image.Source;
        set
        {
            image.Source = value;
            // Visibility follows whether a source exists; setting null hides the icon and setting
            // a source shows it again.
            WpfUtil.SetVisibility(image.Source != null, image);
        }
    }

    protected override void OnMouseDown(MouseButtonEventArgs e)
    {
        base.OnMouseDown(e);
        // Activation happens for every mouse button, before any drag tracking.
        SetActive(true);

        if (e.LeftButton == MouseButtonState.Pressed)
        {
            // Recorded relative to this control, the same frame OnMouseMove measures in, so the
            // two points can be compared directly.
            dragStart = e.GetPosition(this);
        }

        // Marking the event handled stops MouseDown from bubbling on to ancestor elements.
        e.Handled = true;
    }

    protected override void OnMouseUp(MouseButtonEventArgs e)
    {
        dragStart = null;
        base.OnMouseUp(e);
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        if (e.LeftButton == MouseButtonState.Pressed && dragStart.HasValue)
        {
            // A drag starts only after the pointer has moved past the helper's threshold from the
            // press point; small jitters during a click do not start one.
            if (WpfHelpers.IsDragBeyondThreshold(e.GetPosition(this), dragStart.Value, null, null))
            {
                // Cleared before StartDrag so further moves during the same press cannot start a
                // second drag.
                dragStart = null;
                StartDrag(e);
            }
        }
    }
}
