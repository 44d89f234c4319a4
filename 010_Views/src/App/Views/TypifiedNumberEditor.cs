/*
 * A user control that edits a TypifiedNumber in one of three forms: a literal decimal, a parameter
 * name, or a value chosen from a list of column values. A type selector picks the form.
 * UpdateEditors shows the one editor that matches the current type, hides the other two, and loads
 * it from per-type caches (decimalValue, parameterValue, listValue), so switching away and back
 * brings back the earlier entry. Each new TypifiedNumber property value goes through ApplyNumber.
 * Edits in the child editors write into that same object in place and are reported through
 * ValueChanged or TypeChanged. List values come from a dataset through LoadAvailableValues, or are
 * passed in directly through SetAvailableValues.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.Parameters;

namespace App.Views
{
  /// <summary>
  /// Editor for a number that is given directly, by a parameter
  /// or by a value chosen from a list.
  /// </summary>
  internal sealed class TypifiedNumberEditor : UserControl
  {
    #region Instance fields

    NumberTypeSelector numberTypeSelector;
    PortBoxControl numberTextBox;
    ParameterComboBox parameterComboBox;
    ColumnMappingItem valueSelector;
    /// <summary>
    /// Last literal number; it is kept while another type is shown so it can be restored.
    /// </summary>
    decimal? decimalValue;
    /// <summary>
    /// Values offered by the column value selector; they are kept even while another type is shown.
    /// </summary>
    IEnumerable<string> availableValues;
    /// <summary>
    /// Holds the instance passed to ApplyNumber; the handlers change its Type and values in place
    /// instead of assigning a new object to the property.
    /// </summary>
    TypifiedNumber typifiedNumber;
    /// <summary>
    /// Per-type caches for the parameter name and the list value; both start empty.
    /// </summary>
    string parameterValue = String.Empty;
    string listValue = String.Empty;

    #endregion


    #region Construction

    /// <summary>
    /// Constructor.
    /// </summary>
    public TypifiedNumberEditor()
    {
      // A star column holds the editors and an auto column holds the type selector; the three
      // editors are added at the same grid position, so only their visibility tells them apart.
      Grid grid = new Grid();
      WpfUtil.AddGridColumns(
        grid,
        new GridLength[] { new GridLength(1d, GridUnitType.Star), GridLength.Auto });
      Content = grid;

      numberTypeSelector = new NumberTypeSelector();
      numberTypeSelector.AddValueChangedHandler(NumberTypeSelectorValueChanged);
      numberTypeSelector.AddTypeChangedHandler(NumberTypeSelectorTypeChanged);
      numberTypeSelector.AddResetHandler(NumberTypeSelectorReset);
      WpfUtil.AddToGrid(numberTypeSelector, grid, 1, 0, 1, 1);

      numberTextBox = new PortBoxControl() { Height = 24d };
      numberTextBox.TextChanged += NumberTextBoxTextChanged;
      WpfUtil.AddToGrid(numberTextBox, grid, 0, 0, 1, 1);

      parameterComboBox = new ParameterComboBox() { Height = 24d };
      parameterComboBox.SelectedValueChanged += ParameterComboBoxSelectionChanged;
      WpfUtil.AddToGrid(parameterComboBox, grid, 0, 0, 1, 1);

      valueSelector = new ColumnMappingItem() { Height = 24d };
      valueSelector.SelectedValueChanged += ValueSelectorSelectionChanged;
      WpfUtil.AddToGrid(valueSelector, grid, 0, 0, 1, 1);
    }

    #endregion


    #region Dependency properties

    /// <summary>
    /// Binds two-way by default and routes each new value to ApplyNumber through
    /// OnTypifiedNumberChanged.
    /// </summary>
    public static readonly DependencyProperty TypifiedNumberProperty =
      DependencyProperty.Register(
        StringLookup.GetString(-1811282190),
        typeof(TypifiedNumber),
        typeof(TypifiedNumberEditor),
        new FrameworkPropertyMetadata(
          null,
          FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
          OnTypifiedNumberChanged));

    public TypifiedNumber TypifiedNumber
    {
      get
      {
        return (TypifiedNumber)GetValue(TypifiedNumberProperty);
      }
      set
      {
        SetValue(TypifiedNumberProperty, value);
      }
    }

    /// <summary>
    /// Runs when a different value is assigned, including through binding; the in-place changes
    /// made by this control do not trigger it.
    /// </summary>
    static void OnTypifiedNumberChanged(
      DependencyObject d,
      DependencyPropertyChangedEventArgs e)
    {
      ((TypifiedNumberEditor)d).ApplyNumber((TypifiedNumber)e.NewValue);
    }

    #endregion


    #region Events

    public event EventHandler ValueChanged;

    public event EventHandler TypeChanged;

    protected void RaiseValueChanged(EventArgs e)
    {
      ValueChanged?.Invoke(this, e);
    }

    protected void RaiseTypeChanged(EventArgs e)
    {
      TypeChanged?.Invoke(this, e);
    }

    #endregion


    #region Properties

    /// <summary>
    /// This and the following pass-through properties affect only the literal number editor.
    /// </summary>
    public decimal? NumericValue
    {
      get
      {
        return numberTextBox.NumericValue;
      }
      set
      {
        numberTextBox.NumericValue = value;
      }
    }

    public decimal? NumericMinimum
    {
      get
      {
        return numberTextBox.NumericMinimum;
      }
      set
      {
        numberTextBox.NumericMinimum = value;
      }
    }

    public bool AllowsEmptyValue
    {
      get
      {
        return numberTextBox.AllowsEmptyValue;
      }
      set
      {
        numberTextBox.AllowsEmptyValue = value;
      }
    }

    public bool ShowsSpinner
    {
      get
      {
        return numberTextBox.ShowsSpinner;
      }
      set
      {
        numberTextBox.ShowsSpinner = value;
      }
    }

    public bool IsRequired
    {
      get
      {
        return numberTextBox.IsRequired;
      }
      set
      {
        numberTextBox.IsRequired = value;
      }
    }

    public string NewParameterName
    {
      get
      {
        return parameterComboBox.NewParameterName;
      }
      set
      {
        parameterComboBox.NewParameterName = value;
      }
    }

    /// <summary>
    /// Numbers offered by the type selector, separated by semicolons.
    /// </summary>
    public string NumberOptions
    {
      set
      {
        if (WpfUtil.IsDesignMode())
        {
          return;
        }
        if (!String.IsNullOrEmpty(value))
        {
          // Example, under a culture that uses "." as decimal separator: "1;x;2.5" gives [1, 0,
          // 2.5]. Unparsable items become 0, so the positions are kept. A null or empty value
          // clears the options.
          string[] items = value.Split(new char[] { ';' });
          decimal[] options = new decimal[items.Length];
          for (int i = 0; i <= items.Length - 1; i++)
          {
            decimal option;
            if (decimal.TryParse(items[i], out option))
            {
              options[i] = option;
            }
            else
            {
              options[i] = default(decimal);
            }
          }
          numberTypeSelector.SetOptions(options);
          return;
        }
        numberTypeSelector.SetOptions(null);
      }
    }

    public string DecimalLabel
    {
      get
      {
        return numberTypeSelector.GetDecimalLabel();
      }
      set
      {
        numberTypeSelector.SetDecimalLabel(value);
      }
    }

    public string DecimalCaption
    {
      get
      {
        return numberTypeSelector.GetDecimalCaption();
      }
      set
      {
        numberTypeSelector.SetDecimalCaption(value);
      }
    }

    #endregion


    #region Public methods

    public bool Validate(string message, Action onInvalid)
    {
      // A null number is validated as a literal. Each type is checked by its own editor, and an
      // empty message is replaced by a default; Number and ColumnValue share the same default key.
      if (typifiedNumber == null || typifiedNumber.Type == TypifiedNumberType.Number)
      {
        if (String.IsNullOrEmpty(message))
        {
          message = StringLookup.GetString(-1811195747);
        }
        return numberTextBox.Validate(message, onInvalid);
      }
      if (typifiedNumber.Type == TypifiedNumberType.Parameter)
      {
        if (String.IsNullOrEmpty(message))
        {
          message = StringLookup.GetString(-1811197928);
        }
        return parameterComboBox.Validate(message, onInvalid);
      }
      if (String.IsNullOrEmpty(message))
      {
        message = StringLookup.GetString(-1811195747);
      }
      return valueSelector.Validate(message, onInvalid);
    }

    public void FocusEditor()
    {
      if (typifiedNumber == null)
      {
        return;
      }
      if (typifiedNumber.Type == TypifiedNumberType.Number)
      {
        numberTextBox.Focus();
        return;
      }
      if (typifiedNumber.Type == TypifiedNumberType.Parameter)
      {
        parameterComboBox.SetFocus();
        return;
      }
      valueSelector.SetFocus();
    }

    public void RefreshNumber()
    {
      // Re-reads the cached object's current values into the caches and editors.
      ApplyNumber(typifiedNumber);
    }

    public bool IsValueEmpty()
    {
      return numberTextBox.IsValueEmpty();
    }

    public void SetValueEmpty(bool isEmpty)
    {
      numberTextBox.SetValueEmpty(isEmpty);
    }

    public decimal GetStepValue()
    {
      return numberTextBox.GetStepValue();
    }

    public void SetStepValue(decimal step)
    {
      numberTextBox.SetStepValue(step);
    }

    public IEnumerable<string> GetAvailableValues()
    {
      return availableValues;
    }

    public void SetAvailableValues(IEnumerable<string> values)
    {
      availableValues = values;
      // The selector is rebuilt only when column values are shown; otherwise UpdateEditors loads
      // the stored list later, when the type switches to ColumnValue.
      if (typifiedNumber != null && typifiedNumber.Type == TypifiedNumberType.ColumnValue)
      {
        InitializeValueSelector();
      }
    }

    public void SetNumber(TypifiedNumber number, MetaDataset dataset)
    {
      // Assigning the property calls ApplyNumber when the reference changes; the values are loaded
      // afterwards so that LoadAvailableValues sees the new number.
      TypifiedNumber = number;
      LoadAvailableValues(dataset);
    }

    public void LoadAvailableValues(MetaDataset dataset)
    {
      if (dataset != null && TypifiedNumber != null)
      {
        // The current value is passed only when the number is a column value, and null otherwise.
        SetAvailableValues(
          ActionValueFormatter.GetAvailableValues(
            dataset,
            TypifiedNumber.Type == TypifiedNumberType.ColumnValue ? TypifiedNumber.Value : null));
      }
    }

    public ParameterProvider GetParametersProvider()
    {
      return parameterComboBox.ParametersProvider;
    }

    public void SetParametersProvider(ParameterProvider provider)
    {
      parameterComboBox.ParametersProvider = provider;
    }

    public void ClearValue()
    {
      if (numberTypeSelector != null)
      {
        numberTypeSelector.ClearValue();
        // The visible editor is refreshed after the selector's value is cleared or restored.
        UpdateEditors();
      }
    }

    public void RestoreValue()
    {
      if (numberTypeSelector != null)
      {
        numberTypeSelector.RestoreValue();
        UpdateEditors();
      }
    }

    public void ApplyNumber(TypifiedNumber number)
    {
      // Only the cache for the number's own type is updated, so the other caches keep older
      // entries. A null number resets the selector to Number and hides all three editors.
      typifiedNumber = number;
      if (typifiedNumber != null)
      {
        if (typifiedNumber.Type == TypifiedNumberType.Number)
        {
          decimalValue = typifiedNumber.DecimalNumberValue;
        }
        else if (typifiedNumber.Type == TypifiedNumberType.Parameter)
        {
          parameterValue = typifiedNumber.Value;
        }
        else
        {
          listValue = typifiedNumber.Value;
        }
        numberTypeSelector.SetSelectedType(typifiedNumber.Type);
        UpdateEditors();
        return;
      }
      numberTypeSelector.SetSelectedType(TypifiedNumberType.Number);
      WpfUtil.SetVisibility(false, new UIElement[] { numberTextBox, parameterComboBox, valueSelector });
    }

    #endregion


    #region Event handling

    private void NumberTypeSelectorTypeChanged(
      object sender,
      EventArgs e)
    {
      if (typifiedNumber != null && numberTypeSelector != null)
      {
        // After taking the new type, the object receives the cached value for that type, so it
        // matches what the newly shown editor displays; TypeChanged is raised after the editors
        // are refreshed.
        typifiedNumber.Type = numberTypeSelector.GetSelectedType();
        if (typifiedNumber.Type == TypifiedNumberType.Number)
        {
          typifiedNumber.DecimalNumberValue = decimalValue;
        }
        else if (typifiedNumber.Type == TypifiedNumberType.Parameter)
        {
          typifiedNumber.Value = parameterValue;
        }
        else
        {
          typifiedNumber.Value = listValue;
        }
        UpdateEditors();
        RaiseTypeChanged(EventArgs.Empty);
      }
    }

    private void NumberTypeSelectorValueChanged(
      object sender,
      EventArgs e)
    {
      if (typifiedNumber != null && numberTypeSelector != null)
      {
        // Picking a predefined number forces the Number type. Example: options [1, 0, 2.5] and a
        // pick of 2.5 set decimalValue and the text box to 2.5; a null pick keeps the previous
        // decimalValue.
        typifiedNumber.Type = TypifiedNumberType.Number;
        if (numberTypeSelector.Value.HasValue)
        {
          decimalValue = numberTypeSelector.Value.Value;
        }
        typifiedNumber.DecimalNumberValue = decimalValue;
        UpdateEditors();
        RaiseValueChanged(EventArgs.Empty);
      }
    }

    private void NumberTypeSelectorReset(
      object sender,
      EventArgs e)
    {
      // A reset re-selects the object's current type, or Number when there is no object.
      numberTypeSelector.SetSelectedType(typifiedNumber != null ? typifiedNumber.Type : TypifiedNumberType.Number);
    }

    private void NumberTextBoxTextChanged(
      object sender,
      TextChangedEventArgs e)
    {
      // Runs whatever the current type is. The parsed value is also passed to the combo box as
      // NewParameterValue, as an empty string when there is no number.
      decimalValue = numberTextBox.Value;
      parameterComboBox.NewParameterValue = decimalValue.HasValue ? decimalValue.ToString() : String.Empty;
      UpdateTypifiedNumberValue();
      RaiseValueChanged(e);
    }

    private void ParameterComboBoxSelectionChanged(
      object sender,
      SelectionChangedEventArgs e)
    {
      // Only acts in Parameter mode, so selection changes made while the combo box is hidden are
      // ignored.
      if (typifiedNumber.Type == TypifiedNumberType.Parameter)
      {
        parameterValue = parameterComboBox.SelectedValue;
        UpdateTypifiedNumberValue();
        RaiseValueChanged(e);
      }
    }

    private void ValueSelectorSelectionChanged(
      object sender,
      SelectionChangedEventArgs e)
    {
      if (typifiedNumber.Type == TypifiedNumberType.ColumnValue)
      {
        listValue = valueSelector.SelectedValue;
        parameterComboBox.NewParameterValue = listValue;
        UpdateTypifiedNumberValue();
        RaiseValueChanged(e);
      }
    }

    #endregion


    #region Auxiliary methods

    /// <summary>
    /// Writes the visible editor's value into the object; for parameter and list types it reads the
    /// controls directly instead of the caches.
    /// </summary>
    void UpdateTypifiedNumberValue()
    {
      if (typifiedNumber != null)
      {
        if (typifiedNumber.Type == TypifiedNumberType.Number)
        {
          typifiedNumber.DecimalNumberValue = decimalValue;
          return;
        }
        if (typifiedNumber.Type == TypifiedNumberType.Parameter)
        {
          typifiedNumber.Value = parameterComboBox.SelectedValue;
          return;
        }
        if (typifiedNumber.Type == TypifiedNumberType.ColumnValue)
        {
          typifiedNumber.Value = valueSelector.SelectedValue;
        }
      }
    }

    void UpdateEditors()
    {
      if (typifiedNumber == null)
      {
        return;
      }
      if (typifiedNumber.Type == TypifiedNumberType.Number)
      {
        WpfUtil.SetVisibility(true, new UIElement[] { numberTextBox });
        WpfUtil.SetVisibility(false, new UIElement[] { parameterComboBox, valueSelector });
        numberTextBox.Value = decimalValue;
        return;
      }
      if (typifiedNumber.Type == TypifiedNumberType.Parameter)
      {
        WpfUtil.SetVisibility(true, new UIElement[] { parameterComboBox });
        WpfUtil.SetVisibility(false, new UIElement[] { numberTextBox, valueSelector });
        // The handler is detached while the combo box is initialized, so the programmatic
        // selection is not treated as a user edit and raises no ValueChanged.
        parameterComboBox.SelectedValueChanged -= ParameterComboBoxSelectionChanged;
        parameterComboBox.Initialize(parameterValue);
        parameterComboBox.SelectedValueChanged += ParameterComboBoxSelectionChanged;
        return;
      }
      if (typifiedNumber.Type == TypifiedNumberType.ColumnValue)
      {
        WpfUtil.SetVisibility(true, new UIElement[] { valueSelector });
        WpfUtil.SetVisibility(false, new UIElement[] { numberTextBox, parameterComboBox });
        InitializeValueSelector();
      }
    }

    void InitializeValueSelector()
    {
      // Detached for the same reason while the values and selection are set from availableValues
      // and listValue.
      valueSelector.SelectedValueChanged -= ValueSelectorSelectionChanged;
      valueSelector.SetValues(availableValues, listValue, false);
      valueSelector.SelectedValueChanged += ValueSelectorSelectionChanged;
    }

    #endregion
  }
}
