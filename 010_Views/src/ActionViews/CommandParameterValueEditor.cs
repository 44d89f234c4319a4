/*
 * Edits a CommandParameterValue by letting the user pick its kind (constant, field or output) in
 * an option selector and then edit it in one of three editors that share one grid cell, with only
 * the editor for the current kind shown. A new Value flows through the dependency property into
 * ApplyValue, which caches the text for that kind, syncs the selector without firing its handler
 * and sets visibility. Edits in any editor are written back into the same CommandParameterValue
 * object and raise ValueChanged. Switching kinds restores the text last cached for the new kind
 * and raises OptionChanged.
 */
using Morph.CSContracts.CommandParameters;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using Morph.Wpf.Common.ViewControls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ActionViews
{
    /// <summary>
    /// Control that allows editing a parameter that's either a string or a field name or an output field name from
    /// a previous command
    /// </summary>
    internal sealed class CommandParameterValueEditor : UserControl
    {
        /// <summary>
        /// Sits in grid column 1. Its Options string is rebuilt from the two enabled flags below.
        /// </summary>
        private readonly OptionSelector typeSelector;
        private readonly ValidatedTextBox constantTextBox;
        private readonly ValidatedTextBox fieldTextBox;
        private readonly MissableItemComboBox outputComboBox;
        /// <summary>
        /// Last text seen for each kind, so switching away from a kind and back restores what was
        /// typed or selected there.
        /// </summary>
        private string constantValue = string.Empty;
        private string fieldValue = string.Empty;
        private string outputValue = string.Empty;
        private IEnumerable<string> items;
        /// <summary>
        /// Cleared by DisableFirstOption and DisableSecondOption, and read by
        /// SetParameterTypeAvailability to decide which options are listed.
        /// </summary>
        bool constantOptionEnabled = true;
        bool outputOptionEnabled = true;
        private IEnumerable<string> pickerItems;
        /// <summary>
        /// The bound object itself; the change handlers mutate it in place rather than assigning a
        /// new Value.
        /// </summary>
        private CommandParameterValue currentValue;

        private readonly static string constantOptionText = Localizer.Localize("Constant");
        private readonly static string fieldOptionText = Localizer.Localize("Field");
        private readonly static string outputOptionText = Localizer.Localize("Output");

        public CommandParameterValueEditor()
        {
            var panel = new Grid();
            WpfUtil.AddGridColumns(panel, new GridLength(1, GridUnitType.Star), GridLength.Auto);

            typeSelector = new OptionSelector { Width = 24, Height = 24, ToolTip = Localizer.Localize("The type of the parameter value") };
            // Runs while currentValue is still null, so only the option list is set and no
            // selection is synced.
            SetParameterTypeAvailability();
            typeSelector.SelectedOptionChanged += OnTypeSelectorChanged;
            WpfUtil.AddToGrid(typeSelector, panel, 1, 0);

            // All three editors go into column 0, row 0 and overlap; SetVisibility decides which
            // one is seen.
            constantTextBox = ControlFactory.CreateTextBox(null, null, 24, null, HorizontalAlignment.Stretch, VerticalAlignment.Center, OnConstantTextChanged, false);
            // The button runs PickValue, and SetPickerItems hides it while there are no picker
            // items.
            constantTextBox.AddActionButton(IconLibrary.GetIcon("Random"), "Choose a random value", PickValue);
            WpfUtil.AddToGrid(constantTextBox, panel, 0, 0);

            fieldTextBox = ControlFactory.CreateTextBox(null, null, 24, null, HorizontalAlignment.Stretch, VerticalAlignment.Center, OnFieldTextChanged, false);
            WpfUtil.AddToGrid(fieldTextBox, panel, 0, 0);

            outputComboBox = new MissableItemComboBox { Height = 24 };
            outputComboBox.SelectionChanged += OnOutputSelectionChanged;
            WpfUtil.AddToGrid(outputComboBox, panel, 0, 0);
            Content = panel;
        }

        /// <summary>
        /// Matches the selected text against the localized option texts, sets Type and reloads the
        /// cached value for that kind into the shared object.
        /// </summary>
        private void OnTypeSelectorChanged(object sender, EventArgs e)
        {
            if (currentValue is not null
                && typeSelector is not null)
            {
                if (typeSelector.SelectedOptionText == constantOptionText)
                {
                    currentValue.Type = CommandParameterValueType.Constant;
                    currentValue.Value = constantValue;
                }
                else if (typeSelector.SelectedOptionText == fieldOptionText)
                {
                    currentValue.Type = CommandParameterValueType.Field;
                    currentValue.Value = fieldValue;
                }
                else if (typeSelector.SelectedOptionText == outputOptionText)
                {
                    currentValue.Type = CommandParameterValueType.Output;
                    currentValue.Value = outputValue;
                }

                SetVisibility();
                RaiseOptionChanged(EventArgs.Empty);
            }
        }

        private void OnConstantTextChanged(object sender, TextChangedEventArgs e)
        {
            constantValue = constantTextBox.Text;
            currentValue.Value = constantValue;
            RaiseValueChanged(EventArgs.Empty);
        }

        private void OnFieldTextChanged(object sender, TextChangedEventArgs e)
        {
            fieldValue = fieldTextBox.Text;
            currentValue.Value = fieldValue;
            RaiseValueChanged(EventArgs.Empty);
        }

        private void OnOutputSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Caches the combo's selection so a later refill of the combo can reselect it.
            outputValue = outputComboBox.SelectedValue;
            currentValue.Value = outputValue;
            RaiseValueChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Shows the editor for the current kind and pushes the value into it. For Output it
        /// refills the combo from items instead, selecting outputValue.
        /// </summary>
        private void SetVisibility()
        {
            if (currentValue == null)
            {
                return;
            }

            if (currentValue.Type == CommandParameterValueType.Constant)
            {
                WpfUtil.SetVisibility(true, constantTextBox);
                WpfUtil.SetVisibility(false, fieldTextBox, outputComboBox);

                constantTextBox.Text = currentValue.Value;
            }
            else if (currentValue.Type == CommandParameterValueType.Field)
            {
                WpfUtil.SetVisibility(true, fieldTextBox);
                WpfUtil.SetVisibility(false, constantTextBox, outputComboBox);

                fieldTextBox.Text = currentValue.Value;
            }
            else if (currentValue.Type == CommandParameterValueType.Output)
            {
                WpfUtil.SetVisibility(true, outputComboBox);
                WpfUtil.SetVisibility(false, constantTextBox, fieldTextBox);

                SetOutputsCombo();
            }
        }

        /// <summary>
        /// Example: after DisableFirstOption alone, the selector lists "Field|Output"; after both
        /// Disable calls it lists only "Field". It then reselects the current kind.
        /// </summary>
        private void SetParameterTypeAvailability()
        {
            if (typeSelector != null)
            {
                if (constantOptionEnabled && outputOptionEnabled)
                {
                    typeSelector.Options = $"{constantOptionText}|{fieldOptionText}|{outputOptionText}";
                }
                else if (constantOptionEnabled)
                {
                    typeSelector.Options = $"{constantOptionText}|{fieldOptionText}";
                }
                else if (outputOptionEnabled)
                {
                    typeSelector.Options = $"{fieldOptionText}|{outputOptionText}";
                }
                else
                { 
                    typeSelector.Options = $"{fieldOptionText}";
                }
                
                SetparameterTypeCombo();
            }
        }

        private void SetparameterTypeCombo()
        {
            if (currentValue != null
                && typeSelector != null)
            {
                typeSelector.SelectedOptionChanged -= OnTypeSelectorChanged;
                // The handler is detached for this assignment so a programmatic selection does not
                // run OnTypeSelectorChanged and overwrite the value with cached text. The texts
                // are passed in Constant, Field, Output order with the kind's integer value.
                typeSelector.SelectedOptionText = HelperUtil.Choose((int)currentValue.Type, constantOptionText, fieldOptionText, outputOptionText);
                typeSelector.SelectedOptionChanged += OnTypeSelectorChanged;
            }
        }

        public IEnumerable<string> GetItems()
        {
            return items;
        }

        /// <summary>
        /// Items are the choices offered by the output combo; setting them refreshes the combo at
        /// once.
        /// </summary>
        public void SetItems(IEnumerable<string> value)
        {
            items = value;
            SetOutputsCombo();
        }

        private void SetOutputsCombo()
        {
            outputComboBox.SetItems(GetItems(), outputValue, false);
        }

        public void SetPickerItems(IEnumerable<string> value)
        {
            pickerItems = value;
            // The random-value button is shown only when pickerItems is non-null and has at least
            // one entry.
            constantTextBox.ShowActionButton(!CollectionUtil.IsEnumerableNullOrEmpty(pickerItems));
        }

        /// <summary>
        /// Opens a list picker seeded with the current text through the ref argument. Returns an
        /// empty string when there are no picker items or the pick is not accepted.
        /// </summary>
        private string PickValue(string text)
        {
            if (!CollectionUtil.IsEnumerableNullOrEmpty(pickerItems))
            {
                object fieldName = text;
                if (ListPicker.PickItem(pickerItems, ref fieldName, null, Localizer.Localize("Allow the creation of a correction mapping"),
                    Window.GetWindow(this)))
                {
                    var result = fieldName.ToString();
                    return result;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Binds two-way by default. OnValueChanged runs only when a different object is assigned,
        /// not when the handlers mutate the current one.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(CommandParameterValue),
            typeof(CommandParameterValueEditor), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        private static void OnValueChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var control = (CommandParameterValueEditor)dependencyObject;
            control.ApplyValue((CommandParameterValue)e.NewValue);
        }

        public CommandParameterValue Value
        {
            get { return (CommandParameterValue)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Only the cache slot for the value's own kind is updated; the other kinds keep their
        /// earlier cached text.
        /// </summary>
        public void ApplyValue(CommandParameterValue value)
        {
            currentValue = value;
            if (currentValue is not null)
            {
                if (currentValue.Type == CommandParameterValueType.Constant)
                {
                    constantValue = currentValue.Value;
                }
                else if (currentValue.Type == CommandParameterValueType.Field)
                {
                    fieldValue = currentValue.Value;
                }
                else if (currentValue.Type == CommandParameterValueType.Output)
                {
                    outputValue = currentValue.Value;
                }

                SetparameterTypeCombo();
                SetVisibility();

                // Selected after SetVisibility has refilled the combo, so the value is present
                // among its items.
                if (currentValue.Type == CommandParameterValueType.Output)
                {
                    outputComboBox.SelectedValue = currentValue.Value;
                }
            }
            else
            {
                // With no value, resets the selector to its first option and hides all three
                // editors. The type handler ignores this change because currentValue is null.
                typeSelector.SelectedIndex = 0;
                WpfUtil.SetVisibility(false, constantTextBox, fieldTextBox, outputComboBox);
            }
        }

        public event EventHandler OptionChanged;
        public event EventHandler ValueChanged;

        protected void RaiseValueChanged(EventArgs e)
        {
            ValueChanged?.Invoke(this, e);
        }

        protected void RaiseOptionChanged(EventArgs e)
        {
            OptionChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Returns true if the value is okay
        /// </summary>
        public bool ValidateValue(Action? processIfNot)
        {
            // Field values are never rejected. Constant and Output values fail when empty or
            // whitespace-only.
            if (HelperUtil.IsOneOf(currentValue.Type, CommandParameterValueType.Constant, CommandParameterValueType.Output)
                && string.IsNullOrWhiteSpace(currentValue.Value))
            {
                // The caller's callback runs before the editor is focused and the error dialog is
                // shown.
                processIfNot?.Invoke();
                FocusEditor();
                string message;
                if (currentValue.Type == CommandParameterValueType.Constant)
                {
                    message = Localizer.Localize("Please enter a valid constant");
                }
                else
                {
                    message = Localizer.Localize("Please enter a valid value");
                }

                DialogService.ShowError(message, this);
                return false;
            }
            else
            {
                return true;
            }
        }

        public void FocusEditor()
        {
            if (currentValue.Type == CommandParameterValueType.Constant)
            {
                constantTextBox.Focus();
            }
            else if (currentValue.Type == CommandParameterValueType.Field)
            {
                fieldTextBox.Focus();
            }
            else if (currentValue.Type == CommandParameterValueType.Output)
            {
                outputComboBox.Focus();
            }
        }

        /// <summary>
        /// Removes the Constant option from the selector.
        /// </summary>
        public void DisableFirstOption()
        {
            constantOptionEnabled = false;
            SetParameterTypeAvailability();
        }

        /// <summary>
        /// Removes the Output option from the selector.
        /// </summary>
        public void DisableSecondOption()
        {
            outputOptionEnabled = false;
            SetParameterTypeAvailability();
        }
    }
}
