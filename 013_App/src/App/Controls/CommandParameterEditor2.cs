using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.CommandParameters;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;

namespace App.Controls
{
    /// <summary>
    /// A control for displaying and editing a <see cref="CommandParameterValue"/> instance.
    /// </summary>
    internal sealed class CommandParameterEditor2 : UserControl
    {
        #region private fields

        /// <summary>
        /// The button for switching between value types.
        /// </summary>
        private readonly CheckBoxSelection valueTypeButton;

        /// <summary>
        /// The text box that is used to edit a literal value.
        /// </summary>
        private readonly ActionTextBox literalTextBox;

        /// <summary>
        /// The text box that is used to edit a variable value.
        /// </summary>
        private readonly ActionTextBox variableTextBox;

        /// <summary>
        /// The combo box that is used to select an input value.
        /// </summary>
        private readonly FilterComboBox inputComboBox;

        /// <summary>
        /// The available input names.
        /// </summary>
        private IEnumerable<string> options;

        /// <summary>
        /// The names that can be picked as a literal value.
        /// </summary>
        private IEnumerable<string> suggestions;

        /// <summary>
        /// The value type string for the literal value type.
        /// </summary>
        private static readonly string literalTypeText = Localizer.Localize(ResourceStrings.GetString(-1182743367));

        /// <summary>
        /// The value type string for the variable value type.
        /// </summary>
        private static readonly string variableTypeText = Localizer.Localize(ResourceStrings.GetString(-1182743420));

        /// <summary>
        /// The value type string for the input value type.
        /// </summary>
        private static readonly string inputTypeText = Localizer.Localize(ResourceStrings.GetString(-1182743407));

        /// <summary>
        /// The command parameter value that is displayed and edited.
        /// </summary>
        private CommandParameterValue currentValue;

        /// <summary>
        /// The literal value.
        /// </summary>
        private string literalValue;

        /// <summary>
        /// The variable value.
        /// </summary>
        private string variableValue;

        /// <summary>
        /// The input value.
        /// </summary>
        private string inputValue;

        /// <summary>
        /// Value indicating whether the literal value type is allowed or not.
        /// </summary>
        private bool isLiteralAllowed;

        /// <summary>
        /// Value indicating whether the input value type is allowed or not.
        /// </summary>
        private bool isInputAllowed;

        #endregion

        #region dependency properties

        /// <summary>
        /// The dependency property for the <see cref="Value"/> property.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            ResourceStrings.GetString(-1182743327),
            typeof(CommandParameterValue),
            typeof(CommandParameterEditor2),
            new FrameworkPropertyMetadata(
                null,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnValuePropertyChanged));

        #endregion

        #region public getters and setters

