/*
 * A WPF control that edits one CommandParameterValue whose type is Text, Variable or ListOption. A
 * type selector in the right-hand column decides which of three editors, all stacked in the same
 * left-hand cell, is visible: a text box, a variable box or an array combo box. The control keeps
 * the last input for each type separately, so switching type restores what was typed for that type
 * earlier. A new object given to the Value property goes through ApplyValue, which fills those
 * caches, selects the matching type without firing the selector's handler, and shows the matching
 * editor. Edits write straight into the bound object and raise ValueChanged, and type switches
 * raise OptionChanged.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using Morph.CSContracts.CommandParameters;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;

namespace Views
{

  /// <summary>
  /// A user control that edits a <see cref="CommandParameterValue"/> instance.
  /// </summary>
  internal sealed class CommandParameterEditor : UserControl
  {
    /// <summary>
    /// These labels are also compared against SelectedOptionText to work out the chosen type, so
    /// they must match the strings ShowCorrectAmountOfTypes puts into ItemsText.
    /// </summary>
    static readonly string TextTypeText = Localizer.Localize("Text");
    static readonly string VariableTypeText = Localizer.Localize("Variable");
    static readonly string ArrayTypeText = Localizer.Localize("Array");

    /// <summary>
    /// Every new value is passed on to ApplyValue through OnValueChanged. Edits change the instance
    /// held here, and the control itself never assigns a new one.
    /// </summary>
    public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
      nameof(Value),
      typeof(CommandParameterValue),
      typeof(CommandParameterEditor),
      new FrameworkPropertyMetadata(
        defaultValue: null,
        flags: FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
        propertyChangedCallback: OnValueChanged));

    readonly SelectionOptionControl _typeSelectControlBox;
    readonly ActionTextBox _textBox;
    readonly ActionTextBox _variableBox;
    readonly MissableItemComboBox _arrayComboBox;

    /// <summary>
    /// These hold the last input per type. They start empty, so switching to a type that was never
    /// used writes an empty string rather than null.
    /// </summary>
    string _text = string.Empty;
    string _variable = string.Empty;
    string _array = string.Empty;

    /// <summary>
    /// These flags are read by ShowCorrectAmountOfTypes. Once HideTextOption or HideAltOption
    /// clears them, nothing in this class sets them back.
    /// </summary>
    bool _showTextType = true;
    bool _showArrayType = true;

    /// <summary>
    /// This stays null until SetChoices is called. A null or empty picker list disables the text
    /// box's action.
    /// </summary>
    IEnumerable<string> _supportedArrayList;
    IEnumerable<string> _supportedTextEditorVariables;

    CommandParameterValue _value;

    /// <summary>
    /// Occurs when the value of the current item is changed.
    /// </summary>
    public event EventHandler ValueChanged;

    /// <summary>
    /// Occurs when the type of the current item is changed.
    /// </summary>
    public event EventHandler OptionChanged;

    /// <summary>
    /// Initializes a new instance of the <see cref="CommandParameterEditor"/> class.
    /// </summary>
    public CommandParameterEditor()
    {
      // Column 0 stretches to hold the editors, and column 1 sizes to the 24-pixel type selector.
      var grid = new Grid();
      grid.AddGridColumns
      (
        new GridLength(1, GridUnitType.Star),
        GridLength.Auto
      );
      _typeSelectControlBox = new SelectionOptionControl
      {
        Width = 24, Height = 24, ToolTip = Localizer.Localize("ToolTip_ParameterType")
      };
      // This runs before the editors exist. That is fine because SelectCurrentType does nothing
      // while _value is still null.
      ShowCorrectAmountOfTypes();
      _typeSelectControlBox.SelectionChanged += OnTypeOptionChanged;
      _typeSelectControlBox.AddToGrid(grid, 1, 0);
      // The lambda reads the _textBox field when it runs, so it can refer to the box that is
      // created on the next statement.
      TextChangedEventHandler onTextChanged = (_, _) =>
      {
        _text = _textBox.Text;
        _value.Value = _text;
        RaiseValueChanged(System.EventArgs.Empty);
      };
      _textBox = ControlFactory.CreateActionTextBox(null, null, 24, null, HorizontalAlignment.Stretch, VerticalAlignment.Center, onTextChanged, false);
      // OnEditBoxTextChanged is passed as the callback for the box's action button.
      _textBox.ConfigureSyncAction(ResourceLoader.GetImage(ResourceStrings.ResolveString(548606018)), ResourceStrings.ResolveString(548637944), OnEditBoxTextChanged);
      // The text box, variable box and combo box share cell (0,0). Only UpdateTextControl's
      // visibility settings keep them from overlapping.
      _textBox.AddToGrid(grid, 0, 0);
      _variableBox = ControlFactory.CreateActionTextBox(null, null, 24, null, HorizontalAlignment.Stretch, VerticalAlignment.Center, OnVariableBoxOnTextChanged, false);
      _variableBox.AddToGrid(grid, 0, 0);
      _arrayComboBox = new MissableItemComboBox {Height = 24};
      _arrayComboBox.SelectionChanged += OnArrayComboBoxOnSelectionChanged;
      _arrayComboBox.AddToGrid(grid, 0, 0);
      Content = grid;
    }

    /// <summary>
    /// The selector label is mapped to a type, and that type's cached input is restored into the
    /// value. For example, with _text "abc" and _variable "x", picking Variable sets Value to "x",
    /// and picking Text again sets it back to "abc". A label that matches none of the three leaves
    /// Type as it was but still refreshes the editor and raises OptionChanged.
    /// </summary>
    void OnTypeOptionChanged(object sender, System.EventArgs e)
    {
      if (_value != null && _typeSelectControlBox != null)
      {
        if (_typeSelectControlBox.SelectedOptionText == TextTypeText)
        {
          _value.Type = CommandParameterValueType.Text;
          _value.Value = _text;
        }
        else if (_typeSelectControlBox.SelectedOptionText == VariableTypeText)
        {
          _value.Type = CommandParameterValueType.Variable;
          _value.Value = _variable;
        }
        else if (_typeSelectControlBox.SelectedOptionText == ArrayTypeText)
        {
          _value.Type = CommandParameterValueType.ListOption;
          _value.Value = _array;
        }

        // The editor is refreshed before the event is raised, so listeners see the editor that
        // matches the new type.
        UpdateTextControl();
        RaiseOptionChanged(System.EventArgs.Empty);
      }
    }

    void OnVariableBoxOnTextChanged(object sender, TextChangedEventArgs e)
    {
      _variable = _variableBox.Text;
      _value.Value = _variable;
      RaiseValueChanged(System.EventArgs.Empty);
    }

    /// <summary>
    /// _array is cached whatever the current type. Value is written only for ListOption, because a
    /// reload of the combo can change its selection while another type is active.
    /// </summary>
    void OnArrayComboBoxOnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
      _array = _arrayComboBox.SelectedValue;
      if (_value.Type == CommandParameterValueType.ListOption)
      {
        _value.Value = _array;
        RaiseValueChanged(System.EventArgs.Empty);
      }
    }

    void UpdateTextControl()
    {
      // With a null value, visibility is left as it is. ApplyValue hides all three editors itself
      // in that case.
      if (_value == null)
      {
        return;
      }

      if (_value.Type == CommandParameterValueType.Text)
      {
        WpfUtil.SetVisibility(true, _textBox);
        WpfUtil.SetVisibility(false, _variableBox, _arrayComboBox);
        _textBox.Text = _value.Value;
      }
      else if (_value.Type == CommandParameterValueType.Variable)
      {
        WpfUtil.SetVisibility(true, _variableBox);
        WpfUtil.SetVisibility(false, _textBox, _arrayComboBox);
        _variableBox.Text = _value.Value;
      }
      else if (_value.Type == CommandParameterValueType.ListOption)
      {
        WpfUtil.SetVisibility(true, _arrayComboBox);
        WpfUtil.SetVisibility(false, _textBox, _variableBox);
        // For ListOption the combo items are reloaded, with the cached _array as the selection,
        // instead of text being assigned.
        UpdateArrayComboBox();
      }
    }

    void SelectCurrentType()
    {
      if (_value != null && _typeSelectControlBox != null)
      {
        // The handler is detached during this assignment. Otherwise the programmatic selection
        // would run OnTypeOptionChanged, which would overwrite Value with a cached string and
        // raise OptionChanged.
        _typeSelectControlBox.SelectionChanged -= OnTypeOptionChanged;
        // The numeric value of Type is passed together with the labels in Text, Variable,
        // ListOption order.
        _typeSelectControlBox.SelectedOptionText = HelperUtil.Choose
        (
          (int) _value.Type,
          TextTypeText,
          VariableTypeText,
          ArrayTypeText
        );
        _typeSelectControlBox.SelectionChanged += OnTypeOptionChanged;
      }
    }

    /// <summary>
    /// The option list is rebuilt from the two flags. For example, after HideTextOption with arrays
    /// still shown, the items are Variable and Array joined by the separator. The current type is
    /// then selected again, because the item list has changed.
    /// </summary>
    void ShowCorrectAmountOfTypes()
    {
      if (_typeSelectControlBox != null)
      {
        var separator = ResourceStrings.ResolveString(548617661);
        if (_showTextType && _showArrayType)
        {
          _typeSelectControlBox.ItemsText = $"{TextTypeText}{separator}{VariableTypeText}{separator}{ArrayTypeText}";
        }
        else if (_showTextType)
        {
          _typeSelectControlBox.ItemsText = TextTypeText + separator + VariableTypeText;
        }
        else if (_showArrayType)
        {
          _typeSelectControlBox.ItemsText = VariableTypeText + separator + ArrayTypeText;
        }
        else
        {
          _typeSelectControlBox.ItemsText = VariableTypeText;
        }

        // SelectCurrentType returns at once when no value is bound yet, as happens during
        // construction.
        SelectCurrentType();
      }
    }

    /// <summary>
    /// Ensures that the current value in the control is as the current settings.
    /// </summary>
    /// <param name="invalidSettingsAction">An action that is called when the validation fails.</param>
    /// <returns>True if the validation passes; false otherwise.</returns>
    public bool ValidateValue(System.Action invalidSettingsAction)
    {
      // Only Text and ListOption must be non-blank, and a Variable value is never rejected here.
      // On failure the callback runs first, then focus moves to the editor, then the error dialog
      // is shown.
      if (HelperUtil.IsOneOf(_value.Type, CommandParameterValueType.Text, CommandParameterValueType.ListOption) && string.IsNullOrWhiteSpace(_value.Value))
      {
        invalidSettingsAction?.Invoke();
        FocusInvalidInput();
        string message = _value.Type == CommandParameterValueType.Text
          ? Localizer.Localize("CommandParameterValueInvalidText")
          : Localizer.Localize("CannotEmptyVariable");
        MessageDialogs.ShowError(message, this);
        return false;
      }

      return true;
    }

    /// <summary>
    /// Sets the focus to the control that holds the value of the current item.
    /// </summary>
    public void FocusInvalidInput()
    {
      // Focus goes to whichever editor matches the current type, which is the visible one after
      // UpdateTextControl.
      if (_value.Type == CommandParameterValueType.Text)
      {
        _textBox.Focus();
      }
      else if (_value.Type == CommandParameterValueType.Variable)
      {
        _variableBox.Focus();
      }
      else if (_value.Type == CommandParameterValueType.ListOption)
      {
        _arrayComboBox.Focus();
      }
    }

    /// <summary>
    /// Removes the possibility to edit the value control as a text.
    /// </summary>
    public void HideTextOption()
    {
      // There is no method that shows the option again, so hiding is one-way for this instance.
      _showTextType = false;
      ShowCorrectAmountOfTypes();
    }

    /// <summary>
    /// Removes the possibility to edit the value control as an array.
    /// </summary>
    public void HideAltOption()
    {
      _showArrayType = false;
      ShowCorrectAmountOfTypes();
    }

    /// <summary>
    /// Gets the list of available arrays.
    /// </summary>
    /// <returns>The supported list of available arrays.</returns>
    public IEnumerable<string> GetChoices()
    {
      // This returns null until SetChoices has been called.
      return _supportedArrayList;
    }

    /// <summary>
    /// Sets the available arrays.
    /// </summary>
    /// <param name="list">The list of arrays that are available.</param>
    public void SetChoices(IEnumerable<string> list)
    {
      _supportedArrayList = list;
      // The combo is reloaded at once, keeping the cached _array as the selected item.
      UpdateArrayComboBox();
    }

    void UpdateArrayComboBox()
    {
      _arrayComboBox.LoadItemsFromStrings(GetChoices(), _array, false);
    }

    /// <summary>
    /// Sets the supported editor variables that are when editing text that the user can use.
    /// </summary>
    /// <param name="list">The collection with all the supported variables.</param>
    public void SetPickerItems(IEnumerable<string> list)
    {
      _supportedTextEditorVariables = list;
      // The action button is enabled only when the list has at least one entry. Passing null or an
      // empty list disables it.
      _textBox.SetActionEnabled(!_supportedTextEditorVariables.IsEnumerableNullOrEmpty());
    }

    string OnEditBoxTextChanged(string text)
    {
      // textItem goes in holding the box's current text and comes back holding the chosen item
      // when the picker returns true. A cancelled picker, or no variable list, yields an empty
      // string.
      if (!_supportedTextEditorVariables.IsEnumerableNullOrEmpty())
      {
        object textItem = text;
        var result = SelectFromItemsWindow.ShowPicker(_supportedTextEditorVariables, ref textItem, null, Localizer.Localize("VariableList"), Window.GetWindow(this));
        return result ? textItem.ToString() : string.Empty;
      }

      return string.Empty;
    }

    /// <summary>
    /// DependencyProperty.Register requires a static callback, so this one casts the sender and
    /// forwards to the instance method.
    /// </summary>
    static void OnValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
    {
      ((CommandParameterEditor) sender).ApplyValue((CommandParameterValue) e.NewValue);
    }

    /// <summary>
    /// Gets or sets the value
    /// </summary>
    public CommandParameterValue Value
    {
      get => (CommandParameterValue) GetValue(ValueProperty);
      set => SetValue(ValueProperty, value);
    }

    /// <summary>
    /// Callback to call when the value changes.
    /// </summary>
    /// <param name="value">The new value.</param>
    public void ApplyValue(CommandParameterValue value)
    {
      // Only the cache for the value's own type is overwritten. The other caches keep earlier
      // input, even input typed for a previously bound value.
      _value = value;

      if (_value != null)
      {
        if (_value.Type == CommandParameterValueType.Text)
        {
          _text = _value.Value;
        }
        else if (_value.Type == CommandParameterValueType.Variable)
        {
          _variable = _value.Value;
        }
        else if (_value.Type == CommandParameterValueType.ListOption)
        {
          _array = _value.Value;
        }

        // The type is selected before the editors are updated. SelectCurrentType does this without
        // firing OnTypeOptionChanged, so the incoming Value is not replaced by a cached string.
        SelectCurrentType();
        UpdateTextControl();
        if (_value.Type == CommandParameterValueType.ListOption)
        {
          // The combo's selection is set explicitly once its items have been reloaded in
          // UpdateTextControl.
          _arrayComboBox.SelectedValue = _value.Value;
        }
      }
      else
      {
        // The selector handler stays attached here, but it returns at once because _value is null.
        // The per-type caches are left untouched.
        _typeSelectControlBox.SelectedOptionIndex = 0;
        WpfUtil.SetVisibility(false, _textBox, _variableBox, _arrayComboBox);
      }
    }

    protected void RaiseValueChanged(System.EventArgs e)
    {
      ValueChanged?.Invoke(this, e);
    }

    protected void RaiseOptionChanged(System.EventArgs e)
    {
      OptionChanged?.Invoke(this, e);
    }
  }
}
