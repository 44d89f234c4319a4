/*
 * Provides a draggable header for a filter facet: a dock panel holding a facet-type drop-down, a
 * menu button docked to the right, and a title text. The header raises MenuClicked from the button
 * and FacetSelected with the type taken from a chosen menu item. It raises DragMoved once per
 * left-button press when the position check passes. Each time the submenu opens, the menu items
 * are ticked and enabled from the parent FilterControl's current facet view and state. IsSelected
 * sets the background to one of the two static brushes.
 */
namespace Views;

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Facets;
using Morph.Filters;
using Morph.Wpf.Common.Utils;

internal sealed class FilterFacetHeader : UserControl
{
    private readonly DockPanel dockPanel;
    private readonly TextBlock titleText;
    private readonly ImageButton menuButton;
    private bool isSelected;
    private FacetDropDown facetDropDown;
    private MenuItem basicItem;
    private MenuItem profilerItem;
    private MenuItem timePeriodsItem;
    private MenuItem thresholdsItem;
    private MenuItem textLengthItem;
    private MenuItem regexItem;
    private Point? dragStart;

    public FilterFacetHeader()
    {
        dockPanel = ControlFactory.prp(true, null, null);
        Content = dockPanel;
        // dockPanel must exist before this call because BuildFacetMenu adds the drop-down to it.
        // The title is added last.
        BuildFacetMenu();
        menuButton = ControlFactory.pqz(ResourceImages.iss(LocalizedText.htr(-1438944920)), LocalizedText.htr(-1438934638), 20.0, 20.0, 16.0, 16.0, new Thickness(2.0), null, null, true, HorizontalAlignment.Left, VerticalAlignment.Center, null, null, MenuButton_Click);
        menuButton.ImageMargin = 0.0;
        menuButton.Focusable = false;
        DockPanel.SetDock(menuButton, Dock.Right);
        dockPanel.Children.Add(menuButton);
        titleText = ControlFactory.pre(string.Empty, null, HorizontalAlignment.Stretch, VerticalAlignment.Center, false, true, false, (Brush)FindResource(LocalizedText.htr(-1439092687)), null);
        titleText.Padding = new Thickness(4.0, 0.0, 4.0, 0.0);
        dockPanel.Children.Add(titleText);
        // Applies the background for the starting unselected state.
        UpdateBackground();
    }

    private static readonly Brush? selectedBrush;
    private static readonly Brush? unselectedBrush;

    private void MenuButton_Click(object? sender, RoutedEventArgs e) => OnMenuClicked();

    public string? Title
    {
        get => titleText.Text;
        set => titleText.Text = value;
    }

    public FilterControl FindFilterControl() => WpfUtil.FindParentByType<FilterControl>(this);

    public bool IsSelected
    {
        get => isSelected;
        // Always calls UpdateBackground, even when the value is unchanged.
        set
        {
            isSelected = value;
            UpdateBackground();
        }
    }