        /// <summary>
        /// Gets or sets a value that represents the command parameter value to edit.
        /// </summary>
        public CommandParameterValue Value
        {
            // The property binds two-way by default. Setting it runs ApplyValue through the change
            // callback.
            get => (CommandParameterValue)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        #endregion

        #region private methods

        /// <summary>
        /// Selects the next value type.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Event arguments.</param>
        private void OnValueTypeSelectionChanged(object? sender, EventArgs args)
        {
            if (currentValue != null && valueTypeButton != null)
            {
                // The selected label is matched by its localized text, so each type text must be
                // distinct from the others.
                if (valueTypeButton.GetSelectedLabel() == literalTypeText)
                {
                    currentValue.Type = CommandParameterValueType.Literal;
                    // Each type keeps its own last value. Switching from Literal to Variable and
                    // back restores the earlier literal text instead of carrying text across
                    // types.
                    currentValue.Value = literalValue;
                }
                else if (valueTypeButton.GetSelectedLabel() == variableTypeText)
                {
                    currentValue.Type = CommandParameterValueType.Variable;
                    currentValue.Value = variableValue;
                }
                else if (valueTypeButton.GetSelectedLabel() == inputTypeText)
                {
                    currentValue.Type = CommandParameterValueType.Input;
                    currentValue.Value = inputValue;
                }

                // The visible editor is refreshed from currentValue.Value, which was just set, so
                // it shows the restored value.
                UpdateEditorVisibility();

                // Raised after the editors are switched, so listeners see the new type already on
                // screen.
                RaiseTypeChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Fired when the text inside the <see cref="literalTextBox"/> text box has changed.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Event arguments.</param>
        private void OnLiteralTextChanged(object sender, TextChangedEventArgs args)
        {
            literalValue = literalTextBox.Text;
            // This handler runs only while a value is shown. With a null value all editors are
            // hidden.
            currentValue!.Value = literalValue;

            RaiseValueChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Fired when the text inside the <see cref="variableTextBox"/> text box has changed.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Event arguments.</param>
        private void OnVariableTextChanged(object sender, TextChangedEventArgs args)
        {
            variableValue = variableTextBox.Text;
            // Same assumption as the literal handler: a value is set while this editor can change.
            currentValue!.Value = variableValue;

            RaiseValueChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Fired when the selection inside the <see cref="inputComboBox"/> combo box has changed.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="args">Event arguments.</param>
        private void OnInputSelectionChanged(object sender, SelectionChangedEventArgs args)
        {
            // The selected input name also becomes the remembered input value for later type
            // switches.
            inputValue = inputComboBox.SelectedValue!;
            if (currentValue!.Type == CommandParameterValueType.Input)
            {
                currentValue.Value = inputValue;

                RaiseValueChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Shows the editor that matches the current value type and fills it with the current value.
        /// </summary>
        private void UpdateEditorVisibility()
        {
            if (currentValue == null)
            {
                return;
            }

            if (currentValue.Type == CommandParameterValueType.Literal)
            {
                WpfUtil.SetVisibility(true, literalTextBox);
                WpfUtil.SetVisibility(false, variableTextBox, inputComboBox);

                // Setting Text may run the text-changed handler, which stores the same value again
                // and raises ValueChanged.
                literalTextBox.Text = currentValue.Value;
            }
            else if (currentValue.Type == CommandParameterValueType.Variable)
            {
                WpfUtil.SetVisibility(true, variableTextBox);
                WpfUtil.SetVisibility(false, literalTextBox, inputComboBox);

                variableTextBox.Text = currentValue.Value;
            }
            else if (currentValue.Type == CommandParameterValueType.Input)
            {
                WpfUtil.SetVisibility(true, inputComboBox);
                WpfUtil.SetVisibility(false, literalTextBox, variableTextBox);

                // The combo box is refilled from the options and reselects inputValue.
                UpdateInputOptions();
            }
        }

        /// <summary>
        /// Selects the label of the current value type on the value type button.
        /// </summary>
        private void UpdateValueTypeButton()
        {
            if (currentValue != null && valueTypeButton != null)
            {
                // Detach the handler while the label is set from code, so this selection does not
                // write a stored value back into currentValue or raise TypeChanged.
                valueTypeButton.RemoveSelectionChangedHandler(OnValueTypeSelectionChanged);

                // Choose picks by the numeric value of Type, so the enum order Literal, Variable,
                // Input must match the order of these three texts. Selection is by text, so it
                // does not depend on which labels are currently offered.
                valueTypeButton.SelectLabel(
                    HelperUtil.Choose(
                        (int)currentValue.Type,
                        literalTypeText,
                        variableTypeText,
                        inputTypeText));

                // Reattach only after the label is set, so later user clicks switch the type
                // again.
                valueTypeButton.AddSelectionChangedHandler(OnValueTypeSelectionChanged);
            }
        }

        /// <summary>
        /// Validates whether the user input is valid or not. If not, focus/select invalid input widget.
        /// </summary>
        /// <param name="onFailure">The action to invoke if validation fails.</param>
        /// <returns><c>true</c> if validation succeeded, <c>false</c> otherwise.</returns>
        public bool TryValidate(Action? onFailure)
        {
            // Only Literal and Input must be non-blank. A blank or whitespace Variable value
            // passes.
            if (HelperUtil.IsOneOf(
                    currentValue.Type,
                    CommandParameterValueType.Literal,
                    CommandParameterValueType.Input)
                && string.IsNullOrWhiteSpace(currentValue.Value))
            {
                // The callback runs before focus moves and before the message is shown.
                onFailure?.Invoke();

                // Focus goes to the editor of the current type, which is the one holding the blank
                // value.
                FocusValueEditor();

                // Literal gets its own message. Input gets the other one.
                var message = currentValue.Type == CommandParameterValueType.Literal
                    ? Localizer.Localize(ResourceStrings.GetString(-1182743315))
                    : Localizer.Localize(ResourceStrings.GetString(-1182743343));

                MessageDialogs.ShowError(message, this);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Focuses the editor of the current value type.
        /// </summary>
        public void FocusValueEditor()
        {
            if (currentValue.Type == CommandParameterValueType.Literal)
            {
                literalTextBox.Focus();
            }
            else if (currentValue.Type == CommandParameterValueType.Variable)
            {
                variableTextBox.Focus();
            }
            else if (currentValue.Type == CommandParameterValueType.Input)
            {
                inputComboBox.Focus();
            }
        }

        /// <summary>
        /// Removes the literal value type from the selectable value types.
        /// </summary>
        public void HideFirstLabel()
        {
            // Once cleared, nothing in this control sets this flag back to true.
            isLiteralAllowed = false;
            UpdateValueTypeLabels();
        }

        /// <summary>
        /// Removes the input value type from the selectable value types.
        /// </summary>
        public void HideSecondLabel()
        {
            isInputAllowed = false;
            UpdateValueTypeLabels();
        }

        /// <summary>
        /// Updates the selectable labels of the value type button.
        /// </summary>
        private void UpdateValueTypeLabels()
        {
            if (valueTypeButton != null)
            {
                // The offered labels are passed as one string joined by this separator.
                var separator = ResourceStrings.GetString(-1182743804);

                // Variable is offered in every case. Only Literal and Input can be removed.
                if (isLiteralAllowed && isInputAllowed)
                {
                    valueTypeButton.SetLabels(literalTypeText + separator + variableTypeText + separator + inputTypeText);
                }
                else if (isLiteralAllowed)
                {
                    valueTypeButton.SetLabels(literalTypeText + separator + variableTypeText);
                }
                else if (isInputAllowed)
                {
                    valueTypeButton.SetLabels(variableTypeText + separator + inputTypeText);
                }
                else
                {
                    // With both other types removed, Variable is the only label left.
                    valueTypeButton.SetLabels(variableTypeText);
                }

                // The label set has changed, so the label for the current type is selected again.
                UpdateValueTypeButton();
            }
        }

        /// <summary>
        /// Gets the available input names.
        /// </summary>
        /// <returns>The available input names.</returns>
        public IEnumerable<string> GetOptions()
        {
            return options;
        }

        /// <summary>
        /// Sets the available input names.
        /// </summary>
        /// <param name="values">The available input names.</param>
        public void SetOptions(IEnumerable<string> values)
        {
            options = values;
            UpdateInputOptions();
        }

        /// <summary>
        /// Fills the input combo box with the available input names.
        /// </summary>
        private void UpdateInputOptions()
        {
            // inputValue is passed so the remembered input stays selected after the items are
            // replaced.
            inputComboBox.SetItemsFromStrings(GetOptions(), inputValue, false);
        }

        /// <summary>
        /// Sets the names that can be picked as a literal value.
        /// </summary>
        /// <param name="values">The names that can be picked.</param>
        public void SetSuggestions(IEnumerable<string> values)
        {
            suggestions = values;
            // The pick action is enabled only when there is at least one suggestion. A null or
            // empty list disables it.
            literalTextBox.SetActionEnabled(!CollectionUtil.IsEnumerableNullOrEmpty(suggestions));
        }

        /// <summary>
        /// Lets the user pick a literal value from the suggestions.
        /// </summary>
        /// <param name="currentText">The current literal value.</param>
        /// <returns>The picked value, or an empty string if nothing was picked.</returns>
        private string PickLiteralValue(string currentText)
        {
            // With no suggestions no dialog is shown and an empty string is returned.
            if (!CollectionUtil.IsEnumerableNullOrEmpty(suggestions))
            {
                // The current text is passed as the preselected item. The dialog may replace it
                // through ref.
                object selectedItem = currentText;

                if (ItemPickerDialog.Show(
                        suggestions,
                        ref selectedItem,
                        null,
                        Localizer.Localize(ResourceStrings.GetString(-1182743796)),
                        Window.GetWindow(this)))
                {
                    // The picked item is returned as its string form.
                    return selectedItem.ToString();
                }
            }

            // Reached when there are no suggestions or when the dialog returns false.
            return string.Empty;
        }

        /// <summary>
        /// Fired when the <see cref="ValueProperty"/> has changed.
        /// </summary>
        /// <param name="target">The editor whose value has changed.</param>
        /// <param name="args">Event arguments.</param>
        private static void OnValuePropertyChanged(DependencyObject target, DependencyPropertyChangedEventArgs args)
        {
            ((CommandParameterEditor2)target).ApplyValue((CommandParameterValue)args.NewValue);
        }

        /// <summary>
        /// Updates the displayed <see cref="CommandParameterValue"/> value.<br/>
        /// (Changes to the displayed value will also affect the referenced <see cref="CommandParameterValue"/> instance.)
        /// </summary>
        /// <param name="newValue">The value to display/edit.</param>
        public void ApplyValue(CommandParameterValue? newValue)
        {
            // The instance is kept by reference, so later edits change the caller's object
            // directly.
            currentValue = newValue;

            if (currentValue != null)
            {
                if (currentValue.Type == CommandParameterValueType.Literal)
                {
                    // Only the stored value for the incoming type is replaced. The other types
                    // keep what they had from earlier values.
                    literalValue = currentValue.Value;
                }
                else if (currentValue.Type == CommandParameterValueType.Variable)
                {
                    variableValue = currentValue.Value;
                }
                else if (currentValue.Type == CommandParameterValueType.Input)
                {
                    inputValue = currentValue.Value;
                }

                // The button is updated first, with its handler detached, so applying a value does
                // not count as a user type change.
                UpdateValueTypeButton();
                UpdateEditorVisibility();

                if (currentValue.Type == CommandParameterValueType.Input)
                {
                    // Set after UpdateEditorVisibility has filled the combo box, so the value can
                    // be found among the items.
                    inputComboBox.SelectedValue = currentValue.Value;
                }
            }
            else
            {
                // when the new Value is null, reset and hide everything

                valueTypeButton.SetSelectedIndex(0);
                // All three editors are hidden, so no editor handler can run while there is no
                // value.
                WpfUtil.SetVisibility(false, literalTextBox, variableTextBox, inputComboBox);
            }
        }

        #endregion

        #region events

        /// <summary>
        /// Fired when the <see cref="Value"/> has changed.
        /// </summary>
        public event EventHandler? ValueChanged;

        /// <summary>
        /// Fired when the value type has changed.
        /// </summary>
        public event EventHandler? TypeChanged;

        /// <summary>
        /// Raises the <see cref="ValueChanged"/> event.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        void RaiseValueChanged(EventArgs e)
        {
            // The delegate is copied to a local first, so a handler removed between the null check
            // and the call cannot cause a null call.
            var handler = ValueChanged;
            handler?.Invoke(this, e);
        }

        /// <summary>
        /// Raises the <see cref="TypeChanged"/> event.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        void RaiseTypeChanged(EventArgs e)
        {
            // Same local copy as for ValueChanged.
            var handler = TypeChanged;
            handler?.Invoke(this, e);
        }

        #endregion

        #region constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CommandParameterEditor2"/> class.
        /// </summary>
        public CommandParameterEditor2()
        {
            // Start from empty strings, so switching type before any value is stored puts an empty
            // string into Value rather than null.
            literalValue = string.Empty;
            variableValue = string.Empty;
            inputValue = string.Empty;
            // All three types are offered until HideFirstLabel or HideSecondLabel is called.
            isLiteralAllowed = true;
            isInputAllowed = true;

            var grid = new Grid();

            // Column 0 stretches for the editors. Column 1 sizes to the 24 by 24 type button.
            WpfUtil.AddGridColumns(grid, new GridLength(1, GridUnitType.Star), GridLength.Auto);

            // add type switch button
            valueTypeButton = new CheckBoxSelection
            {
                Width = 24,
                Height = 24,
                ToolTip = Localizer.Localize(ResourceStrings.GetString(-1182743487))
            };

            // Runs before the selection handler is attached and while currentValue is null, so
            // only the labels are set here.
            UpdateValueTypeLabels();

            valueTypeButton.AddSelectionChangedHandler(OnValueTypeSelectionChanged);
            // The button goes in column 1, row 0. The three editors share column 0, and visibility
            // decides which one is shown.
            WpfUtil.AddToGrid(valueTypeButton, grid, 1, 0);

            // add text box for literal value
            TextChangedEventHandler textChangedHandler = OnLiteralTextChanged;

            literalTextBox = ControlFactory.CreateTextBox(
                null,
                null,
                24,
                null,
                HorizontalAlignment.Stretch,
                VerticalAlignment.Center,
                textChangedHandler,
                false);

            // Clicking the action lets the user pick the literal text from the suggestions.
            literalTextBox.ConfigureAsyncAction(IconLoader.Load(ResourceStrings.GetString(-1182743463)), ResourceStrings.GetString(-1182743386), PickLiteralValue);

            WpfUtil.AddToGrid(literalTextBox, grid);

            // add text box for variable value
            textChangedHandler = OnVariableTextChanged;

            variableTextBox = ControlFactory.CreateTextBox(
                null,
                null,
                24,
                null,
                HorizontalAlignment.Stretch,
                VerticalAlignment.Center,
                textChangedHandler,
                false);

            WpfUtil.AddToGrid(variableTextBox, grid);

            // add combo box for input value
            inputComboBox = new FilterComboBox { Height = 24 };
            // Only the combo box is wired here. The text boxes get their handlers through the
            // factory.
            inputComboBox.SelectionChanged += OnInputSelectionChanged;

            WpfUtil.AddToGrid(inputComboBox, grid);

            // The grid is set as Content last, after every child has been added.
            Content = grid;
        }

        #endregion
    }
}
