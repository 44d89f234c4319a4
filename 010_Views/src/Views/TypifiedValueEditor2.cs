/*
 * Edits one TypifiedNamedValue in place as a fixed value picked from page name/value pairs, a
 * project parameter or a result column. A three-option selector sets the value's type, and
 * UpdateEditors then shows the matching combo box, one at a time, and loads its items. The value
 * arrives through the TypifiedNamedValue property or Bind, whose change callback ApplyNamedValue
 * syncs the selector and the editors. Selections in the combo boxes write straight into the same
 * object and raise value-changed handlers; a type switch raises type-changed handlers. Handlers
 * are added and removed through lock-free methods rather than event syntax.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.Parameters;
using Morph.Wpf.Common.Utils;

namespace Views;

internal sealed class TypifiedValueEditor2 : UserControl
{
    /// <summary>
    /// These texts are the selector's option labels and also the keys that
    /// TypeSelector_SelectionChanged compares against, so both must come from the same strings.
    /// </summary>
    private static readonly string FixedValueText = Localizer.Localize("fixed value");

    private static readonly string ProjectParameterText = Localizer.Localize("project parameter");

    private static readonly string ColumnValueText = Localizer.Localize("column value");

    private readonly SelectionOptionControl typeSelector;

    private readonly MissableItemComboBox fixedValueComboBox;

    private readonly ParameterComboBox parameterComboBox;

    private readonly MissableItemComboBox columnComboBox;

    /// <summary>
    /// Null until LoadColumns runs; ValidateValue returns false while it is null.
    /// </summary>
    private IEnumerable<string> knownColumns;

    /// <summary>
    /// Item1 is the shown name and Item2 the stored value; LoadFixedValues may append to this list,
    /// which is the caller's own list from SetPages.
    /// </summary>
    private List<Tuple<string, string>> pages;

    private Action pickAction;

    private readonly IconImageButton pickButton;

    /// <summary>
    /// Read only by UpdateEditors and the Activate/Deactivate methods; changing it does not update
    /// the pick button until UpdateEditors runs again.
    /// </summary>
    private bool isPickerEnabled;

    /// <summary>
    /// The object being edited; the combo handlers write into it directly, so the caller sees
    /// changes without reading anything back.
    /// </summary>
    private TypifiedNamedValue namedValue;

    /// <summary>
    /// Handler chains for value and type changes, edited only through the Add and Remove methods
    /// below.
    /// </summary>
    private EventHandler valueChanged;

    private EventHandler typeChanged;

    /// <summary>
    /// Two-way by default; each new value, including null, goes to ApplyNamedValue.
    /// </summary>
    public static readonly DependencyProperty TypifiedNamedValueProperty = DependencyProperty.Register(
        ResourceStrings.ResolveString(548593956),
        typeof(TypifiedNamedValue), typeof(TypifiedValueEditor2),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
            OnTypifiedNamedValueChanged));

    public TypifiedValueEditor2()
    {
        var grid = new Grid();
        // Column 0 takes the remaining width for the combo boxes, column 1 holds the pick button
        // and column 2 the type selector.
        WpfUtil.AddGridColumns(grid, new GridLength(1.0, GridUnitType.Star), GridLength.Auto, GridLength.Auto);
        var value = new SelectionOptionControl
        {
            Width = 24.0, Height = 24.0
        };
        value.ToolTip = Localizer.Localize("Remove");
        // Newline-separated options in this order give index 0 fixed value, index 1 project
        // parameter and index 2 column value; ApplyNamedValue selects index 0 when the value is
        // cleared.
        value.ItemsText = $"{FixedValueText}\n{ProjectParameterText}\n{ColumnValueText}";
        this.typeSelector = value;
        this.typeSelector.SelectionChanged += TypeSelector_SelectionChanged;
        WpfUtil.AddToGrid(this.typeSelector, grid, 2);
        this.fixedValueComboBox = new MissableItemComboBox
        {
            Height = 24.0
        };
        MissableItemComboBox comboBox = this.fixedValueComboBox;
        comboBox.SelectionChanged += delegate(object _, SelectionChangedEventArgs e)
        {
            // The combo index maps into pages: index 1 sets Name to pages[1].Item1 and Value to
            // pages[1].Item2; no pages or an out-of-range index clears both.
            if (CollectionUtil.IsListNullOrEmpty(this.pages) || this.fixedValueComboBox.SelectedIndex < 0 ||
                this.fixedValueComboBox.SelectedIndex >= this.pages.Count)
            {
                this.namedValue.Value = string.Empty;
                this.namedValue.Name = string.Empty;
            }
            else
            {
                this.namedValue.Value = this.pages[this.fixedValueComboBox.SelectedIndex].Item2;
                this.namedValue.Name = this.pages[this.fixedValueComboBox.SelectedIndex].Item1;
            }

            this.OnValueChanged(e);
        };
        WpfUtil.AddToGrid(this.fixedValueComboBox, grid);
        this.parameterComboBox = new ParameterComboBox
        {
            Height = 24.0
        };
        this.parameterComboBox.SelectionChanged += ParameterComboBox_SelectionChanged;
        WpfUtil.AddToGrid(this.parameterComboBox, grid, 0, 0, 2);
        this.columnComboBox = new MissableItemComboBox
        {
            Height = 24.0
        };
        this.columnComboBox.SelectionChanged += ColumnComboBox_SelectionChanged;
        WpfUtil.AddToGrid(this.columnComboBox, grid, 0, 0, 2);
        this.pickButton = new IconImageButton
        {
            Width = 24.0, Height = 24.0
        };
        this.pickButton.Click += PickButton_Click;
        WpfUtil.AddToGrid(this.pickButton, grid, 1);
        this.Content = grid;
    }

    private void TypeSelector_SelectionChanged(object sender, EventArgs e)
    {
        // Ignored until a value is bound. Text that matches none of the three keeps the old type
        // but still reloads the editors and raises type-changed handlers.
        if (this.namedValue != null && this.typeSelector != null)
        {
            if (this.typeSelector.SelectedOptionText == FixedValueText)
            {
                this.namedValue.Type = TypifiedNamedValueType.FixedValue;
            }
            else if (this.typeSelector.SelectedOptionText == ProjectParameterText)
            {
                this.namedValue.Type = TypifiedNamedValueType.ProjectParameter;
            }
            else if (this.typeSelector.SelectedOptionText == ColumnValueText)
            {
                this.namedValue.Type = TypifiedNamedValueType.ResultColumn;
            }

            this.UpdateEditors();
            this.OnTypeChanged(EventArgs.Empty);
        }
    }

    private void ParameterComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        this.namedValue.ParameterName = this.parameterComboBox.SelectedValue;
        this.OnValueChanged(e);
    }

    private void ColumnComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        this.namedValue.ColumnName = this.columnComboBox.SelectedValue;
        this.OnValueChanged(e);
    }

    private void UpdateEditors()
    {
        if (this.namedValue == null)
        {
            return;
        }

        // Types other than these three leave visibility and items untouched.
        if (this.namedValue.Type == TypifiedNamedValueType.FixedValue)
        {
            WpfUtil.SetVisibility(true, this.fixedValueComboBox);
            WpfUtil.SetVisibility(false, this.parameterComboBox, this.columnComboBox);
            // The pick button appears only in fixed-value mode, and only when IsPickerEnabled is
            // set.
            WpfUtil.SetVisibility(this.IsPickerEnabled, this.pickButton);
            this.LoadFixedValues();
        }
        else if (this.namedValue.Type == TypifiedNamedValueType.ProjectParameter)
        {
            WpfUtil.SetVisibility(true, this.parameterComboBox);
            WpfUtil.SetVisibility(false, this.fixedValueComboBox, this.columnComboBox, this.pickButton);
            this.LoadParameters();
        }
        else if (this.namedValue.Type == TypifiedNamedValueType.ResultColumn)
        {
            WpfUtil.SetVisibility(true, this.columnComboBox);
            WpfUtil.SetVisibility(false, this.fixedValueComboBox, this.parameterComboBox, this.pickButton);
            this.LoadColumnItems();
        }
    }

    private void LoadFixedValues()
    {
        this.fixedValueComboBox.SelectionChanged -= ColumnComboBox_SelectionChanged;
        if (this.pages != null)
        {
            var values = (from pair in this.pages
                select pair.Item1).ToList();
            // Only a fixed-value object that has a value gets preselected; otherwise the names
            // load with no selection.
            if (this.namedValue != null && this.namedValue.Type == TypifiedNamedValueType.FixedValue && this.namedValue.HasValue)
            {
                // Matches by Value when one is set, otherwise by Name. The first match is taken if
                // two pages share that value or name.
                var value = !string.IsNullOrEmpty(this.namedValue.Value)
                    ? this.pages.FirstOrDefault(MatchesValue)
                    : this.pages.FirstOrDefault(MatchesName);
                // When no page matches, the current pair is appended so it can be selected.
                // Example: pages (A,1) and (B,2) with Name C and Value 3 gain (C,3) at index 2,
                // after values was built from A and B only.
                if ((value != null ? this.pages.IndexOf(value) : -1) == -1)
                {
                    var item = new Tuple<string, string>(this.namedValue.Name, this.namedValue.Value);
                    this.pages.Add(item);
                }

                this.fixedValueComboBox.LoadItemsFromStrings(values, this.namedValue.Name, false);
            }
            else
            {
                this.fixedValueComboBox.LoadItemsFromStrings(values, null, false);
            }
        }
        else if (this.namedValue != null && this.namedValue.HasValue)
        {
            // With no page list, a one-entry list holding the current pair is created, and the
            // combo box is loaded with no list and the current name as its selection.
            this.pages = new List<Tuple<string, string>>
            {
                new Tuple<string, string>(this.namedValue.Name, this.namedValue.Value)
            };
            this.fixedValueComboBox.LoadItemsFromStrings(null, this.namedValue.Name, false);
        }
        else
        {
            this.fixedValueComboBox.ClearSelection();
        }

        this.fixedValueComboBox.SelectionChanged += ColumnComboBox_SelectionChanged;
    }

    private void LoadParameters()
    {
        // While the handler is detached, any selection change that Initialize causes neither
        // writes back into the value nor raises value-changed handlers.
        this.parameterComboBox.SelectionChanged -= ParameterComboBox_SelectionChanged;
        this.parameterComboBox.Initialize(this.namedValue.ParameterName);
        this.parameterComboBox.SelectionChanged += ParameterComboBox_SelectionChanged;
    }

    private void LoadColumnItems()
    {
        // Same detach pattern, so reloading the column list does not overwrite ColumnName.
        this.columnComboBox.SelectionChanged -= ColumnComboBox_SelectionChanged;
        this.columnComboBox.LoadItemsFromStrings(this.knownColumns, this.namedValue.ColumnName, false);
        this.columnComboBox.SelectionChanged += ColumnComboBox_SelectionChanged;
    }

    public bool ValidateValue(string fieldName, Action onInvalid)
    {
        // Returns false before LoadColumns has run or when there is no value, whatever the type.
        if (this.knownColumns == null || this.namedValue == null)
        {
            return false;
        }

        // Only the fixed-value check uses fieldName; the other two pass fixed labels, and any type
        // beyond the first two is validated as a column.
        if (this.namedValue.Type == TypifiedNamedValueType.FixedValue)
        {
            return this.fixedValueComboBox.ValidateRequired(fieldName, onInvalid);
        }

        if (this.namedValue.Type == TypifiedNamedValueType.ProjectParameter)
        {
            return this.parameterComboBox.ValidateRequired("project parameter", onInvalid);
        }

        return this.columnComboBox.ValidateRequired("value column", onInvalid);
    }

    public void FocusValue()
    {
        if (this.namedValue == null)
        {
            return;
        }

        // As in ValidateValue, every type other than the first two focuses the column box.
        if (this.namedValue.Type == TypifiedNamedValueType.FixedValue)
        {
            this.fixedValueComboBox.Focus();
        }
        else if (this.namedValue.Type == TypifiedNamedValueType.ProjectParameter)
        {
            this.parameterComboBox.Focus();
        }
        else
        {
            this.columnComboBox.Focus();
        }
    }

    private void UpdateTypeSelector()
    {
        if (this.namedValue != null && this.typeSelector != null)
        {
            // Detached so that showing the bound type does not write it back or raise type-changed
            // handlers.
            this.typeSelector.SelectionChanged -= TypeSelector_SelectionChanged;
            // Any type other than FixedValue and ProjectParameter shows the column text.
            this.typeSelector.SelectedOptionText = this.namedValue.Type switch
            {
                TypifiedNamedValueType.FixedValue => FixedValueText,
                TypifiedNamedValueType.ProjectParameter => ProjectParameterText,
                _ => ColumnValueText,
            };

            this.typeSelector.SelectionChanged += TypeSelector_SelectionChanged;
        }
    }

    public void Bind(TypifiedNamedValue value, MetaDataset dataset)
    {
        // Assigning the property runs ApplyNamedValue when the value changes, so namedValue is
        // current before LoadColumns reads its ColumnName.
        this.TypifiedNamedValue = value;
        this.LoadColumns(dataset);
    }

    public void LoadColumns(MetaDataset dataset)
    {
        this.knownColumns = MetaDataset.GetKnownColumnNames(dataset, this.namedValue.ColumnName);
        this.LoadColumnItems();
    }

    public void SetPages(List<Tuple<string, string>> values)
    {
        // The list is kept by reference, not copied, so pages appended by LoadFixedValues land in
        // the caller's list.
        this.pages = values;
        this.LoadFixedValues();
    }

    public string NewParameterName
    {
        get
        {
            return this.parameterComboBox.NewParameterName;
        }
        set
        {
            this.parameterComboBox.NewParameterName = value;
        }
    }

    public Action GetPickAction()
    {
        return this.pickAction;
    }

    public void SetPickAction(Action action)
    {
        this.pickAction = action;
    }

    private void PickButton_Click(object sender, RoutedEventArgs e)
    {
        // With no action set, the click does nothing.
        this.GetPickAction()?.Invoke();
    }

    public bool IsPickButtonEnabled()
    {
        // Reports the enabled state only; visibility is set separately by UpdateEditors.
        return this.pickButton.IsEnabled;
    }

    public void SetPickButtonEnabled(bool enabled)
    {
        this.pickButton.IsEnabled = enabled;
    }

    public bool IsPickerEnabled
    {
        get
        {
            return this.isPickerEnabled;
        }
        set
        {
            this.isPickerEnabled = value;
        }
    }

    public void ActivatePicker()
    {
        // Acts only when the picker is enabled and the value is in fixed-value mode; otherwise the
        // icon is left as it is.
        if (this.IsPickerEnabled && this.namedValue != null && this.namedValue.Type == TypifiedNamedValueType.FixedValue)
        {
            this.pickButton.ActivateIcon();
        }
    }

    public void DeactivatePicker()
    {
        if (this.IsPickerEnabled && this.namedValue != null && this.namedValue.Type == TypifiedNamedValueType.FixedValue)
        {
            this.pickButton.DeactivateIcon();
        }
    }

    private static void OnTypifiedNamedValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((TypifiedValueEditor2)d)
            .ApplyNamedValue((TypifiedNamedValue)e.NewValue);
    }

    public TypifiedNamedValue TypifiedNamedValue
    {
        get
        {
            return (TypifiedNamedValue)this.GetValue(TypifiedNamedValueProperty);
        }
        set
        {
            this.SetValue(TypifiedNamedValueProperty, value);
        }
    }

    public void ApplyNamedValue(TypifiedNamedValue value)
    {
        // Holds the same reference as the property, so edits through the combo boxes change the
        // bound object.
        this.namedValue = value;
        if (this.namedValue != null)
        {
            this.UpdateTypeSelector();
            this.UpdateEditors();
            if (this.namedValue.Type == TypifiedNamedValueType.FixedValue)
            {
                this.LoadFixedValues();
            }
            else if (this.namedValue.Type == TypifiedNamedValueType.ProjectParameter)
            {
                this.parameterComboBox.SelectedValue = this.namedValue.ParameterName;
            }
            else if (this.namedValue.Type == TypifiedNamedValueType.ResultColumn)
            {
                this.columnComboBox.SelectedValue = this.namedValue.ColumnName;
            }
        }
        else
        {
            // Selecting index 0 while namedValue is already null makes
            // TypeSelector_SelectionChanged return early, so the reset raises no type-changed
            // handlers.
            this.typeSelector.SelectedOptionIndex = 0;
            this.fixedValueComboBox.Clear(false);
            this.parameterComboBox.Clear(false);
            this.columnComboBox.ClearSelection();
            // With no value, every editor and the pick button are hidden.
            WpfUtil.SetVisibility(false, this.fixedValueComboBox, this.parameterComboBox, this.columnComboBox, this.pickButton);
        }
    }

    public void AddValueChangedHandler(EventHandler handler)
    {
        // Lock-free add: the chain is rebuilt from the value that was read and swapped in only if
        // the field still holds it; if another thread changed it in the meantime, the loop retries
        // with the newer chain, so no handler is lost.
        EventHandler current = this.valueChanged;
        while (true)
        {
            EventHandler previous = current;
            EventHandler combined = (EventHandler)Delegate.Combine(previous, handler);
            current = Interlocked.CompareExchange(ref this.valueChanged, combined, previous);
            if (current == previous)
            {
                break;
            }
        }
    }

    public void RemoveValueChangedHandler(EventHandler handler)
    {
        // Same retry loop; removing a handler that is not in the chain leaves the chain unchanged.
        EventHandler current = this.valueChanged;
        while (true)
        {
            EventHandler previous = current;
            EventHandler remaining = (EventHandler)Delegate.Remove(previous, handler);
            current = Interlocked.CompareExchange(ref this.valueChanged, remaining, previous);
            if (current == previous)
            {
                break;
            }
        }
    }

    public void AddTypeChangedHandler(EventHandler handler)
    {
        // Same pattern as the value-changed add, applied to the type-changed chain.
        EventHandler current = this.typeChanged;
        while (true)
        {
            EventHandler previous = current;
            EventHandler combined = (EventHandler)Delegate.Combine(previous, handler);
            current = Interlocked.CompareExchange(ref this.typeChanged, combined, previous);
            if (current == previous)
            {
                break;
            }
        }
    }

    public void RemoveTypeChangedHandler(EventHandler handler)
    {
        // Same remove loop, applied to the type-changed chain.
        EventHandler current = this.typeChanged;
        while (true)
        {
            EventHandler previous = current;
            EventHandler remaining = (EventHandler)Delegate.Remove(previous, handler);
            current = Interlocked.CompareExchange(ref this.typeChanged, remaining, previous);
            if (current == previous)
            {
                break;
            }
        }
    }

    protected void OnValueChanged(EventArgs e)
    {
        // Nothing happens when no handler is attached.
        this.valueChanged?.Invoke(this, e);
    }

    protected void OnTypeChanged(EventArgs e)
    {
        this.typeChanged?.Invoke(this, e);
    }

    /// <summary>
    /// Ordinal string equality; two nulls also match.
    /// </summary>
    private bool MatchesValue(Tuple<string, string> pair)
    {
        return pair.Item2 == this.namedValue.Value;
    }

    private bool MatchesName(Tuple<string, string> pair)
    {
        return pair.Item1 == this.namedValue.Name;
    }
}
