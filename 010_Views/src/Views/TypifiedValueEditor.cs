namespace Views
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using Morph.CSContracts;
    using Morph.CSContracts.Parameters;
    using Morph.Parameters;
    using Morph.Wpf.Common.Utils;

    /// <summary>
    /// An editor for a <see cref="TypifiedTextNumberDate"/> value, which can be a text, a number, a date, a parameter
    /// or a column name.
    /// </summary>
    /// <remarks>
    /// Only the editor for the current type is shown at a time. The user switches from one editor to another with the
    /// editor button.
    /// </remarks>
    internal sealed class TypifiedValueEditor : UserControl
    {
        #region requestCommit control

        /// <summary>
        /// Determines whether every change of the text editor is committed to the edited value immediately.
        /// </summary>
        private bool requestCommit = true;

        #endregion

        #region Editors

        /// <summary>
        /// The editor button.
        /// </summary>
        private readonly SelectionOptionControl editorButton;

        /// <summary>
        /// The text editor for the text and number value types.
        /// </summary>
        private readonly ActionTextBox txtTextValue;

        /// <summary>
        /// The date editor for the date value type.
        /// </summary>
        private readonly ValidatedDatePicker dateDateValue;

        /// <summary>
        /// The parameter combo for the parameter value type.
        /// </summary>
        private readonly ParameterComboBox parameterCombo;

        /// <summary>
        /// The combo for the column value type.
        /// </summary>
        private readonly MissableItemComboBox booleanCombo;
        #endregion

        #region Current values

        /// <summary>
        /// The current text value.
        /// </summary>
        private string textValue = string.Empty;

        /// <summary>
        /// The current number value.
        /// </summary>
        private string numberValue = string.Empty;

        /// <summary>
        /// The current date value.
        /// </summary>
        private DateTime? dateValue;

        /// <summary>
        /// The current parameter name for the parameter value type.
        /// </summary>
        private string parameterValue = string.Empty;

        /// <summary>
        /// The known column names offered for the column value type.
        /// </summary>
        private IEnumerable<string> allowedParameterValues;

        /// <summary>
        /// The current column name for the column value type.
        /// </summary>
        private string booleanValue = string.Empty;

        /// <summary>
        /// The value being edited.
        /// </summary>
        private TypifiedTextNumberDate typifiedTextParameter;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="TypifiedValueEditor"/> class.
        /// </summary>
        public TypifiedValueEditor()
        {
            // All four editors share cell (0, 0) of the star column, and only visibility decides
            // which one is seen. The switch button sits alone in the auto-sized column 1.
            var grid = new Grid();
            WpfUtil.AddGridColumns(grid, new GridLength(1, GridUnitType.Star), GridLength.Auto);

            this.editorButton = new SelectionOptionControl
            {
                Width = 24,
                Height = 24,
                ToolTip = ResourceStrings.ResolveString(548552401),
                ItemsText = ResourceStrings.ResolveString(548595633)
            };
            // The option order of the switch button has to match the numeric values of
            // TypifiedTextNumberDateType, because the selected index is cast to the enum and back.
            this.editorButton.SelectionChanged += this.OnEditorTypeSelected;
            WpfUtil.AddToGrid(this.editorButton, grid, 1, 0, 1, 1);

            this.txtTextValue = new ActionTextBox { Height = 24 };
            // Text changes are committed here only while commit-on-edit is on. Enter, lost focus
            // and the completed action commit in any case.
            this.txtTextValue.TextChanged += this.OnTextValueChanged;
            this.txtTextValue.KeyDown += this.OnTextValueKeyDown;
            this.txtTextValue.LostFocus += this.OnTextValueLostFocus;
            this.txtTextValue.AddCompletedHandler(this.OnTextValueCompleted);
            WpfUtil.AddToGrid(this.txtTextValue, grid, 0, 0, 1, 1);

            this.dateDateValue = new ValidatedDatePicker { Height = 24 };
            this.dateDateValue.SelectedDateChanged += this.OnDateValueSelectedDateChanged;
            WpfUtil.AddToGrid(this.dateDateValue, grid, 0, 0, 1, 1);

            this.parameterCombo = new ParameterComboBox
            {
                Height = 24
            };
            this.parameterCombo.SelectionChanged += this.OnParameterComboSelectionChanged;
            WpfUtil.AddToGrid(this.parameterCombo, grid, 0, 0, 1, 1);

            this.booleanCombo = new MissableItemComboBox { Height = 24 };
            this.booleanCombo.SelectionChanged += this.OnBooleanComboSelectionChanged;
            WpfUtil.AddToGrid(this.booleanCombo, grid, 0, 0, 1, 1);

            this.Content = grid;
        }

        /// <summary>
        /// The property backing the <see cref="TypifiedTextNumberDate"/> property.
        /// </summary>
        public static readonly DependencyProperty CurrentValueProperty =
            DependencyProperty.Register(ResourceStrings.ResolveString(548595578), typeof(TypifiedTextNumberDate),
                typeof(TypifiedValueEditor),
                new FrameworkPropertyMetadata(
                    null,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnTypifiedTextNumberDateChanged));

        /// <summary>
        /// Occurs when the edited value has changed.
        /// </summary>
        public event EventHandler ValueChanged;

        /// <summary>
        /// Occurs when the type of the edited value has changed.
        /// </summary>
        public event EventHandler TypeChanged;

        /// <summary>
        /// Gets whether every change of the text editor is committed immediately.
        /// </summary>
        public bool GetCommitOnEdit()
        {
            return this.requestCommit;
        }

        /// <summary>
        /// Sets whether every change of the text editor is committed immediately.
        /// </summary>
        public void SetCommitOnEdit(bool value)
        {
            this.requestCommit = value;
        }

        #region control events

        /// <summary>
        /// One text box serves both Text and Number, so each type keeps its own buffer. With no
        /// edited value, the text goes to the text buffer.
        /// </summary>
        private void OnTextValueChanged(object sender, TextChangedEventArgs e)
        {
            string text = this.txtTextValue.Text;
            if (this.typifiedTextParameter != null && this.typifiedTextParameter.Type == TypifiedTextNumberDateType.Number)
            {
                this.numberValue = text;
            }
            else
            {
                this.textValue = text;
            }

            // The combo is handed the latest typed text, so a parameter created from the combo can
            // start from what the user entered.
            this.parameterCombo.NewParameterValue = text;
            if (this.GetCommitOnEdit())
            {
                this.CommitTextValue();
            }
        }

        private void OnTextValueKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                this.CommitTextValue();
            }
        }

        private void OnTextValueLostFocus(object sender, RoutedEventArgs e)
        {
            this.CommitTextValue();
        }

        private void OnTextValueCompleted(object sender, EventArgs e)
        {
            this.CommitTextValue();
        }

        private void OnEditorTypeSelected(object sender, EventArgs e)
        {
            if (this.typifiedTextParameter != null)
            {
                // The cast relies on the option index matching the enum value; an index outside
                // the enum still casts without error.
                this.typifiedTextParameter.Type = (TypifiedTextNumberDateType)this.editorButton.SelectedOptionIndex;
                // The buffer of the newly chosen type is written back to the edited value.
                // Switching away and back restores what that type held before, rather than
                // reinterpreting the other type's value.
                this.StoreCurrentValue();
                this.ShowSelectedEditor();
                // TypeChanged is raised only after the value and the visible editor agree with the
                // new type.
                this.OnTypeChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Copies the text editor's value to the edited value if it differs.
        /// </summary>
        private void CommitTextValue()
        {
            if (this.typifiedTextParameter == null)
            {
                return;
            }

            // The comparison blocks repeated ValueChanged events when Enter, lost focus and the
            // completed action fire for a text that was already committed on edit.
            string current = this.typifiedTextParameter.Type == TypifiedTextNumberDateType.Number ? this.numberValue : this.textValue;
            if (current != this.typifiedTextParameter.Value)
            {
                this.StoreCurrentValue();
                this.OnValueChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// The date is buffered whatever the current type is. StoreCurrentValue then writes only
        /// the buffer of the current type, yet ValueChanged is raised every time.
        /// </summary>
        private void OnDateValueSelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            this.dateValue = this.dateDateValue.SelectedDate;
            // The date is also offered to the parameter combo as text, in the resource-defined
            // format, and as empty text when no date is set.
            this.parameterCombo.NewParameterValue = this.dateValue.HasValue
                ? this.dateValue.Value.ToString(ResourceStrings.ResolveString(548615470))
                : string.Empty;
            this.StoreCurrentValue();
            this.OnValueChanged(e);
        }

        private void OnParameterComboSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Changes made while another type is active are ignored, so the parameter buffer keeps
            // the last name picked under the ParameterName type.
            if (this.typifiedTextParameter != null && this.typifiedTextParameter.Type == TypifiedTextNumberDateType.ParameterName)
            {
                this.parameterValue = this.parameterCombo.SelectedValue;
                this.StoreCurrentValue();
                this.OnValueChanged(e);
            }
        }

        private void OnBooleanComboSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.typifiedTextParameter != null && this.typifiedTextParameter.Type == TypifiedTextNumberDateType.Column)
            {
                this.booleanValue = this.booleanCombo.SelectedValue;
                this.parameterCombo.NewParameterValue = this.booleanValue;
                this.StoreCurrentValue();
                this.OnValueChanged(e);
            }
        }

        /// <summary>
        /// This runs for every change of the dependency property, whether it comes from a two-way
        /// binding or from the property setter. A null new value hides all editors.
        /// </summary>
        private static void OnTypifiedTextNumberDateChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs
            eventArgs) => ((TypifiedValueEditor)dependencyObject).LoadValue((TypifiedTextNumberDate)eventArgs.NewValue);
        #endregion

        #region Editor display

        /// <summary>
        /// Writes the current value of the selected type to the edited value.
        /// </summary>
        private void StoreCurrentValue()
        {
            // With no edited value there is nothing to write, and the buffers keep their contents.
            if (this.typifiedTextParameter == null)
            {
                return;
            }

            if (this.typifiedTextParameter.Type == TypifiedTextNumberDateType.Text)
            {
                this.typifiedTextParameter.Value = this.textValue;
                return;
            }

            if (this.typifiedTextParameter.Type == TypifiedTextNumberDateType.Number)
            {
                this.typifiedTextParameter.Value = this.numberValue;
                return;
            }

            if (this.typifiedTextParameter.Type == TypifiedTextNumberDateType.Date)
            {
                this.typifiedTextParameter.DateValue = this.dateValue;
                return;
            }

            if (this.typifiedTextParameter.Type == TypifiedTextNumberDateType.ParameterName)
            {
                this.typifiedTextParameter.Value = this.parameterValue;
                return;
            }

            // Every type other than Text, Number, Date and ParameterName falls through to the
            // column buffer.
            this.typifiedTextParameter.Value = this.booleanValue;
        }

        /// <summary>
        /// Shows the editor for the selected type and hides the others.
        /// </summary>
        private void ShowSelectedEditor()
        {
            if (this.typifiedTextParameter == null)
            {
                return;
            }

            if (this.typifiedTextParameter.Type == TypifiedTextNumberDateType.Text)
            {
                WpfUtil.SetVisibility(true, this.txtTextValue);
                WpfUtil.SetVisibility(false, this.dateDateValue, this.parameterCombo, this.booleanCombo);
                // Setting Text raises TextChanged, which refills the same buffer. Because the
                // edited value already holds that text, the commit raises no ValueChanged.
                this.txtTextValue.Text = this.textValue;
                return;
            }

            if (this.typifiedTextParameter.Type == TypifiedTextNumberDateType.Number)
            {
                WpfUtil.SetVisibility(true, this.txtTextValue);
                WpfUtil.SetVisibility(false, this.dateDateValue, this.parameterCombo, this.booleanCombo);
                this.txtTextValue.Text = this.numberValue;
                return;
            }

            if (this.typifiedTextParameter.Type == TypifiedTextNumberDateType.Date)
            {
                WpfUtil.SetVisibility(true, this.dateDateValue);
                WpfUtil.SetVisibility(false, this.txtTextValue, this.parameterCombo, this.booleanCombo);
                // Assigning a different date raises SelectedDateChanged, which stores the date and
                // raises ValueChanged.
                this.dateDateValue.SelectedDate = this.dateValue;
                return;
            }

            if (this.typifiedTextParameter.Type == TypifiedTextNumberDateType.ParameterName)
            {
                WpfUtil.SetVisibility(true, this.parameterCombo);
                WpfUtil.SetVisibility(false, this.txtTextValue, this.dateDateValue, this.booleanCombo);
                // The handler is detached while the combo is initialised, so that selecting the
                // stored name does not write it back or raise ValueChanged.
                this.parameterCombo.SelectionChanged -= this.OnParameterComboSelectionChanged;
                this.parameterCombo.Initialize(this.parameterValue);
                this.parameterCombo.SelectionChanged += this.OnParameterComboSelectionChanged;
                return;
            }

            WpfUtil.SetVisibility(true, this.booleanCombo);
            WpfUtil.SetVisibility(false, this.txtTextValue, this.dateDateValue, this.parameterCombo);
            // The column items are reloaded on every switch to the column editor, so names set
            // while another type was active are still picked up.
            this.LoadColumnItems();
        }

        /// <summary>
        /// Fills the column combo with the known column names.
        /// </summary>
        private void LoadColumnItems()
        {
            // The handler is detached while the items load, so the programmatic reselection of the
            // stored column name raises no ValueChanged.
            this.booleanCombo.SelectionChanged -= this.OnBooleanComboSelectionChanged;
            this.booleanCombo.LoadItemsFromStrings(this.allowedParameterValues, this.booleanValue, false);
            this.booleanCombo.SelectionChanged += this.OnBooleanComboSelectionChanged;
        }

        #endregion

        #region Value Collection and Validation

        /// <summary>
        /// Validates the editor of the selected type.
        /// </summary>
        /// <param name="message">The message shown when the value is missing; a default is used when empty.</param>
        /// <param name="onInvalid">The action to run when the value is not valid.</param>
        /// <returns><c>true</c> if the value is valid; otherwise <c>false</c>.</returns>
        public bool Validate(string message, Action onInvalid)
        {
            // With no edited value, validation always fails and onInvalid is not called.
            if (this.typifiedTextParameter == null)
            {
                return false;
            }

            if (this.typifiedTextParameter.Type == TypifiedTextNumberDateType.Text
                || this.typifiedTextParameter.Type == TypifiedTextNumberDateType.Number)
            {
                // A null or empty message falls back to the resource default. Text and Number
                // share the same text-box check.
                if (string.IsNullOrEmpty(message))
                {
                    message = ResourceStrings.ResolveString(548617303);
                }

                return ValidationHelper.ValidateTextBox(this.txtTextValue, message, false, onInvalid, false);
            }

            if (this.typifiedTextParameter.Type == TypifiedTextNumberDateType.Date)
            {
                // The Date and ParameterName checks ignore the message argument.
                return this.dateDateValue.ValidateSelectedDate(true, onInvalid);
            }

            if (this.typifiedTextParameter.Type == TypifiedTextNumberDateType.ParameterName)
            {
                return this.parameterCombo.ValidateRequired(ResourceStrings.ResolveString(548616768), onInvalid);
            }

            // Every remaining type is validated as a column, with the same default message as the
            // text editor.
            if (string.IsNullOrEmpty(message))
            {
                message = ResourceStrings.ResolveString(548617303);
            }

            return this.booleanCombo.ValidateRequired(message, onInvalid);
        }

        /// <summary>
        /// Moves the focus to the editor of the selected type.
        /// </summary>
        public void FocusEditor()
        {
            // With no edited value, all editors are hidden and focus is not moved.
            if (this.typifiedTextParameter == null)
            {
                return;
            }

            if (this.typifiedTextParameter.Type == TypifiedTextNumberDateType.Text
                || this.typifiedTextParameter.Type == TypifiedTextNumberDateType.Number)
            {
                this.txtTextValue.Focus();
                return;
            }

            if (this.typifiedTextParameter.Type == TypifiedTextNumberDateType.Date)
            {
                this.dateDateValue.Focus();
                return;
            }

            if (this.typifiedTextParameter.Type == TypifiedTextNumberDateType.ParameterName)
            {
                this.parameterCombo.Focus();
                return;
            }

            this.booleanCombo.Focus();
        }

        public TypifiedTextNumberDateType GetSelectedType2()
        {
            // Text is reported when no value is being edited.
            return this.typifiedTextParameter?.GetSelectedType() ?? TypifiedTextNumberDateType.Text;
        }

        public TypifiedTextNumberDateType GetResolvedType2(ParameterCollection parameters)
        {
            // Text is reported when no value is being edited, whatever parameters are given.
            return this.typifiedTextParameter?.GetResolvedType(parameters) ?? TypifiedTextNumberDateType.Text;
        }

        public string GetParameterName()
        {
            return this.parameterCombo.NewParameterName;
        }

        public void SetParameterName(string name)
        {
            this.parameterCombo.NewParameterName = name;
        }

        public IEnumerable<string> GetKnownColumnNames()
        {
            return this.allowedParameterValues;
        }

        public void SetKnownColumnNames(IEnumerable<string> columnNames)
        {
            this.allowedParameterValues = columnNames;
            // The combo is refilled at once only while the column editor is active. Otherwise it
            // loads when the user switches to the column type.
            if (this.typifiedTextParameter != null && this.typifiedTextParameter.Type == TypifiedTextNumberDateType.Column)
            {
                this.LoadColumnItems();
            }
        }

        /// <summary>
        /// Sets the edited value and refreshes the known column names from the given dataset.
        /// </summary>
        public void BindValue(TypifiedTextNumberDate value, MetaDataset dataset)
        {
            // The value is set first, so the column refresh sees the new value and its type.
            this.TypifiedTextNumberDate = value;
            this.RefreshColumnsFromDataset(dataset);
        }

        /// <summary>
        /// Refreshes the known column names from the given dataset.
        /// </summary>
        public void RefreshColumnsFromDataset(MetaDataset dataset)
        {
            // Nothing changes when either the dataset or the edited value is null. The current
            // column name is passed only when the value is of the column type.
            if (dataset != null && this.TypifiedTextNumberDate != null)
            {
                this.SetKnownColumnNames(MetaDataset.GetKnownColumnNames(
                    dataset,
                    this.TypifiedTextNumberDate.Type == TypifiedTextNumberDateType.Column ? this.TypifiedTextNumberDate.Value : null));
            }
        }

        public ParameterEditorBase GetParametersProvider()
        {
            return this.parameterCombo.ParametersProvider;
        }

        public void SetParametersProvider(ParameterEditorBase provider)
        {
            this.parameterCombo.ParametersProvider = provider;
        }

        /// <summary>
        /// Gets or sets the value being edited.
        /// </summary>
        public TypifiedTextNumberDate TypifiedTextNumberDate
        {
            get => (TypifiedTextNumberDate)this.GetValue(CurrentValueProperty);
            set => this.SetValue(CurrentValueProperty, value);
        }

        /// <summary>
        /// Loads a new edited value into the editors.
        /// </summary>
        /// <param name="newValue">
        /// The new value of <see cref="TypifiedTextNumberDate"/>.
        /// </param>
        public void LoadValue(TypifiedTextNumberDate newValue)
        {
            // Every buffer is cleared, and only the buffer of the loaded type is then filled from
            // the new value, so a later type switch stores no content of an earlier value.
            this.typifiedTextParameter = newValue;
            if (this.typifiedTextParameter != null)
            {
                this.textValue = string.Empty;
                this.numberValue = string.Empty;
                this.dateValue = null;
                this.parameterValue = string.Empty;
                this.booleanValue = string.Empty;
                if (this.typifiedTextParameter.Type == TypifiedTextNumberDateType.Text)
                {
                    this.textValue = this.typifiedTextParameter.Value;
                }
                else if (this.typifiedTextParameter.Type == TypifiedTextNumberDateType.Number)
                {
                    this.numberValue = this.typifiedTextParameter.Value;
                }
                else if (this.typifiedTextParameter.Type == TypifiedTextNumberDateType.Date)
                {
                    this.dateValue = this.typifiedTextParameter.DateValue;
                }
                else if (this.typifiedTextParameter.Type == TypifiedTextNumberDateType.ParameterName)
                {
                    this.parameterValue = this.typifiedTextParameter.Value;
                }
                else
                {
                    this.booleanValue = this.typifiedTextParameter.Value;
                }

                // Setting the index may raise SelectionChanged on the button, which stores the
                // buffer just loaded back into the same value.
                this.editorButton.SelectedOptionIndex = (int)this.typifiedTextParameter.Type;
                this.ShowSelectedEditor();
            }
            else
            {
                // With no value, the button goes back to the first option and every editor is
                // hidden, leaving only the button visible.
                this.editorButton.SelectedOptionIndex = 0;
                WpfUtil.SetVisibility(false,
                    this.txtTextValue,
                    this.dateDateValue,
                    this.parameterCombo,
                    this.booleanCombo);
            }
        }
        #endregion

        protected void OnValueChanged(EventArgs e)
        {
            this.ValueChanged?.Invoke(this, e);
        }

        protected void OnTypeChanged(EventArgs e)
        {
            this.TypeChanged?.Invoke(this, e);
        }
    }
}
