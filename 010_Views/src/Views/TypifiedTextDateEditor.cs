/*
 * Edits a TypifiedTextDate whose Type picks one of four kinds: text, date, parameter or column
 * name. The constructor stacks a text box, a date picker, a parameter combo and a column combo in
 * the same grid cell, next to a type selector. ShowAccordingToType shows only the editor that
 * matches the bound value's Type. A new value arrives through the two-way TypifiedTextDate
 * dependency property, whose callback runs ApplyTypified to copy it into per-kind caches. Edits go
 * back through Typified_Text_Value_Changed, which writes the cache for the current type into the
 * bound object. ValueChanged, or TypeChanged after a switch, then tells the parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.Parameters;
using Morph.Wpf.Common.Utils;

namespace Views
{
    internal sealed class TypifiedTextDateEditor : UserControl
    {
        /// <summary>
        /// Its SelectedOptionIndex is cast directly to TypifiedTextDateType, so the option order
        /// must match the enum's numeric values.
        /// </summary>
        private readonly SelectionOptionControl btnTypeParameter;
        private readonly ActionTextBox txtValue;
        private readonly ValidatedDatePicker dtpDateValue;
        private readonly ParameterComboBox cbxParameterValue;
        private readonly MissableItemComboBox cbxColumnValue;

        //Used to indicate whether this control should commit its text value as soon as the text changes.
        private bool notifyParentOfChange = true;

        /// <summary>
        /// Per-kind caches. ApplyTypified fills only the one for the current type, so the others
        /// keep earlier input, and switching type writes that earlier input back.
        /// </summary>
        private string? textValue;
        private DateTime? DateValue= null ;
        /// <summary>
        /// Null until SetKnownColumns is called.
        /// </summary>
        private IEnumerable<string> columnNames;
        private string columnValue = String.Empty;
        private string? picValue = string.Empty;

        /// <summary>
        /// Same object as the dependency property, set by ApplyTypified. Handlers read this field,
        /// and it may be null.
        /// </summary>
        private TypifiedTextDate typifiedTextDate;

        //Events that allow the parent control to whatch setters
        public event EventHandler? ValueChanged;
        public event EventHandler? TypeChanged;

        public TypifiedTextDateEditor()
        {
            Grid grid = new Grid();
            // The star column holds the value editors and the auto column holds the type selector.
            WpfUtil.AddGridColumns(grid, new GridLength[] { new GridLength(1d, GridUnitType.Star), GridLength.Auto });

            btnTypeParameter = new SelectionOptionControl
            {
                Width = 24d,
                Height = 24d,
                ToolTip = ResourceStrings.ResolveString(548594204),
                ItemsText = ResourceStrings.ResolveString(548595650)
            };
            btnTypeParameter.SelectionChanged += btnTypeParameter_Selected;
            // Column 1, row 0: to the right of the editors.
            WpfUtil.AddToGrid(btnTypeParameter, grid, 1, 0, 1, 1);

            txtValue = new ActionTextBox { Height = 24d };
            txtValue.TextChanged += textValue_TextChanged;
            txtValue.KeyDown += textValue_KeyDown;
            txtValue.LostFocus += textValue_LostFocus;
            txtValue.AddCompletedHandler(textValue_ValueChanged);
            // All four value editors share column 0, row 0 and overlap. Only visibility decides
            // which one the user sees.
            WpfUtil.AddToGrid(txtValue, grid, 0, 0, 1, 1);

            dtpDateValue = new ValidatedDatePicker { Height = 24d };
            dtpDateValue.SelectedDateChanged += dateValue_Changed;
            WpfUtil.AddToGrid(dtpDateValue, grid, 0, 0, 1, 1);

            cbxParameterValue = new ParameterComboBox
            {
                Height = 24d,
                NewParameterType = typeof(Morph.CSContracts.Parameters.DateParameter)
            };
            cbxParameterValue.SelectionChanged += parameterValue_Changed;
            WpfUtil.AddToGrid(cbxParameterValue, grid, 0, 0, 1, 1);

            cbxColumnValue = new MissableItemComboBox { Height = 24d };
            cbxColumnValue.SelectionChanged += columnValue_Changed;
            WpfUtil.AddToGrid(cbxColumnValue, grid, 0, 0, 1, 1);

            Content = grid;
        }


        /// <summary>
        /// BindsTwoWayByDefault makes bindings write back without Mode=TwoWay. The callback runs
        /// only when a different value is assigned, not when properties of the bound object change.
        /// </summary>
        public static readonly DependencyProperty TypifiedTextDateProperty =
            DependencyProperty.Register(name: "TypifiedTextDate", propertyType: typeof(TypifiedTextDate),
                ownerType: typeof(TypifiedTextDateEditor),
                typeMetadata: new FrameworkPropertyMetadata(defaultValue: null,
                    flags: FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    propertyChangedCallback: TypifiedTextDate_Changed));

        //Whether this control commits its text value as soon as the text changes
        public bool GetCommitOnTextChange()
        {
            return notifyParentOfChange;
        }

        public void SetCommitOnTextChange(bool value)
        {
            notifyParentOfChange = value;
        }

        //Events handlers of initial text type parameter
        private void textValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox txtSender = (TextBox) sender;
            textValue = txtSender.Text;
            // Keeps the parameter combo's new-parameter value in step with the latest typed text.
            cbxParameterValue.NewParameterValue = textValue;

            // With commit-on-change off, the cached text waits for Enter, focus loss or the
            // completed handler.
            if (GetCommitOnTextChange())
            {
                CommitTextValue();
            }
        }

        private void textValue_KeyDown(object sender, KeyEventArgs e)
        {
            //If the enter key was press, the text value is committed
            if (e.Key == Key.Enter)
            {
                CommitTextValue();
            }
        }

        private void textValue_LostFocus(object sender, RoutedEventArgs e)
        {
            CommitTextValue();
        }

        private void textValue_ValueChanged(object sender, EventArgs e)
        {
            CommitTextValue();
        }

        private void btnTypeParameter_Selected(object sender, EventArgs e)
        {
            // Selections are ignored while nothing is bound.
            if (typifiedTextDate != null && btnTypeParameter != null)
            {
                // The option index becomes the enum value with the same number.
                typifiedTextDate.Type = (TypifiedTextDateType) btnTypeParameter.SelectedOptionIndex;
                // The new type's cached value is written into the object before the visible editor
                // is swapped. Only TypeChanged is raised, not ValueChanged.
                Typified_Text_Value_Changed();
                ShowAccordingToType();
                OnTypeChanged(EventArgs.Empty);
            }
        }

        //Puts the text value into the TypifiedTextDate when it differs from the stored one
        private void CommitTextValue()
        {
            // Comparing with the stored value stops repeated commits (Enter followed by focus
            // loss, for example) from raising ValueChanged twice. Nothing is committed while no
            // value is bound.
            if (typifiedTextDate != null && textValue != typifiedTextDate.Value)
            {
                Typified_Text_Value_Changed();
                OnValueChanged(EventArgs.Empty);
            }
        }

        //Events handlers of date type parameter
        private void dateValue_Changed(object sender, SelectionChangedEventArgs e)
        {
            // The nullable date is cached. A cleared picker stores null.
            DateValue = dtpDateValue.SelectedDate;
            if (DateValue.HasValue)
            {
                // Format "M/dd/yyyy" gives the month without a leading zero, a two-digit day and a
                // four-digit year. "/" becomes the current culture's date separator.
                cbxParameterValue.NewParameterValue = DateValue.Value.ToString("M/dd/yyyy");
            }
            else
            {
                cbxParameterValue.NewParameterValue = string.Empty;
            }
            // Unlike the combo handlers, this one does not check the current type.
            // Typified_Text_Value_Changed writes whichever cache matches the type.
            Typified_Text_Value_Changed();
            // The picker's own event args are passed on as the ValueChanged args.
            OnValueChanged(e);
        }

        //Events handlers of Parameter type parameter
        private void parameterValue_Changed(object sender, SelectionChangedEventArgs e)
        {
            // Selections count only while the bound type is Parameter.
            if (typifiedTextDate.Type == TypifiedTextDateType.Parameter)
            {
                picValue = cbxParameterValue.SelectedValue;
                Typified_Text_Value_Changed();
                OnValueChanged(e);
            }
        }

        //Events handlers of Column name type parameter
        private void columnValue_Changed(object sender, SelectionChangedEventArgs e)
        {
            if (typifiedTextDate.Type == TypifiedTextDateType.ColumnName)
            {
                columnValue = cbxColumnValue.SelectedValue;
                // The chosen column name also becomes the parameter combo's new-parameter value.
                cbxParameterValue.NewParameterValue = columnValue;

                Typified_Text_Value_Changed();
                OnValueChanged(e);
            }
        }


        //Specific that puts the value of the user control into the TypifiedDatetext
        private void Typified_Text_Value_Changed()
        {
            if (typifiedTextDate != null)
            {
                if (typifiedTextDate.Type == TypifiedTextDateType.Text)
                {
                    // Text, parameter and column kinds write Value, while Date writes only
                    // DateValue and leaves Value as it was.
                    typifiedTextDate.Value = textValue;
                }
                else if (typifiedTextDate.Type == TypifiedTextDateType.Date)
                {
                    typifiedTextDate.DateValue = DateValue;
                }
                else if (typifiedTextDate.Type == TypifiedTextDateType.Parameter)
                {
                    typifiedTextDate.Value = picValue;
                }

                else
                {
                    // Any type other than the first three writes the column cache.
                    typifiedTextDate.Value = columnValue;
                }
            }
        }

        //Specific that puts the value of the TypifiedDatetext into the user control
        public void ShowAccordingToType()
        {
            // Showing text value
            if (typifiedTextDate.Type == TypifiedTextDateType.Text)
            {
                WpfUtil.SetVisibility(true, txtValue);
                WpfUtil.SetVisibility(false, dtpDateValue, cbxColumnValue, cbxParameterValue);
                
                // The box is refilled from the cache. This raises TextChanged, but CommitTextValue
                // skips the commit when the text equals the stored Value.
                txtValue.Text = textValue;
            }
            // Showing date value
            else if (typifiedTextDate.Type == TypifiedTextDateType.Date)
            {
                WpfUtil.SetVisibility(true, dtpDateValue);
                WpfUtil.SetVisibility(false, txtValue, cbxColumnValue, cbxParameterValue);
                dtpDateValue.SelectedDate = DateValue;

            }
            //Showing Parameter value
            else if (typifiedTextDate.Type == TypifiedTextDateType.Parameter)
            {
                WpfUtil.SetVisibility(true, cbxParameterValue);
                WpfUtil.SetVisibility(false, txtValue, dtpDateValue, cbxColumnValue);
                // The handler is detached while Initialize restores the cached value, so no
                // selection change made there runs parameterValue_Changed or raises ValueChanged.
                cbxParameterValue.SelectionChanged -= parameterValue_Changed;
                cbxParameterValue.Initialize(picValue);
                cbxParameterValue.SelectionChanged += parameterValue_Changed;

            }
            //Showing Column name value
            else if (typifiedTextDate.Type == TypifiedTextDateType.ColumnName)
            {
                WpfUtil.SetVisibility(true, cbxColumnValue);
                WpfUtil.SetVisibility(false, txtValue, dtpDateValue, cbxParameterValue);
                ShowAccordingToTypeCheckText();
            }
        }

        // Fills the column list with the known column names, keeping the current column value
        private void ShowAccordingToTypeCheckText()
        {
            // Same detach and reattach pattern: reloading the list with the current column value
            // is not treated as a user choice.
            cbxColumnValue.SelectionChanged -= columnValue_Changed;
            cbxColumnValue.LoadItemsFromStrings(columnNames, columnValue, false);
            cbxColumnValue.SelectionChanged += columnValue_Changed;
        }

        //Validating function that verifies that the value is correct depending on the type
        public bool Validate(string erroneousValue, Action? onValid)
        {
            // Each branch fills in a default label when the given one is empty, then validates
            // only the editor for the current type.
            if (typifiedTextDate.Type == TypifiedTextDateType.Text)
            {
                if (string.IsNullOrEmpty(erroneousValue))
                    erroneousValue = "Text Typified Date";
                
                //Validate text box
                return ValidationHelper.ValidateTextBox(txtValue, erroneousValue, false, onValid, false);
            }
            else if (typifiedTextDate.Type == TypifiedTextDateType.Date)
            {
                if (string.IsNullOrEmpty(erroneousValue))
                    erroneousValue = "Text Typified Date";
                
                // The date branch validates through the picker alone, with a required flag and the
                // callback. The label is not passed.
                return dtpDateValue.ValidateSelectedDate(true, onValid);
            }
            else if (typifiedTextDate.Type == TypifiedTextDateType.Parameter)
            {
                if (string.IsNullOrEmpty(erroneousValue))
                    erroneousValue = "Parameter Value";
                
                return cbxParameterValue.ValidateRequired(erroneousValue, onValid);
            }
            else
            {
                if (string.IsNullOrEmpty(erroneousValue))
                    erroneousValue = "Text Typified Date";
                
                return cbxColumnValue.ValidateRequired(erroneousValue, onValid);
            }
        }


        //Focus according to the type
        public void FocusEditor()
        {
            // Without a bound value no editor gets focus.
            if (typifiedTextDate == null)
                return;
            if (typifiedTextDate.Type == TypifiedTextDateType.Text)
            {
                txtValue.Focus();
            }
            else if (typifiedTextDate.Type == TypifiedTextDateType.Date)
            {
                dtpDateValue.Focus();
            }
            else if (typifiedTextDate.Type == TypifiedTextDateType.Parameter)
            {
                cbxParameterValue.Focus();
            }
            else
            {
                cbxColumnValue.Focus();
            }
        }

        //Properties to access the representation of the data by the user control.
        public string? GetParameterName()
        {
            return cbxParameterValue.NewParameterName;
        }

        public void SetParameterName(string? value)
        {
            cbxParameterValue.NewParameterName = value;
        }

        /// <summary>
        /// Null until SetKnownColumns has run.
        /// </summary>
        public IEnumerable<string> GetKnownColumns()
        {
            return columnNames;
        }


        public void SetKnownColumns(IEnumerable<string> value)
        {
            // Always stored, but the column combo reloads now only for the ColumnName type.
            // Otherwise the next ShowAccordingToType loads it.
            columnNames = value;
            if (typifiedTextDate != null && typifiedTextDate.Type == TypifiedTextDateType.ColumnName)
            {
                ShowAccordingToTypeCheckText();
            }
        }

        /// <summary>
        /// sets the values for the member typifiedTextDate and the column names meta dataset
        /// </summary>
        /// <param name="typifiedTextDate"></param>
        /// <param name="currentMetaDataset"></param>
        public void LoadTypified(TypifiedTextDate typifiedTextDate, MetaDataset currentMetaDataset)
        {
            // Assigning the dependency property runs ApplyTypified through the change callback,
            // when the value differs, before the known columns are refreshed.
            TypifiedTextDate = typifiedTextDate;
            RefreshKnownColumns(currentMetaDataset);
        }
    
        /// <summary>
        /// Sets the colunames
        /// </summary>
        /// <param name="currentMetaDataset"></param>
        public void RefreshKnownColumns(MetaDataset currentMetaDataset)
        {
            // Reads the dependency property, not the field, and needs both it and a dataset;
            // otherwise the known columns stay as they were.
            if (currentMetaDataset != null && TypifiedTextDate != null)
            {
                // The current column value is passed only for the ColumnName type, and null
                // otherwise.
                SetKnownColumns(MetaDataset.GetKnownColumnNames(
                    currentMetaDataset,
                    TypifiedTextDate.Type ==
                                        TypifiedTextDateType.ColumnName
                        ? TypifiedTextDate.Value
                        : null));
            }
        }

        public ParameterEditorBase GetParametersProvider()
        {
            return cbxParameterValue.ParametersProvider;
        }

        public void SetParametersProvider(ParameterEditorBase value)
        {
            cbxParameterValue.ParametersProvider = value;
        }

        private static void TypifiedTextDate_Changed(
            DependencyObject dependencyObject, 
            DependencyPropertyChangedEventArgs eventArgs)
        {
            // The callback is registered for this owner type, so the cast matches.
            var editor = (TypifiedTextDateEditor)dependencyObject;
            // NewValue is null when the property is cleared, which takes ApplyTypified's reset
            // branch.
            editor.ApplyTypified(typifiedTextDate: (TypifiedTextDate)eventArgs.NewValue);
        }

        public TypifiedTextDate TypifiedTextDate
        {
            get => (TypifiedTextDate)GetValue(dp: TypifiedTextDateProperty);
            set => SetValue(dp: TypifiedTextDateProperty, value: value);
        }

        public void ApplyTypified(TypifiedTextDate? typifiedTextDate)
        {
            // Overwritten even with null, so later handlers see the unbound state and skip their
            // work.
            this.typifiedTextDate = typifiedTextDate;

            if (typifiedTextDate != null)
            {
                if (typifiedTextDate.Type == TypifiedTextDateType.Text)
                {
                    // Only the cache for the current type is loaded. The other caches keep their
                    // earlier values.
                    textValue = typifiedTextDate.Value;
                }
                else if (typifiedTextDate.Type == TypifiedTextDateType.Date)
                {
                    DateValue = typifiedTextDate.DateValue;
                }
                else if (typifiedTextDate.Type == TypifiedTextDateType.Parameter)
                {
                    picValue = typifiedTextDate.Value;
                }
                else
                {
                    columnValue = typifiedTextDate.Value;
                }

                // The selector follows the bound type before the matching editor is shown and
                // filled.
                btnTypeParameter.SelectedOptionIndex = (int)typifiedTextDate.Type;
                ShowAccordingToType();
            }
            else
            {
                // With no value the selector resets to Text and the other three editors are
                // hidden. The text box stays visible with whatever text it had.
                btnTypeParameter.SelectedOptionIndex = (int)TypifiedTextDateType.Text;
                WpfUtil.SetVisibility(false, dtpDateValue, cbxParameterValue, cbxColumnValue);
            }
        }

        private void OnValueChanged(EventArgs e)
        {
            // The null-conditional call does nothing when there are no subscribers.
            ValueChanged?.Invoke(sender: this, e: e);
        }

        private void OnTypeChanged(EventArgs e)
        {
            // Raised only from btnTypeParameter_Selected, after the new type is stored and shown.
            TypeChanged?.Invoke(sender: this, e: e);
        }
    }
}
