/*
 * Edits a metric threshold that is either a fixed decimal or a text value path, switched by a
 * two-option selector beside one shared input cell. The threshold comes in through the two-way
 * Value dependency property, whose change callback calls LoadThreshold; the editor then writes
 * edits straight into that same object instead of assigning a new Value. The fixed value and path
 * are also cached in fields, so switching the type back and forth restores what was typed for each
 * type. ValueChanged fires on each edit and SelectionChanged on each user type switch, while type
 * changes made in code are hidden from the handler.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Catalog.Results;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;

namespace Views;

/// <summary>
/// Edits a metric threshold, either as a fixed value or as a value path.
/// </summary>
internal sealed class ThresholdEditor : UserControl {
    /// <summary>
    /// These localized texts are both the selector's items and the keys that
    /// OnThresholdTypeSelectionChanged compares the selected text against.
    /// </summary>
    private static readonly string FixedValueOptionText = Localizer.Localize(ResourceStrings.ResolveString(548552426));
    private static readonly string ValuePathOptionText = Localizer.Localize(ResourceStrings.ResolveString(548552606));

    /// <summary>
    /// Two-way by default, so a bound threshold reaches LoadThreshold without extra wiring.
    /// </summary>
    public static readonly DependencyProperty MetricThresholdProperty = DependencyProperty.Register(
        ResourceStrings.ResolveString(548617303),
        typeof(MetricThresholdDefinition),
        typeof(ThresholdEditor),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnMetricThresholdChanged));

    private readonly SelectionOptionControl thresholdTypeSelector;
    private readonly NumericTextBox fixedValueTextBox;
    private readonly ActionTextBox valuePathTextBox;
    /// <summary>
    /// Cache of the fixed input, kept while the path type is active so switching back can restore
    /// it.
    /// </summary>
    private decimal? fixedValue;
    private MetricThresholdDefinition threshold;
    private string valuePath = string.Empty;

    public ThresholdEditor() {
        var grid = new Grid();
        WpfUtil.AddGridColumns(grid,
            new GridLength(1, GridUnitType.Star),
            GridLength.Auto);

        thresholdTypeSelector = new SelectionOptionControl {
            Width = 24,
            Height = 24,
            ToolTip = Localizer.Localize(ResourceStrings.ResolveString(548552401)),
            ItemsText = FixedValueOptionText + ResourceStrings.ResolveString(548617661) + ValuePathOptionText
        };
        thresholdTypeSelector.SelectionChanged += OnThresholdTypeSelectionChanged;
        WpfUtil.AddToGrid(thresholdTypeSelector, grid, 1, 0, 1, 1);

        valuePathTextBox = ControlFactory.CreateActionTextBox(null, null, 24, null,
            HorizontalAlignment.Stretch, VerticalAlignment.Center, OnValuePathTextChanged, false);
        valuePathTextBox.ConfigureAsyncAction(ResourceLoader.GetImage(ResourceStrings.ResolveString(548606018)),
            ResourceStrings.ResolveString(548552441), PickValueAsync);
        // Both text boxes share column 0 of the one row; UpdateInputVisibility shows only the one
        // matching the threshold type.
        WpfUtil.AddToGrid(valuePathTextBox, grid, 0, 0, 1, 1);

        fixedValueTextBox = ControlFactory.CreateDecimalTextBox(null, null, true, null, null,
            HorizontalAlignment.Stretch, VerticalAlignment.Center, OnFixedValueTextChanged);
        fixedValueTextBox.ShowButtons = false;
        WpfUtil.AddToGrid(fixedValueTextBox, grid, 0, 0, 1, 1);

        Content = grid;
    }

    /// <summary>
    /// Raised when the fixed value or the value path changes.
    /// </summary>
    public event EventHandler ValueChanged;

    /// <summary>
    /// Raised when the threshold type changes.
    /// </summary>
    public event EventHandler SelectionChanged;

    /// <summary>
    /// Gets or sets the edited threshold definition.
    /// </summary>
    public MetricThresholdDefinition Value {
        get { return (MetricThresholdDefinition)GetValue(MetricThresholdProperty); }
        set { SetValue(MetricThresholdProperty, value); }
    }

    /// <summary>
    /// Checks that the active input holds a value; otherwise focuses it and shows an error.
    /// </summary>
    public bool ValidateInput(Action beforeFocus) {
        // A fixed threshold needs a parsed number; an empty or unparsed box leaves fixedValue
        // null.
        if (threshold.ThresholdType == CatalogMetricThresholdType.Fixed && !fixedValue.HasValue) {
            // The caller's hook runs before focus moves, and the error dialog is shown only after
            // the box has focus.
            beforeFocus?.Invoke();
            fixedValueTextBox.Focus();
            MessageDialogs.ShowError(Localizer.Localize(ResourceStrings.ResolveString(548552349)), this);
            return false;
        }

        // A path of only spaces is rejected just like an empty one.
        if (threshold.ThresholdType == CatalogMetricThresholdType.SharedMemory && string.IsNullOrWhiteSpace(valuePath)) {
            beforeFocus?.Invoke();
            valuePathTextBox.Focus();
            MessageDialogs.ShowError(Localizer.Localize(ResourceStrings.ResolveString(548552383)), this);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Focuses the input that belongs to the current threshold type.
    /// </summary>
    public void FocusInvalidInput() {
        if (threshold == null) {
            return;
        }

        if (threshold.ThresholdType == CatalogMetricThresholdType.Fixed) {
            fixedValueTextBox.Focus();
        } else if (threshold.ThresholdType == CatalogMetricThresholdType.SharedMemory) {
            valuePathTextBox.Focus();
        }
    }

    /// <summary>
    /// Lets the user pick a value path from the available keys.
    /// </summary>
    public async Task<string> PickValueAsync(string initialValue) {
        // The built KeyListLoader lists the keys, sorted; an empty list or a failure comes back as its error.
        var loaded = await new KeyListLoader().LoadKeysAsync();
        // The error is shown, but the method goes on and returns an empty string when no keys came
        // back.
        if (loaded.Item2 != null) {
            MessageDialogs.ShowError(loaded.Item2.Message, Window.GetWindow(this));
        }
        // A result that is not a List<string> becomes null and is treated like an empty list.
        List<string> keys = loaded.Item1 as List<string>;

        if (!CollectionUtil.IsListNullOrEmpty(keys)) {
            object selected = initialValue;
            // The current path is passed in as the starting selection, and selected holds the
            // choice when the picker returns true.
            if (SelectFromItemsWindow.ShowPicker(keys, ref selected, null, ResourceStrings.ResolveString(548552687), Window.GetWindow(this))) {
                return selected.ToString();
            }
        }

        // Empty means cancelled or nothing to pick.
        return string.Empty;
    }

    /// <summary>
    /// Shows the given threshold definition in the control.
    /// </summary>
    public void LoadThreshold(MetricThresholdDefinition value) {
        threshold = value;

        // Both fields are refreshed from the new threshold, which keeps a value for each type, so
        // switching the type restores this threshold's own value, not one left from an earlier one.
        if (threshold != null) {
            fixedValue = threshold.FixedValue.HasValue
                ? DecimalHelper.normalize(threshold.FixedValue.Value)
                : null;
            valuePath = threshold.ValuePath;

            UpdateSelectedOption();
            UpdateInputVisibility();
        } else {
            // Index 0 fires the selection handler, but its null-threshold guard keeps it from
            // writing anything.
            thresholdTypeSelector.SelectedOptionIndex = 0;
            // With no threshold, both inputs are hidden and nothing can be edited.
            WpfUtil.SetVisibility(false, valuePathTextBox, fixedValueTextBox);
        }
    }

    protected void OnValueChanged(EventArgs e) {
        ValueChanged?.Invoke(this, e);
    }

    protected void OnSelectionChanged(EventArgs e) {
        SelectionChanged?.Invoke(this, e);
    }

    private static void OnMetricThresholdChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e) {
        ((ThresholdEditor)sender).LoadThreshold(e.NewValue as MetricThresholdDefinition);
    }

    private void OnThresholdTypeSelectionChanged(object sender, EventArgs e) {
        // A null threshold or an unfinished constructor makes this a no-op.
        if (threshold != null && thresholdTypeSelector != null) {
            if (thresholdTypeSelector.SelectedOptionText == FixedValueOptionText) {
                threshold.ThresholdType = CatalogMetricThresholdType.Fixed;
                // Restores the cached value, so typing 5, switching to a path and back leaves
                // FixedValue at 5.
                threshold.FixedValue = fixedValue;
            } else if (thresholdTypeSelector.SelectedOptionText == ValuePathOptionText) {
                threshold.ThresholdType = CatalogMetricThresholdType.SharedMemory;
                threshold.ValuePath = valuePath;
            }

            // The event is raised only after the input swap, so listeners see the new visible box.
            UpdateInputVisibility();
            OnSelectionChanged(EventArgs.Empty);
        }
    }

    private void OnValuePathTextChanged(object sender, TextChangedEventArgs e) {
        // The path is kept both in the cache and in the threshold, so switching types and back
        // keeps the typed text.
        valuePath = valuePathTextBox.Text;
        threshold.ValuePath = valuePath;
        OnValueChanged(EventArgs.Empty);
    }

    private void OnFixedValueTextChanged(object sender, TextChangedEventArgs e) {
        // Value may be null while the text does not parse, and that null is stored as well.
        fixedValue = fixedValueTextBox.Value;
        threshold.FixedValue = fixedValue;
        OnValueChanged(EventArgs.Empty);
    }

    private void UpdateInputVisibility() {
        if (threshold == null) {
            return;
        }

        if (threshold.ThresholdType == CatalogMetricThresholdType.Fixed) {
            WpfUtil.SetVisibility(true, fixedValueTextBox);
            WpfUtil.SetVisibility(false, valuePathTextBox);
            // The box is refilled from the cache, which LoadThreshold normalized for display.
            fixedValueTextBox.Value = fixedValue;
        } else if (threshold.ThresholdType == CatalogMetricThresholdType.SharedMemory) {
            WpfUtil.SetVisibility(true, valuePathTextBox);
            WpfUtil.SetVisibility(false, fixedValueTextBox);
            // Refilled from the threshold itself, which keeps it the same as valuePath.
            valuePathTextBox.Text = threshold.ValuePath;
        }
    }

    private void UpdateSelectedOption() {
        if (threshold != null && thresholdTypeSelector != null) {
            // The handler is removed while the text is set from code, so loading does not write
            // back to the threshold or raise SelectionChanged.
            thresholdTypeSelector.SelectionChanged -= OnThresholdTypeSelectionChanged;
            // The option text is chosen from the type's numeric value.
            thresholdTypeSelector.SelectedOptionText = HelperUtil.Choose((int)threshold.ThresholdType,
                new[] { FixedValueOptionText, ValuePathOptionText });
            thresholdTypeSelector.SelectionChanged += OnThresholdTypeSelectionChanged;
        }
    }
}