    private void BuildFacetMenu()
    {
        var dropDown = new FacetDropDown();
        dropDown.alkx(2);
        dropDown.HorizontalOffset = 0;
        dropDown.VerticalOffset = 0;
        dropDown.Focusable = false;
        dropDown.alkz(Brushes.White);
        dropDown.alla(true);
        dropDown.ToolTip = LocalizedText.htr(-1439092654);
        facetDropDown = dropDown;
        // Checks and enabling are recomputed on every open, because the facet view and state can
        // change between openings. This needs the header to sit inside a FilterControl at that
        // time. The items are enabled only while the filter state is Disabled.
        facetDropDown.Submenu.Opened += (sender, e) =>
        {
            basicItem.IsChecked = FindFilterControl().FacetView is BasicFacetView;
            profilerItem.IsChecked = FindFilterControl().FacetView is ProfilerFacetView;
            timePeriodsItem.IsChecked = FindFilterControl().FacetView is TimePeriodsFacetView;
            thresholdsItem.IsChecked = FindFilterControl().FacetView is ThresholdsFacetView;
            textLengthItem.IsChecked = FindFilterControl().FacetView is TextLengthFacetView;
            regexItem.IsChecked = FindFilterControl().FacetView is RegexFacetView;
            WpfUtil.EnableControls(FindFilterControl().State == FilterState.Disabled, basicItem, profilerItem, timePeriodsItem, thresholdsItem, textLengthItem, regexItem);
        };
        // FacetMenuItem_Click casts Tag back to FilterFacetType, so the type passed here must end
        // up in each item's Tag.
        basicItem = ControlFactory.prl(LocalizedText.htr(-1438926534), FacetMenuItem_Click, FilterFacetType.Basic, null, LocalizedText.htr(-1439092570));
        profilerItem = ControlFactory.prl(LocalizedText.htr(-1439048163), FacetMenuItem_Click, FilterFacetType.Profiler, null, LocalizedText.htr(-1439092570));
        timePeriodsItem = ControlFactory.prl(LocalizedText.htr(-1439092596), FacetMenuItem_Click, FilterFacetType.TimePeriodsView, null, LocalizedText.htr(-1439092570));
        thresholdsItem = ControlFactory.prl(LocalizedText.htr(-1439092583), FacetMenuItem_Click, FilterFacetType.Thresholds, null, LocalizedText.htr(-1439092570));
        textLengthItem = ControlFactory.prl(LocalizedText.htr(-1439092504), FacetMenuItem_Click, FilterFacetType.TextLength, null, LocalizedText.htr(-1439092570));
        regexItem = ControlFactory.prl(LocalizedText.htr(-1439092538), FacetMenuItem_Click, FilterFacetType.RegexView, null, LocalizedText.htr(-1439092570));
        facetDropDown.Submenu.Items.Add(basicItem);
        facetDropDown.Submenu.Items.Add(profilerItem);
        facetDropDown.Submenu.Items.Add(timePeriodsItem);
        facetDropDown.Submenu.Items.Add(thresholdsItem);
        facetDropDown.Submenu.Items.Add(textLengthItem);
        facetDropDown.Submenu.Items.Add(regexItem);
        dockPanel.Children.Add(facetDropDown);
    }

    private void FacetMenuItem_Click(object sender, RoutedEventArgs e)
    {
        var menuItem = (MenuItem)sender;
        OnFacetSelected(new ObjectEventArgs<FilterFacetType>((FilterFacetType)menuItem.Tag));
    }

    protected override void OnMouseDown(MouseButtonEventArgs e)
    {
        // A drag start is recorded only for a left-button press.
        if (e.LeftButton == MouseButtonState.Pressed)
            dragStart = e.GetPosition(relativeTo: this);
        base.OnMouseDown(e);
    }

    protected override void OnMouseUp(MouseButtonEventArgs e)
    {
        // Any button release ends a pending drag.
        dragStart = null;
        base.OnMouseUp(e);
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        if (e.LeftButton == MouseButtonState.Pressed && dragStart.HasValue)
        {
            var position = e.GetPosition(relativeTo: this);
            if (afm.nrv(position, dragStart.Value, null, null))
            {
                // Clearing dragStart before raising the event makes DragMoved fire at most once
                // per press.
                dragStart = null;
                OnDragMoved(e);
            }
        }

        // Every mouse move is marked handled, and base.OnMouseMove is not called.
        e.Handled = true;
    }

    public event MouseEventHandler? DragMoved;

    private void OnDragMoved(MouseEventArgs e) => DragMoved?.Invoke(this, e);

    public static Brush? GetSelectedBrush() => selectedBrush;

    public static Brush? GetUnselectedBrush() => unselectedBrush;

    private void UpdateBackground()
    {
        // The brush is chosen from isSelected, so it follows the IsSelected setter.
        Background = isSelected ? GetSelectedBrush() : GetUnselectedBrush();
    }

    public event ObjectEventHandler<FilterFacetType>? FacetSelected;

    public event EventHandler? MenuClicked;

    private void OnFacetSelected(ObjectEventArgs<FilterFacetType> e) => FacetSelected?.Invoke(this, e);

    private void OnMenuClicked() => MenuClicked?.Invoke(this, EventArgs.Empty);
}
