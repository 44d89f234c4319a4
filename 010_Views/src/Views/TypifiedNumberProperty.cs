/*
 * Edits a TypifiedNumber, whose Type decides whether it holds a literal decimal, a parameter name
 * or a column name. A selector in the right grid column picks the kind, and three editors share
 * the left cell, with UpdateEditors showing the one that matches the model's Type. Loading runs
 * from the TypifiedNumber dependency property through OnTypifiedNumberChanged into
 * LoadTypifiedNumber, which copies the model's value into cached fields and refreshes the editors.
 * User edits flow back through the change handlers into StoreValue and raise ValueChanged; a kind
 * switch from the selector raises TypeChanged. The cached numberValue, parameterName and
 * columnName keep each kind's last value, so switching kinds writes back what was entered before.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.Parameters;
using Morph.Wpf.Common.Utils;

namespace Views
{
    internal sealed class TypifiedNumberProperty : UserControl
    {
        /// <summary>
        /// The three editors are all placed in grid column 0, row 0, so which one the user sees
        /// depends only on the visibility that UpdateEditors sets.
        /// </summary>
        private readonly NumericTextBox numberBox;
        private readonly ParameterComboBox parameterBox;
        private readonly MissableItemComboBox columnBox;
        /// <summary>
        /// Last number typed or loaded. Null means no number, and UpdateEditors then shows a
        /// default derived from the bounds.
        /// </summary>
        private Decimal? numberValue;
        /// <summary>
        /// Column names for columnBox, kept so LoadColumns can refill the box each time the
        /// FirstValue editor is shown.
        /// </summary>
        private IEnumerable<string> columnNames;
        /// <summary>
        /// Remembered parameter and column choices. They start empty and are not cleared when the
        /// type changes.
        /// </summary>
        private string parameterName = string.Empty;
        private string columnName = string.Empty;
        /// <summary>
        /// The model being edited, set only by LoadTypifiedNumber. Handlers write into this object
        /// in place, and most of them do nothing while it is null.
        /// </summary>
        private TypifiedNumber typifiedNumber;
        private readonly TypifiedNumberEditor typeSelector;
        public TypifiedNumberProperty()
        {
            Grid grid = new Grid();
            // The first column takes the remaining width for the value editors; the second sizes
            // to the type selector.
            WpfUtil.AddGridColumns(grid, new GridLength(1, GridUnitType.Star), GridLength.Auto);
            Content = grid;

            this.typeSelector = new TypifiedNumberEditor();

            this.typeSelector.AddSelectionChanged(new EventHandler(this.OnNumberChoiceSelected));
            // On a kind switch, the model's Type is set first and then the cached value for that
            // kind is copied in. Any type other than Number or Parameter is treated as a column.
            // Without this copy the model would keep the previous kind's value under the new Type.
            this.typeSelector.AddValueChanged((sender, args) =>
            {
                if (this.typifiedNumber != null && this.typeSelector != null)
                {
                    this.typifiedNumber.Type = this.typeSelector.GetSelectedType();
                    if (this.typifiedNumber.Type == TypifiedNumberType.Number)
                    {
                        this.typifiedNumber.DecimalNumberValue = this.numberValue;
                    }
                    else if (this.typifiedNumber.Type == TypifiedNumberType.Parameter)
                    {
                        this.typifiedNumber.Value = this.parameterName;
                    }
                    else
                    {
                        this.typifiedNumber.Value = this.columnName;
                    }
                    // Editors are refreshed before TypeChanged fires, so listeners see the
                    // matching editor already visible.
                    this.UpdateEditors();
                    this.OnTypeChanged(EventArgs.Empty);
                }
            });
            this.typeSelector.AddOpening(new EventHandler(this.OnTypeSelectorOpening));

            WpfUtil.AddToGrid(this.typeSelector, grid, 1, 0, 1, 1);

            numberBox = new NumericTextBox();
            numberBox.Height = 24;
            numberBox.TextChanged += OnNumberTextChanged;
            WpfUtil.AddToGrid(numberBox, grid, 0, 0, 1, 1);

            parameterBox = new ParameterComboBox();
            parameterBox.Height = 24;
            parameterBox.SelectionChanged += OnParameterSelectionChanged;
            WpfUtil.AddToGrid(parameterBox, grid, 0, 0, 1, 1);

            columnBox = new MissableItemComboBox();
            columnBox.Height = 24;
            columnBox.SelectionChanged += OnColumnSelectionChanged;
            WpfUtil.AddToGrid(columnBox, grid, 0, 0, 1, 1);
        }

        /// <summary>
        /// Registered under the name "TypifiedNumber" to match the CLR wrapper property. It binds
        /// two-way by default, and every new value is routed to LoadTypifiedNumber.
        /// </summary>
        public static readonly DependencyProperty TypifiedNumberValueProperty =
            DependencyProperty.Register(
                "TypifiedNumber", typeof(TypifiedNumber), typeof(TypifiedNumberProperty),
                new FrameworkPropertyMetadata(null,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    new PropertyChangedCallback(OnTypifiedNumberChanged)));

        /// <summary>
        /// A preset choice from the selector forces the Number type. It takes the selector's value
        /// when it has one and otherwise keeps the cached number. This path raises ValueChanged,
        /// not TypeChanged, even when the type was something else before.
        /// </summary>
        private void OnNumberChoiceSelected(object sender, EventArgs e)
        {
            if (this.typifiedNumber != null && this.typeSelector != null)
            {
                this.typifiedNumber.Type = TypifiedNumberType.Number;
                if (this.typeSelector.Value.HasValue)
                {
                    this.numberValue = this.typeSelector.Value.Value;
                }
                this.typifiedNumber.DecimalNumberValue = this.numberValue;

                this.UpdateEditors();
                this.OnValueChanged(EventArgs.Empty);
            }
        }

        private void OnTypeSelectorOpening(object sender, EventArgs e)
        {
            // The selector is set to the model's current type each time it opens, so it never
            // shows a stale choice; with no TypifiedNumber loaded it shows Number.
            this.typeSelector.SetSelectedType(this.typifiedNumber != null ? this.typifiedNumber.Type : TypifiedNumberType.Number);
        }

        /// <summary>
        /// Caches the typed value and mirrors it as text into parameterBox.NewParameterValue, using
        /// an empty string when the box has no value. StoreValue writes it to the model only while
        /// the type is Number, but ValueChanged is raised either way.
        /// </summary>
        private void OnNumberTextChanged(object sender, TextChangedEventArgs e)
        {
            numberValue = numberBox.Value;
            parameterBox.NewParameterValue = numberValue.HasValue ? numberValue.ToString() : string.Empty;
            StoreValue();
            OnValueChanged(e);
        }

        /// <summary>
        /// Acts only while the model's type is Parameter, so selection changes in the hidden box
        /// leave parameterName and the model untouched. A model must already be loaded.
        /// </summary>
        private void OnParameterSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.typifiedNumber.Type == TypifiedNumberType.Parameter)
            {
                parameterName = parameterBox.SelectedValue;
                StoreValue();
                this.OnValueChanged(e);
            }
        }

        private void OnColumnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.typifiedNumber.Type == TypifiedNumberType.FirstValue)
            {
                columnName = columnBox.SelectedValue;
                StoreValue();
                OnValueChanged(e);
            }
        }

        /// <summary>
        /// Writes the active editor's value into the model. The Parameter and FirstValue branches
        /// read the combo boxes directly rather than the cached names. It does nothing when no
        /// model is loaded or when the type is none of the three.
        /// </summary>
        private void StoreValue()
        {
            if (this.typifiedNumber != null)
            {
                if (this.typifiedNumber.Type == TypifiedNumberType.Number)
                {
                    this.typifiedNumber.DecimalNumberValue = numberValue;
                }
                else if (this.typifiedNumber.Type == TypifiedNumberType.Parameter)
                {
                    this.typifiedNumber.Value = parameterBox.SelectedValue;
                }
                else if (this.typifiedNumber.Type == TypifiedNumberType.FirstValue)
                {
                    this.typifiedNumber.Value = columnBox.SelectedValue;
                }
            }
        }

        /// <summary>
        /// Shows only the editor for the model's type and refreshes its contents. With no model it
        /// leaves visibility unchanged.
        /// </summary>
        private void UpdateEditors()
        {
            if (this.typifiedNumber == null)
            {
                return;
            }

            if (this.typifiedNumber.Type == TypifiedNumberType.Number)
            {
                WpfUtil.SetVisibility(true, numberBox);
                WpfUtil.SetVisibility(false, parameterBox, columnBox);

                // For example, with no cached number and bounds 5 to 10, the default is 5; with a
                // cached 12 and upper bound 10, the box shows 10. Only the box is clamped here,
                // not numberValue.
                Decimal value = numberValue ?? GetDefaultNumber(this.LowerBound, this.UpperBound);
                numberBox.Value = Clamp(value, this.LowerBound, this.UpperBound);
            }
            else if (this.typifiedNumber.Type == TypifiedNumberType.Parameter)
            {
                WpfUtil.SetVisibility(true, parameterBox);
                WpfUtil.SetVisibility(false, numberBox, columnBox);

                // The handler is detached while the list is rebuilt, so the reload neither
                // overwrites parameterName nor raises ValueChanged.
                parameterBox.SelectionChanged -= this.OnParameterSelectionChanged;
                parameterBox.Initialize(this.parameterName);
                parameterBox.SelectionChanged += this.OnParameterSelectionChanged;
            }
            else if (this.typifiedNumber.Type == TypifiedNumberType.FirstValue)
            {
                WpfUtil.SetVisibility(true, columnBox);
                WpfUtil.SetVisibility(false, numberBox, parameterBox);

                LoadColumns();
            }
        }

        /// <summary>
        /// Picks the allowed value closest to zero. Reversed bounds are swapped first. Examples: no
        /// bounds gives 0; only lower 3 gives 3; only lower -3 gives 0; only upper -4 gives -4; -2
        /// to 5 gives 0; 2 to 7 gives 2; -9 to -4 gives -4, because 9 is not below 4.
        /// </summary>
        private static decimal GetDefaultNumber(Decimal? lower, Decimal? upper)
        {
            if (lower.HasValue && upper.HasValue && lower > upper)
            {
                Decimal? temp = lower;
                lower = upper;
                upper = temp;
            }
            if (!lower.HasValue && !upper.HasValue)
            {
                return 0m;
            }
            if (lower.HasValue && !upper.HasValue)
            {
                return lower.Value <= 0 ? 0m : lower.Value;
            }
            if (!lower.HasValue && upper.HasValue)
            {
                return upper.Value >= 0 ? 0m : upper.Value;
            }
            Decimal min = lower.Value;
            Decimal max = upper.Value;
            if (min <= 0 && 0 <= max)
            {
                return 0m;
            }

            return Math.Abs(min) <= Math.Abs(max) ? min : max;
        }

        /// <summary>
        /// Either bound may be missing, and reversed bounds are swapped. For example, value 15 with
        /// lower 10 and upper 2 becomes bounds 2 to 10 and returns 10; a null bound never limits.
        /// </summary>
        private static decimal Clamp(decimal value, decimal? lower, decimal? upper)
        {
            if (lower.HasValue && upper.HasValue && lower > upper)
            {
                decimal? p = upper;
                upper = lower;
                lower = p;
            }

            if (lower.HasValue && value < lower.Value)
            {
                return lower.Value;
            }

            if (upper.HasValue && value > upper.Value)
            {
                return upper.Value;
            }

            return value;
        }

        /// <summary>
        /// Refills columnBox with columnName preselected. The handler is detached so the reload
        /// does not overwrite columnName or raise ValueChanged.
        /// </summary>
        private void LoadColumns()
        {
            this.columnBox.SelectionChanged -= this.OnColumnSelectionChanged;
            this.columnBox.LoadItemsFromStrings(columnNames, columnName, false);
            this.columnBox.SelectionChanged += this.OnColumnSelectionChanged;
        }

        /// <summary>
        /// Validates only the editor that matches the current type. With no model loaded, the
        /// number box is checked.
        /// </summary>
        public bool Validate(string message, Action action)
        {
            if (this.typifiedNumber == null || this.typifiedNumber.Type == TypifiedNumberType.Number)
            {
                if (string.IsNullOrEmpty(message))
                {
                    message = "";
                }

                return numberBox.Validate(message, action);
            }
            if (this.typifiedNumber.Type == TypifiedNumberType.Parameter)
            {
                if (string.IsNullOrEmpty(message))
                {
                    message = "";
                }

                return parameterBox.ValidateRequired(message, action);
            }
            else
            {
                if (string.IsNullOrEmpty(message))
                {
                    message = "";
                }

                return columnBox.ValidateRequired(message, action);
            }
        }

        /// <summary>
        /// Does nothing without a model. Any type other than Number or Parameter focuses the column
        /// box.
        /// </summary>
        public void FocusEditor()
        {
            if (this.typifiedNumber == null)
            {
                return;
            }

            if (this.typifiedNumber.Type == TypifiedNumberType.Number)
            {
                numberBox.Focus();
            }
            else if (this.typifiedNumber.Type == TypifiedNumberType.Parameter)
            {
                parameterBox.Focus();
            }
            else
            {
                columnBox.Focus();
            }
        }

        /// <summary>
        /// Runs LoadTypifiedNumber again on the same object, re-reading its current fields into the
        /// cache and editors after the model was changed elsewhere.
        /// </summary>
        public void Refresh()
        {
            LoadTypifiedNumber(this.typifiedNumber);
        }

        /// <summary>
        /// Bounds live on numberBox itself. UpdateEditors reads them for both the default number
        /// and clamping.
        /// </summary>
        public Decimal? LowerBound
        {
            get { return numberBox.Minimum; }
            set { numberBox.Minimum = value; }
        }

        public Decimal? UpperBound
        {
            get { return numberBox.Maximum; }
            set { numberBox.Maximum = value; }
        }

        public bool AllowNegative
        {
            get { return numberBox.AllowDecimals; }
            set { numberBox.AllowDecimals = value; }
        }

        public bool HasNullValue()
        {
            return numberBox.IsStepEnabled();
        }

        public void SetNullValue(bool value)
        {
            numberBox.SetStepEnabled(value);
        }

        public decimal GetDefaultValue()
        {
            return numberBox.GetStep();
        }

        public void SetDefaultValue(decimal value)
        {
            numberBox.SetStep(value);
        }

        public bool IsRequired
        {
            get { return numberBox.IsRequired; }
            set { numberBox.IsRequired = value; }
        }

        /// <summary>
        /// This is the inverse view of the same numberBox flag as IsRequired, so setting one
        /// changes the other.
        /// </summary>
        public bool AllowEmpty
        {
            get { return !numberBox.IsRequired; }
            set { numberBox.IsRequired = !value; }
        }

        /// <summary>
        /// Maps to parameterBox.NewParameterName, not to the selected parameterName field.
        /// </summary>
        public string ParameterName
        {
            get { return parameterBox.NewParameterName; }
            set { parameterBox.NewParameterName = value; }
        }

        /// <summary>
        /// Write-only. It takes a semicolon-separated list, and entries that do not parse become 0,
        /// so "1;2.5;x" yields 1, 2.5 and 0. Parsing uses the current culture. A null or empty
        /// string clears the choices, and the setter is skipped in design mode.
        /// </summary>
        public string DecimalValues
        {
            set
            {
                if (WpfUtil.IsDesignMode())
                {
                    return;
                }

                if (string.IsNullOrEmpty(value))
                {
                    this.typeSelector.SetChoices(null);
                    return;
                }

                string[] parts = value.Split(';');
                decimal[] values = new decimal[parts.Length];
                for (int i = 0; i < parts.Length; i++)
                {
                    decimal parsed;
                    values[i] = decimal.TryParse(parts[i], out parsed) ? parsed : 0m;
                }
                this.typeSelector.SetChoices(values);
            }
        }

        public string TypeCaption
        {
            get { return this.typeSelector.GetSuffix(); }
            set { this.typeSelector.SetSuffix(value); }
        }

        public string TypeDescription
        {
            get { return this.typeSelector.GetFormat(); }
            set { this.typeSelector.SetFormat(value); }
        }

        public IEnumerable<string> GetColumnNames()
        {
            return columnNames;
        }

        /// <summary>
        /// The box is reloaded at once only while the FirstValue editor is active. Otherwise the
        /// names are kept for the next time UpdateEditors shows it.
        /// </summary>
        public void SetColumnNames(IEnumerable<string> names)
        {
            columnNames = names;
            if (this.typifiedNumber != null && this.typifiedNumber.Type == TypifiedNumberType.FirstValue)
            {
                LoadColumns();
            }
        }

        /// <summary>
        /// The dependency property is set first, which loads the model through its callback.
        /// RefreshColumnNames then reads that same property to decide what to pass to the dataset.
        /// </summary>
        public void BindTo(TypifiedNumber number, MetaDataset dataset)
        {
            TypifiedNumber = number;
            RefreshColumnNames(dataset);
        }

        /// <summary>
        /// Passes the current column name only for the FirstValue type, and null otherwise. It does
        /// nothing when either the dataset or the model is missing.
        /// </summary>
        public void RefreshColumnNames(MetaDataset dataset)
        {
            if (dataset != null && TypifiedNumber != null)
            {
                SetColumnNames(MetaDataset.GetKnownColumnNames(dataset,
                    TypifiedNumber.Type == TypifiedNumberType.FirstValue ? TypifiedNumber.Value : null));
            }
        }

        public ParameterEditorBase GetParametersProvider()
        {
            return parameterBox.ParametersProvider;
        }

        public void SetParametersProvider(ParameterEditorBase provider)
        {
            parameterBox.ParametersProvider = provider;
        }

        /// <summary>
        /// Shows the selector's third option and then refreshes the editors; SelectNextType below
        /// hides that option in the same way.
        /// </summary>
        public void SelectPreviousType()
        {
            if (this.typeSelector != null)
            {
                this.typeSelector.ShowThirdOption();
                UpdateEditors();
            }
        }

        public void SelectNextType()
        {
            if (this.typeSelector != null)
            {
                this.typeSelector.HideThirdOption();
                UpdateEditors();
            }
        }

        private static void OnTypifiedNumberChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((TypifiedNumberProperty)d).LoadTypifiedNumber((TypifiedNumber)e.NewValue);
        }

        public TypifiedNumber TypifiedNumber
        {
            get { return (TypifiedNumber)GetValue(TypifiedNumberValueProperty); }
            set { SetValue(TypifiedNumberValueProperty, value); }
        }

        /// <summary>
        /// Caches only the value for the model's current kind; the other cached fields keep their
        /// earlier contents. With a null model, the selector shows Number and all three editors are
        /// hidden. No events are raised here.
        /// </summary>
        public void LoadTypifiedNumber(TypifiedNumber number)
        {
            this.typifiedNumber = number;
            if (this.typifiedNumber != null)
            {
                if (this.typifiedNumber.Type == TypifiedNumberType.Number)
                {
                    numberValue = this.typifiedNumber.DecimalNumberValue;
                }
                else if (this.typifiedNumber.Type == TypifiedNumberType.Parameter)
                {
                    parameterName = this.typifiedNumber.Value;
                }
                else
                {
                    columnName = this.typifiedNumber.Value;
                }
                this.typeSelector.SetSelectedType(this.typifiedNumber.Type);
                UpdateEditors();
                return;
            }

            this.typeSelector.SetSelectedType(TypifiedNumberType.Number);
            WpfUtil.SetVisibility(false, numberBox, parameterBox, columnBox);
        }

        /// <summary>
        /// Raised after user edits and preset choices. TypeChanged is raised only from the
        /// selector's value-change path.
        /// </summary>
        public event EventHandler ValueChanged;

        public event EventHandler TypeChanged;

        protected void OnValueChanged(EventArgs e)
        {
            ValueChanged?.Invoke(this, e);
        }

        protected void OnTypeChanged(EventArgs e)
        {
            TypeChanged?.Invoke(this, e);
        }
    }
}
