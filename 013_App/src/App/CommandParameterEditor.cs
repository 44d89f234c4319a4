/*
 * A WPF user control that edits a CommandParameterValue in one of three modes: environment
 * variable, static text or parameter name. The layout has a mode button on the right and three
 * editors stacked in the same grid cell, and only the editor for the current mode is made visible.
 * A value arrives through the Value dependency property or ApplyParameterValue, which keeps the
 * object, shows the matching editor and sets the mode text. After that, edits and mode clicks
 * write Type and Value straight back onto that same object and raise ValueChanged or TypeChanged.
 * The last text for each mode is kept separately, so switching modes brings back what was entered
 * before.
 */
using Morph.CSContracts;
using Morph.CSContracts.CommandParameters;
using Morph.CSContracts.Localization;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace App
{
    internal sealed class CommandParameterEditor : UserControl
    {
        public CommandParameterEditor()
        {
            // Add our grid with two columns - one for the editors and one for the mode selector
            Grid valueGrid = new Grid();
            // The star column takes the remaining width for whichever editor is shown, and the
            // Auto column sizes to the 24-pixel mode button.
            valueGrid.AddGridColumns(new GridLength(1, GridUnitType.Star), GridLength.Auto);

            // Create our mode selector on the right side
            this.modeSelector = new InfoButton()
            {
                Width = 24,
                Height = 24,
                ToolTip = Localizer.Localize("Select value mode"),
            };
            // modeSelector must already be assigned here, because UpdateModeOptions does nothing
            // while it is null. No value is set yet, so the UpdateModeSelector call inside it
            // leaves the button text alone.
            this.UpdateModeOptions();
            this.modeSelector.AddOnClick(this.ModeSelector_OnClick);
            this.modeSelector.AddToGrid(valueGrid, 1, 0, 1, 1);

            // And create the same column for all controls
            TextChangedEventHandler textBoxTextChangedHandler = new TextChangedEventHandler(this.ValueTextBox_TextChanged);
            this.textBox = ControlFactory.CreateTextBox(null, null, 24, null, HorizontalAlignment.Stretch, VerticalAlignment.Center, textBoxTextChangedHandler, false);
            // The tracking icon opens a picker over the names given to SetPickerItems, and
            // OnTextBoxTrackingRequested returns the chosen name or an empty string.
            this.textBox.ConfigureAsyncIcon(ImageLoader.Load("Track"), "Track parameter reference", this.OnTextBoxTrackingRequested);
            // All three editors share column 0, row 0 on top of one another, and UpdateControls
            // and ResetControl decide which one is visible.
            this.textBox.AddToGrid(valueGrid, 0, 0, 1, 1);

            TextChangedEventHandler staticTextBoxTextChangedHandler = new TextChangedEventHandler(this.StaticTextBox_OnTextChanged);
            this.staticTextBox = ControlFactory.CreateTextBox(null, null, 24, null, HorizontalAlignment.Stretch, VerticalAlignment.Center, staticTextBoxTextChangedHandler, false);
            this.staticTextBox.AddToGrid(valueGrid, 0, 0, 1, 1);

            this.parameterComboBox = new MissingAwareComboBox()
            {
                Height = 24,
            };
            this.parameterComboBox.SelectionChanged += new SelectionChangedEventHandler(this.ParameterComboBox_SelectionChanged);
            this.parameterComboBox.AddToGrid(valueGrid, 0, 0, 1, 1);

            this.Content = valueGrid;
        }

        /// <summary>
        /// Only the environment variable and parameter name modes need a non-blank value, so a
        /// static value passes even when it is empty or whitespace. A value must already have been
        /// applied, because commandParameterValue is read without a null check. On failure the
        /// callback runs first, then the current editor gets focus, then the localized message is
        /// shown, and false is returned.
        /// </summary>
        public bool ValidateValue(Action validationFailedAction)
        {
            string errorMessage = null;
            if (HelperUtil.IsOneOf(this.commandParameterValue.Type, CommandParameterValueType.EnvironmentVariable, CommandParameterValueType.ParameterName)
                && string.IsNullOrWhiteSpace(this.commandParameterValue.Value))
            {
                switch (this.commandParameterValue.Type)
                {
                    case CommandParameterValueType.EnvironmentVariable:
                        errorMessage = "No environment variable specified. Please specify an environment variable.";
                        break;
                    default:
                        errorMessage = "No parameter specified. Please select a parameter.";
                        break;
                }
            }

            // Null if validation passed
            if (errorMessage == null)
            {
                return true;
            }
            else
            {
                validationFailedAction?.Invoke();
                this.FocusEditor();
                errorMessage = Localizer.Localize(errorMessage);
                MessageDisplay.Error(errorMessage, this);
                return false;
            }
        }

        /// <summary>
        /// Focuses the editor that matches the current type; any other type leaves focus where it
        /// is.
        /// </summary>
        public void FocusEditor()
        {
            if (this.commandParameterValue.Type == CommandParameterValueType.EnvironmentVariable)
            {
                this.textBox.Focus();
            }
            else if (this.commandParameterValue.Type == CommandParameterValueType.Static)
            {
                this.staticTextBox.Focus();
            }
            else if (this.commandParameterValue.Type == CommandParameterValueType.ParameterName)
            {
                this.parameterComboBox.Focus();
            }
        }

        // Mode selector handling

        public void ExcludeLiteralLabel()
        {
            // Clears the environment flag and rebuilds the options, so the button then offers
            // Static and, if its flag is still set, Parameter.
            this.environmentSelectorIsEnabled = false;
            this.UpdateModeOptions();
        }

        public void ExcludeReferenceLabel()
        {
            // Clears the parameter name flag; once both flags are cleared, the only option left is
            // Static.
            this.parameterNameSelectorIsEnabled = false;
            this.UpdateModeOptions();
        }

        // ParameterNames

        public IEnumerable<string> GetChoices() => this.parameterNames;

        public void SetChoices(IEnumerable<string> names)
        {
            // The combo box is refilled right away, with parameterNameValue passed along as the
            // value to select.
            this.parameterNames = names;
            this.UpdateParameterComboBox();
        }

        // Tracking

        public void SetPickerItems(IEnumerable<string> parameterNames)
        {
            this.openParameterRefs = parameterNames;
            // The clear action is enabled only when there is at least one name to pick from; a
            // null or empty list disables it.
            this.textBox.SetClearEnabled(!CollectionUtil.IsEnumerableNullOrEmpty(this.openParameterRefs));
        }

        private string OnTextBoxTrackingRequested(string param)
        {
            if (!CollectionUtil.IsEnumerableNullOrEmpty(this.openParameterRefs))
            {
                object parameterName = param;
                // The current text goes in by reference as the preselected item, and when the
                // dialog returns true it holds the chosen name.
                if (ItemPickerDialog.PickItem(this.openParameterRefs, ref parameterName, null, Localizer.Localize("Select parameter reference for tracking"), Window.GetWindow(this)))
                {
                    return parameterName.ToString();
                }
            }
            // Reached when there are no names to pick from or the picker returns false.
            return string.Empty;
        }

        // Value

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(CommandParameterEditor.Value), typeof(CommandParameterValue), typeof(CommandParameterEditor),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                new PropertyChangedCallback(OnCommandParameterValueChanged)));

        /// <summary>
        /// Every change to this property goes through OnCommandParameterValueChanged, so setting
        /// Value has the same effect as calling ApplyParameterValue, and the binding is two-way by
        /// default.
        /// </summary>
        public CommandParameterValue Value
        {
            get => (CommandParameterValue)this.GetValue(ValueProperty);
            set => this.SetValue(ValueProperty, value);
        }

        public void ApplyParameterValue(CommandParameterValue newValue)
        {
            // The reference itself is kept, and later edits assign Type and Value on this same
            // object.
            this.commandParameterValue = newValue;
            if (this.commandParameterValue != null)
            {
                // Only the remembered text for the incoming type is replaced; the other two keep
                // their earlier text for when the user switches mode.
                switch (this.commandParameterValue.Type)
                {
                    case CommandParameterValueType.EnvironmentVariable:
                        this.environmentValue = this.commandParameterValue.Value;
                        break;
                    case CommandParameterValueType.Static:
                        this.staticValue = this.commandParameterValue.Value;
                        break;
                    case CommandParameterValueType.ParameterName:
                        this.parameterNameValue = this.commandParameterValue.Value;
                        break;
                }

                this.UpdateModeSelector();
                this.UpdateControls();

                if (this.commandParameterValue.Type == CommandParameterValueType.ParameterName)
                {
                    // Set after UpdateControls has refilled the items, so the value is matched
                    // against the current choices.
                    this.parameterComboBox.SelectedValue = this.commandParameterValue.Value;
                }
            }
            else
            {
                // A null value shows the first mode option with all three editors hidden.
                this.ResetControl();
            }
        }

        private void ResetControl()
        {
            this.modeSelector.SetSelectedIndex(0);
            WpfUtil.SetVisibility(false, this.textBox, this.staticTextBox, this.parameterComboBox);
        }

        private static void OnCommandParameterValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((CommandParameterEditor)d).ApplyParameterValue((CommandParameterValue)e.NewValue);
        }

        // Events

        public event EventHandler ValueChanged;

        public event EventHandler TypeChanged;

        // Helpers

        private string environmentValue = string.Empty;

        /// <summary>
        /// Like environmentValue, these keep the last text entered for their mode, and
        /// ModeSelector_OnClick restores it when that mode is chosen again.
        /// </summary>
        private string staticValue = string.Empty;

        private string parameterNameValue = string.Empty;

        private readonly ClearableTextBox textBox;

        private readonly ClearableTextBox staticTextBox;

        private readonly InfoButton modeSelector;

        /// <summary>
        /// The labels are localized once for the type. They serve both as button options and, in
        /// ModeSelector_OnClick, as the way to tell which mode was picked, so they must stay
        /// distinct.
        /// </summary>
        private static readonly string modeEnvLabel = Localizer.Localize("Envioronment variables");

        private static readonly string modeStaticLabel = Localizer.Localize("Static");

        private static readonly string modeParameterLabel = Localizer.Localize("Parameter");

        /// <summary>
        /// Both flags start true, and ExcludeLiteralLabel and ExcludeReferenceLabel can only clear
        /// them.
        /// </summary>
        private bool environmentSelectorIsEnabled = true;

        private bool parameterNameSelectorIsEnabled = true;

        /// <summary>
        /// Null until SetChoices is called.
        /// </summary>
        private IEnumerable<string> parameterNames;

        private IEnumerable<string> openParameterRefs;

        private CommandParameterValue commandParameterValue;

        private readonly MissingAwareComboBox parameterComboBox;

        /// <summary>
        /// Builds a '|' separated option list in which Static is always present. For example, with
        /// only the environment flag cleared, the list is the Static label followed by the
        /// Parameter label.
        /// </summary>
        void UpdateModeOptions()
        {
            if (this.modeSelector != null)
            {
                if (this.environmentSelectorIsEnabled && this.parameterNameSelectorIsEnabled)
                {
                    this.modeSelector.SetOptions(modeEnvLabel + "|" + modeStaticLabel + "|" + modeParameterLabel);
                }
                else if (this.environmentSelectorIsEnabled)
                {
                    this.modeSelector.SetOptions(modeEnvLabel + "|" + modeStaticLabel);
                }
                else if (this.parameterNameSelectorIsEnabled)
                {
                    this.modeSelector.SetOptions(modeStaticLabel + "|" + modeParameterLabel);
                }
                else
                {
                    this.modeSelector.SetOptions(modeStaticLabel);
                }
                // Reapplies the current mode text after the option list has changed.
                this.UpdateModeSelector();
            }
        }

        void UpdateModeSelector()
        {
            if (this.commandParameterValue != null && this.modeSelector != null)
            {
                // The click handler is detached around SetText and attached again afterwards, so a
                // mode change made from code is not handled as a user click.
                this.modeSelector.RemoveOnClick(this.ModeSelector_OnClick);
                // The integer value of the type picks among the three labels, in the order
                // environment, static, parameter.
                this.modeSelector.SetText(HelperUtil.Choose((int)this.commandParameterValue.Type, modeEnvLabel, modeStaticLabel, modeParameterLabel));
                this.modeSelector.AddOnClick(this.ModeSelector_OnClick);
            }
        }

        /// <summary>
        /// Shows the one editor for the current type, hides the other two and loads the value into
        /// it; for parameter names the combo box is refilled instead of setting text.
        /// </summary>
        void UpdateControls()
        {
            if (this.commandParameterValue == null)
            {
                return;
            }

            if (this.commandParameterValue.Type == CommandParameterValueType.EnvironmentVariable)
            {
                WpfUtil.SetVisibility(true, this.textBox);
                WpfUtil.SetVisibility(false, this.staticTextBox, this.parameterComboBox);
                this.textBox.Text = this.commandParameterValue.Value;
            }
            else if (this.commandParameterValue.Type == CommandParameterValueType.Static)
            {
                WpfUtil.SetVisibility(true, this.staticTextBox);
                WpfUtil.SetVisibility(false, this.textBox, this.parameterComboBox);
                this.staticTextBox.Text = this.commandParameterValue.Value;
            }
            else if (this.commandParameterValue.Type == CommandParameterValueType.ParameterName)
            {
                WpfUtil.SetVisibility(true, this.parameterComboBox);
                WpfUtil.SetVisibility(false, this.textBox, this.staticTextBox);
                this.UpdateParameterComboBox();
            }
        }

        void UpdateParameterComboBox()
        {
            this.parameterComboBox.SetStringItems(this.GetChoices(), this.parameterNameValue, false);
        }

        void ValueTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.environmentValue = this.textBox.Text;
            // Writes into the applied value without checking the type, then raises ValueChanged on
            // every text change.
            this.commandParameterValue.Value = this.environmentValue;
            this.RaiseValueChanged(EventArgs.Empty);
        }

        void StaticTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            this.staticValue = this.staticTextBox.Text;
            this.commandParameterValue.Value = this.staticValue;
            this.RaiseValueChanged(EventArgs.Empty);
        }

        void ParameterComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selection is always remembered, but it is written to the value and reported only
            // while the type is ParameterName.
            this.parameterNameValue = this.parameterComboBox.SelectedValue;
            if (this.commandParameterValue.Type == CommandParameterValueType.ParameterName)
            {
                this.commandParameterValue.Value = this.parameterNameValue;
                this.RaiseValueChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Reads the button's text to find the chosen mode, switches the type and restores that
        /// mode's remembered text. For example, after PATH is typed in environment mode, choosing
        /// Static and then the environment mode again sets Value back to PATH. Only TypeChanged is
        /// raised here.
        /// </summary>
        private void ModeSelector_OnClick(object sender, EventArgs e)
        {
            if (this.commandParameterValue != null && this.modeSelector != null)
            {
                if (this.modeSelector.GetText() == modeEnvLabel)
                {
                    this.commandParameterValue.Type = CommandParameterValueType.EnvironmentVariable;
                    this.commandParameterValue.Value = this.environmentValue;
                }
                else if (this.modeSelector.GetText() == modeStaticLabel)
                {
                    this.commandParameterValue.Type = CommandParameterValueType.Static;
                    this.commandParameterValue.Value = this.staticValue;
                }
                else if (this.modeSelector.GetText() == modeParameterLabel)
                {
                    this.commandParameterValue.Type = CommandParameterValueType.ParameterName;
                    this.commandParameterValue.Value = this.parameterNameValue;
                }
                // Runs after the type has changed, so the editor for the new type is the one
                // shown.
                this.UpdateControls();
                this.RaiseTypeChanged(EventArgs.Empty);
            }
        }

        // Events

        protected void RaiseValueChanged(EventArgs e) => this.ValueChanged?.Invoke(this, e);

        protected void RaiseTypeChanged(EventArgs e) => this.TypeChanged?.Invoke(this, e);
    }
}
