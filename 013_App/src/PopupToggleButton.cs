/// <summary>
/// A toggle button that shows a drop-down popup.
/// </summary>
internal abstract partial class PopupToggleButton : System.Windows.Controls.Primitives.ToggleButton
{
    private readonly System.Windows.Shapes.Path UpPath;
    private readonly System.Windows.Shapes.Path DownPath;
    protected System.Windows.Controls.Primitives.Popup DropDownPopup;
    private readonly System.Windows.Controls.Border mainPopupBorder;
    private bool isChecked = false;
    private bool executingClick = false;
    private System.EventHandler ReadyForCopyEventHandler;
    private System.EventHandler ReadyForPasteEventHandler;

    /// <summary>
    /// Return the Area which should be the original content in the popup.
    /// </summary>
    protected abstract System.Windows.UIElement CreateContent();

    /// <summary>
    /// Initializes a new instance of the PopupToggleButton class.
    /// </summary>
    public PopupToggleButton()
    {
        // A fixed 24 by 24 size keeps the button square regardless of the template's own sizing.
        Width = 24;
        Height = 24;
        // FindResource throws if the template key is not in scope, so construction fails before
        // any path or popup is built.
        Template = (System.Windows.Controls.ControlTemplate)FindResource("DropdownClipboardControlTemplate");

        UpPath = new System.Windows.Shapes.Path
        {
            Focusable = false,
            Fill = (System.Windows.Media.Brush)FindResource("DCTControl.Path.Fill"),
            HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
            VerticalAlignment = System.Windows.VerticalAlignment.Center
        };

        DownPath = new System.Windows.Shapes.Path
        {
            Focusable = false,
            Fill = (System.Windows.Media.Brush)FindResource("DCTControl.Path.Fill"),
            HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
            VerticalAlignment = System.Windows.VerticalAlignment.Center
        };

        // CreateContent is abstract and runs inside the base constructor, so a derived override
        // sees its own fields not yet initialized by its constructor.
        mainPopupBorder = ControlFactory.CreateBorder(
            CreateContent(),
            "DCTControl.Popup.Border.Background",
            "DCTControl.Popup.Border.BorderBrush");

        // StaysOpen false lets a click outside close the popup, which raises Closed;
        // PlacementTarget and Bottom anchor it under this button.
        DropDownPopup = new System.Windows.Controls.Primitives.Popup
        {
            Child = mainPopupBorder,
            Focusable = false,
            StaysOpen = false,
            PlacementTarget = this,
            Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Left
        };
        // The Closed handler runs when the popup is dismissed from outside, not only when the
        // button is unchecked.
        DropDownPopup.Closed += this.PopupClosedEventHandler;

        // Initialize Visible States
        this.SetChecked(false);
        // Runs after SetChecked(false) so the initial visuals match the unchecked state.
        this.UpdateVisibleState();
    }

    /// <summary>
    /// Called when the value of the System.Windows.Controls.Primitives.ToggleButton.IsChecked property changes.
    /// </summary>
    protected override void OnChecked(System.Windows.RoutedEventArgs e)
    {
        // The local state is updated before the base raises the Checked event, so handlers of that
        // event see the popup state already applied.
        this.HandleChecked();
        base.OnChecked(e);
    }

    /// <summary>
    /// Called when a System.Windows.Controls.Primitives.ToggleButton is unchecked (its System.Windows.Controls.Primitives.ToggleButton.IsChecked property becomes false).
    /// </summary>
    protected override void OnUnchecked(System.Windows.RoutedEventArgs e)
    {
        // Same order as OnChecked: local handling first, then the Unchecked event is raised.
        this.HandleUnchecked();
        base.OnUnchecked(e);
    }
}
