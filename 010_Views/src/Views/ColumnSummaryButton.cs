/*
 * A toggle button shows one aggregate (sum, min, max or average) of a column's numeric profile and
 * opens a popup listing all four to choose from. SetProfile stores the profile and rebuilds the
 * list through RefreshSummary(true), while picking an item closes the popup and refreshes only the
 * label. The checked state mirrors the popup: checking opens it, unchecking closes it, and
 * suppressToggle keeps the popup's own closing from re-entering those handlers. Without numeric
 * values or a column, the button is disabled and the list emptied.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using static Views.ControlFactory;
using static Views.LocalizedText;

namespace Views;

internal sealed class ColumnSummaryButton: ToggleButton
{
    readonly TextBlock label;
    readonly EnumComboBox2 selector;
    readonly Popup popup;
    /// <summary>
    /// While set, OnChecked and OnUnchecked return early, skipping both the popup logic and the
    /// base call.
    /// </summary>
    bool suppressToggle;
    MetaColumn column;
    ColumnProfile profile;

    public ColumnSummaryButton()
    {
        Width = 120;
        Template = (ControlTemplate)FindResource(Get(-1439111148));
        FocusVisualStyle = (Style)FindResource(Get(-1439111051));
        label = CreateTextBlock(string.Empty, new Thickness(4, 2, 4, 2));
        Content = label;
        selector = new EnumComboBox2 { ItemsOrientation = Orientation.Vertical, Focusable = false };
        selector.ItemSelected += delegate {
            popup.IsOpen = false;
            RefreshSummary(false);
        };
        Border border = CreateBorder(selector, Get(-1438927365), Get(-1438927488), new Thickness(1));
        popup = new Popup { 
            MinWidth = 120,
            PlacementTarget = this,
            Placement = PlacementMode.Bottom,
            StaysOpen = false,
            Child = border
        };
        popup.Closed += delegate {
            suppressToggle = true;
            // If the click that closed the popup landed on this button, it stays checked so that
            // click's own toggle unchecks it instead of flipping it back on and reopening the
            // popup.
            if (this != Mouse.DirectlyOver && !(Mouse.DirectlyOver is System.Windows.Media.Visual over && this.IsAncestorOf(over)))
                IsChecked = false;
            suppressToggle = false;
        };
    }
    protected override void OnChecked(RoutedEventArgs e)
    {
        if (suppressToggle)
            return;
        // ItemsText is empty in the disabled state, so no empty popup opens.
        if (!string.IsNullOrEmpty(selector.ItemsText) && !popup.IsOpen)
            popup.IsOpen = true;
        base.OnChecked(e);
    }
    protected override void OnUnchecked(RoutedEventArgs e)
    {
        if (suppressToggle)
            return;
        if (!string.IsNullOrEmpty(selector.ItemsText) && popup.IsOpen)
            popup.IsOpen = false;
        base.OnUnchecked(e);
    }
    public void RefreshSummary(bool updateItems)
    {
        if (profile != null && profile.NumCount > 0 && GetColumn() != null)
        {
            ColumnFormat format = GetColumn().Format;
            // Array position serves as selector index and as the AggregateKind value read back
            // below, so this order must stay Sum, Min, Max, Avg.
            string[] summaries = [
                $"{EnumUtil.GetEnumDescription(AggregateKind.Sum)}{Get(-1438996198)}{(profile.NumSum.HasValue ? ContractsUtil.FormatNumber(profile.NumSum.Value, format) : Get(-1439015469))}",
                $"{EnumUtil.GetEnumDescription(AggregateKind.Min)}{Get(-1438996198)}{ContractsUtil.FormatNumber(profile.MinNumber, format)}",
                $"{EnumUtil.GetEnumDescription(AggregateKind.Max)}{Get(-1438996198)}{ContractsUtil.FormatNumber(profile.MaxNumber, format)}",
                $"{EnumUtil.GetEnumDescription(AggregateKind.Avg)}{Get(-1438996198)}{(profile.NumAvg.HasValue ? ContractsUtil.FormatNumber(profile.NumAvg.Value, format) : Get(-1439015469))}"];
            // With no selection SelectedIndex is -1, and Max clamps it to 0, showing the Sum
            // entry.
            string text = summaries[System.Math.Max(0, (int)GetSelectedAggregate())];
            label.Text = text;
            // Only SetProfile passes true; the selection handler passes false so the list isn't
            // replaced while picking.
            if (updateItems)
                selector.SetItems(summaries);
            IsEnabled = true;
            label.Foreground = (Brush)FindResource(Get(-1438957465));
        }
        else
        {
            label.Text = $"{EnumUtil.GetEnumDescription(GetSelectedAggregate())}{Get(-1439111093)}";
            selector.ItemsText = string.Empty;
            IsEnabled = false;
            label.Foreground = (Brush)FindResource(Get(-1438958927));
        }
        ToolTip = label.Text;
    }
    public void Reset()
    {
        // Clearing the profile triggers the refresh that leaves the button disabled.
        SetColumn(null);
        SetProfile(null);
    }
    public MetaColumn GetColumn()
    {
        return column;
    }
    public void SetColumn(MetaColumn value)
    {
        column = value;
    }
    public AggregateKind GetSelectedAggregate()
    {
        // Returns a raw cast, so no selection gives (AggregateKind)(-1).
        return (AggregateKind)selector.SelectedIndex;
    }
    public void SetSelectedAggregate(AggregateKind value)
    {
        selector.SelectedIndex = (int)value;
    }
    public ColumnProfile GetProfile()
    {
        return profile;
    }
    public void SetProfile(ColumnProfile value)
    {
        profile = value;
        RefreshSummary(true);
    }
}
