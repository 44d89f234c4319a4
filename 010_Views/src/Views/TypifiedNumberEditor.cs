/*
 * Edits a TypifiedNumber whose type selects one of three inputs in the same grid position: a
 * decimal box, a parameter combo box or a field selector, with a type selector beside them. The
 * number arrives through the two-way TypifiedNumber dependency property or through ApplyNumber.
 * That method copies the number's value into a per-type cache and shows the matching input.
 * Because each type keeps its own cached value, switching type brings back the last value entered
 * for it. Edits are written into the same TypifiedNumber object in place and reported through
 * ValueChanged; type switches raise TypeChanged.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts;
using Morph.Wpf.Common.Utils;

namespace Views
{
    internal sealed class TypifiedNumberEditor : UserControl
    {
        /// <summary>
        /// The property binds two-way by default, and every change of its value reaches ApplyNumber
        /// through OnTypifiedNumberChanged.
        /// </summary>
        public static readonly DependencyProperty TypifiedNumberProperty = DependencyProperty.Register(ResourceStrings.hzz(-1197709297), typeof(TypifiedNumber), typeof(TypifiedNumberEditor), (PropertyMetadata)new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTypifiedNumberChanged));

        private readonly TypeSelector typeSelector;

        private readonly DecimalInputBox decimalInput;

        private readonly Morph.Parameters.ParameterComboBox parameterComboBox;

        private readonly FieldSelector fieldSelector;

        /// <summary>
        /// Last decimal entered; null means no number. This cache and the two below survive
        /// switches to other types, so switching back restores them.
        /// </summary>
        private decimal? decimalValue;

        private string parameterValue = string.Empty;

        private string propertyValue = string.Empty;

        /// <summary>
        /// Column names offered by the field selector; null until SetKnownColumnNames is called.
        /// </summary>
        private IEnumerable<string> knownColumnNames;

        /// <summary>
        /// Number last passed to ApplyNumber, changed in place by the handlers; while it is null
        /// the handlers that check it do nothing.
        /// </summary>
        private TypifiedNumber number;

        private EventHandler valueChanged;

        private EventHandler typeChanged;

        public TypifiedNumberEditor()
        {
            Grid grid = new Grid();
            WpfUtil.AddGridColumns(grid, new GridLength(1.0, GridUnitType.Star), GridLength.Auto);
            Content = grid;
            typeSelector = new TypeSelector();
            typeSelector.mmc(OnSelectorValueSelected);
            typeSelector.mma(OnSelectorTypeChanged);
            typeSelector.ckh(OnSelectorTypeRestored);
            // The three value inputs below are all placed in the same grid cell, and
            // ShowActiveEditor makes only one of them visible at a time.
            WpfUtil.AddToGrid(typeSelector, grid, 1, 0, 1, 1);
            decimalInput = new DecimalInputBox
            {
                Height = 24.0
            };
            decimalInput.TextChanged += OnDecimalTextChanged;
            WpfUtil.AddToGrid(decimalInput, grid, 0, 0, 1, 1);
            parameterComboBox = new Morph.Parameters.ParameterComboBox
            {
                Height = 24.0
            };
            parameterComboBox.SelectionChanged += OnParameterSelectionChanged;
            WpfUtil.AddToGrid(parameterComboBox, grid, 0, 0, 1, 1);
            fieldSelector = new FieldSelector
            {
                Height = 24.0
            };
            fieldSelector.SelectionChanged += OnFieldSelectionChanged;
            WpfUtil.AddToGrid(fieldSelector, grid, 0, 0, 1, 1);
        }

        /// <summary>
        /// On a type switch, the cached value for the new type is written into the number. Any type
        /// other than decimal or parameter expression takes the property cache.
        /// </summary>
        private void OnSelectorTypeChanged(object sender, EventArgs e)
        {
            if (number != null && typeSelector != null)
            {
                number.Type = typeSelector.mlw();
                if (number.Type == TypifiedNumberType.DecimalNumber)
                {
                    number.DecimalNumberValue = decimalValue;
                }
                else if (number.Type == TypifiedNumberType.ParameterExpression)
                {
                    number.Value = parameterValue;
                }
                else
                {
                    number.Value = propertyValue;
                }
                ShowActiveEditor();
                this.OnTypeChanged(System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// A value picked from the selector forces the decimal type. If the selector has no value,
        /// the previous decimal cache is kept. This path raises ValueChanged, not TypeChanged, even
        /// when the type changed.
        /// </summary>
        private void OnSelectorValueSelected(object sender, EventArgs e)
        {
            if (number != null && typeSelector != null)
            {
                number.Type = TypifiedNumberType.DecimalNumber;
                if (typeSelector.Value.HasValue)
                {
                    decimalValue = typeSelector.Value.Value;
                }
                number.DecimalNumberValue = decimalValue;
                ShowActiveEditor();
                this.OnValueChanged(System.EventArgs.Empty);
            }
        }

        private void OnSelectorTypeRestored(object sender, EventArgs e)
        {
            // Puts the selector back to the number's current type.
            typeSelector.mlx(number.Type);
        }

        /// <summary>
        /// Each text change updates the decimal cache and passes the same value to the combo as its
        /// new-parameter value. For example, 12 becomes "12", and a null value becomes an empty
        /// string.
        /// </summary>
        private void OnDecimalTextChanged(object sender, TextChangedEventArgs e)
        {
            decimalValue = decimalInput.Value;
            parameterComboBox.NewParameterValue = (decimalValue.HasValue ? decimalValue.ToString() : string.Empty);
            StoreCurrentValue();
            this.OnValueChanged(e);
        }

        private void OnParameterSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignored unless the number is a parameter expression, so selection changes in the
            // hidden combo don't overwrite the stored value.
            if (number.Type == TypifiedNumberType.ParameterExpression)
            {
                parameterValue = parameterComboBox.SelectedValue;
                StoreCurrentValue();
                this.OnValueChanged(e);
            }
        }

        private void OnFieldSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignored unless the number's type is Property, for the same reason as the parameter
            // handler.
            if (number.Type == TypifiedNumberType.Property)
            {
                propertyValue = fieldSelector.SelectedValue;
                StoreCurrentValue();
                this.OnValueChanged(e);
            }
        }

        /// <summary>
        /// Writes the active input's value into the number. The parameter and property cases read
        /// the controls directly rather than the caches.
        /// </summary>
        private void StoreCurrentValue()
        {
            if (number != null)
            {
                if (number.Type == TypifiedNumberType.DecimalNumber)
                {
                    number.DecimalNumberValue = decimalValue;
                }
                else if (number.Type == TypifiedNumberType.ParameterExpression)
                {
                    number.Value = parameterComboBox.SelectedValue;
                }
                else if (number.Type == TypifiedNumberType.Property)
                {
                    number.Value = fieldSelector.SelectedValue;
                }
            }
        }

        /// <summary>
        /// Shows only the input for the number's current type and loads its cached value into it.
        /// </summary>
        private void ShowActiveEditor()
        {
            if (number == null)
            {
                return;
            }
            if (number.Type == TypifiedNumberType.DecimalNumber)
            {
                WpfUtil.SetVisibility(true, decimalInput);
                WpfUtil.SetVisibility(false, parameterComboBox, fieldSelector);
                decimalInput.Value = decimalValue;
            }
            else if (number.Type == TypifiedNumberType.ParameterExpression)
            {
                WpfUtil.SetVisibility(true, parameterComboBox);
                WpfUtil.SetVisibility(false, decimalInput, fieldSelector);
                // The handler is detached while the combo is reinitialized, so the
                // reinitialization doesn't run OnParameterSelectionChanged and raise ValueChanged.
                parameterComboBox.SelectionChanged -= OnParameterSelectionChanged;
                parameterComboBox.Initialize(parameterValue);
                parameterComboBox.SelectionChanged += OnParameterSelectionChanged;
            }
            else if (number.Type == TypifiedNumberType.Property)
            {
                WpfUtil.SetVisibility(true, fieldSelector);
                WpfUtil.SetVisibility(false, decimalInput, parameterComboBox);
                FillFieldSelector();
            }
        }

        private void FillFieldSelector()
        {
            // Detached during the refill for the same reason, so loading the names and the current
            // property value is not reported as a user edit.
            fieldSelector.SelectionChanged -= OnFieldSelectionChanged;
            fieldSelector.uxq(knownColumnNames, propertyValue, false);
            fieldSelector.SelectionChanged += OnFieldSelectionChanged;
        }

        /// <summary>
        /// Validates the input for the current type. When no field name is given, a resource string
        /// is used; the field selector case reuses the decimal case's default.
        /// </summary>
        public bool ValidateInput(string fieldName, Action onInvalid)
        {
            if (number.Type == TypifiedNumberType.DecimalNumber)
            {
                if (string.IsNullOrEmpty(fieldName))
                {
                    fieldName = ResourceStrings.hzz(-1197614316);
                }
                return decimalInput.agnu(fieldName, onInvalid);
            }
            if (number.Type == TypifiedNumberType.ParameterExpression)
            {
                if (string.IsNullOrEmpty(fieldName))
                {
                    fieldName = ResourceStrings.hzz(-1197620984);
                }
                return parameterComboBox.ValidateRequired(fieldName, onInvalid);
            }
            if (string.IsNullOrEmpty(fieldName))
            {
                fieldName = ResourceStrings.hzz(-1197614316);
            }
            return fieldSelector.ValidateRequired(fieldName, onInvalid);
        }

        public void FocusInput()
        {
            if (number == null)
            {
                return;
            }
            // Any type other than decimal or parameter expression focuses the field selector.
            if (number.Type == TypifiedNumberType.DecimalNumber)
            {
                decimalInput.Focus();
            }
            else if (number.Type == TypifiedNumberType.ParameterExpression)
            {
                parameterComboBox.Focus();
            }
            else
            {
                fieldSelector.Focus();
            }
        }

        /// <summary>
        /// Reapplies the current number, reloading the cache and the visible input from it, for
        /// example after the object was changed elsewhere.
        /// </summary>
        public void RefreshFromNumber()
        {
            ApplyNumber(number);
        }

        /// <summary>
        /// This property and the members down to IsDecimalRequired only forward to the decimal
        /// input and keep no state of their own.
        /// </summary>
        public decimal? DecimalValue
        {
            get
            {
                return decimalInput.dje_z2H9ZEGTL_ejd;
            }
            set
            {
                decimalInput.dje_z2H9ZEGTL_ejd = value;
            }
        }

        public decimal? DecimalMaximum
        {
            get
            {
                return decimalInput.dje_zUDSKCVUB_ejd;
            }
            set
            {
                decimalInput.dje_zUDSKCVUB_ejd = value;
            }
        }

        public bool DecimalInputFlag
        {
            get
            {
                return decimalInput.dje_zR54ZJ97TB5PECDA_ejd;
            }
            set
            {
                decimalInput.dje_zR54ZJ97TB5PECDA_ejd = value;
            }
        }

        public bool IsDecimalValid()
        {
            return decimalInput.agof();
        }

        public void SetDecimalEnabled(bool enabled)
        {
            decimalInput.agog(enabled);
        }

        public decimal GetDecimalNumber()
        {
            return decimalInput.agoh();
        }

        public void SetDecimalNumber(decimal value)
        {
            decimalInput.agoi(value);
        }

        public bool DecimalInputOption
        {
            get
            {
                return decimalInput.dje_zXARL74U6_ejd;
            }
            set
            {
                decimalInput.dje_zXARL74U6_ejd = value;
            }
        }

        public bool IsDecimalRequired
        {
            get
            {
                return decimalInput.dje_z7WQPL6JTP3LCR6MTDDQQS_ejd;
            }
            set
            {
                decimalInput.dje_z7WQPL6JTP3LCR6MTDDQQS_ejd = value;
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
        /// Splits the text on semicolons into decimals for the type selector, parsed with
        /// decimal.TryParse under the current culture. A part that fails to parse becomes 0, so
        /// "1;x;3" gives 1, 0 and 3. Null or empty passes null instead. Design mode skips this
        /// setter entirely.
        /// </summary>
        public string DecimalValues
        {
            set
            {
                if (WpfUtil.IsDesignMode())
                {
                    return;
                }
                if (!string.IsNullOrEmpty(value))
                {
                    string[] parts = value.Split(';');
                    decimal[] values = new decimal[parts.Length];
                    if (!string.IsNullOrEmpty(value))
                    {
                        for (int i = 0; i <= parts.Length - 1; i++)
                        {
                            decimal parsed;
                            if (decimal.TryParse(parts[i], out parsed))
                            {
                                values[i] = parsed;
                            }
                            else
                            {
                                values[i] = 0m;
                            }
                        }
                    }
                    typeSelector.mlv(values);
                }
                else
                {
                    typeSelector.mlv(null);
                }
            }
        }

        public string SelectorLabel
        {
            get
            {
                return typeSelector.mlr();
            }
            set
            {
                typeSelector.mls(value);
            }
        }

        public string SelectorTooltip
        {
            get
            {
                return typeSelector.mlt();
            }
            set
            {
                typeSelector.mlu(value);
            }
        }

        public IEnumerable<string> GetKnownColumnNames()
        {
            return knownColumnNames;
        }

        /// <summary>
        /// Refills the field selector at once only when the property input is active; otherwise the
        /// names are used when ShowActiveEditor later shows it.
        /// </summary>
        public void SetKnownColumnNames(IEnumerable<string> columnNames)
        {
            knownColumnNames = columnNames;
            if (number != null && number.Type == TypifiedNumberType.Property)
            {
                FillFieldSelector();
            }
        }

        public void SetNumberAndDataset(TypifiedNumber value, MetaDataset dataset)
        {
            // Setting the property first applies the number, so LoadColumnNames sees the new type
            // and value.
            TypifiedNumber = value;
            LoadColumnNames(dataset);
        }

        public void LoadColumnNames(MetaDataset dataset)
        {
            if (dataset != null && TypifiedNumber != null)
            {
                // The current property name is passed only for the Property type; other types pass
                // null.
                SetKnownColumnNames(MetaDataset.GetKnownColumnNames(dataset, (TypifiedNumber.Type == TypifiedNumberType.Property) ? TypifiedNumber.Value : null));
            }
        }

        public IParametersProvider GetParametersProvider()
        {
            return parameterComboBox.ParametersProvider;
        }

        public void SetParametersProvider(IParametersProvider provider)
        {
            parameterComboBox.ParametersProvider = provider;
        }

        /// <summary>
        /// ShowActiveEditor afterwards updates the visible input, and does nothing while no number
        /// is set.
        /// </summary>
        public void ResetValues()
        {
            if (typeSelector != null)
            {
                typeSelector.mly();
                ShowActiveEditor();
            }
        }

        public void ClearValues()
        {
            if (typeSelector != null)
            {
                typeSelector.mlz();
                ShowActiveEditor();
            }
        }

        /// <summary>
        /// Static callback for the dependency property; passes the new value, which may be null, to
        /// ApplyNumber on the instance that changed.
        /// </summary>
        private static void OnTypifiedNumberChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((TypifiedNumberEditor)sender).ApplyNumber((TypifiedNumber)e.NewValue);
        }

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
        /// Only the cache for the number's type is loaded; the other caches keep their earlier
        /// values. A null number sets the selector to decimal and hides all three inputs, leaving
        /// only the selector visible.
        /// </summary>
        public void ApplyNumber(TypifiedNumber value)
        {
            number = value;
            if (number != null)
            {
                if (number.Type == TypifiedNumberType.DecimalNumber)
                {
                    decimalValue = number.DecimalNumberValue;
                }
                else if (number.Type == TypifiedNumberType.ParameterExpression)
                {
                    parameterValue = number.Value;
                }
                else
                {
                    propertyValue = number.Value;
                }
                typeSelector.mlx(number.Type);
                ShowActiveEditor();
            }
            else
            {
                typeSelector.mlx(TypifiedNumberType.DecimalNumber);
                WpfUtil.SetVisibility(false, decimalInput, parameterComboBox, fieldSelector);
            }
        }

        /// <summary>
        /// Both events use a compare-and-swap loop for add and remove. If the delegate changed
        /// between the read and CompareExchange, the loop retries with the newer value.
        /// </summary>
        public event EventHandler ValueChanged
        {
            add
            {
                EventHandler current = valueChanged;
                EventHandler previous;
                do
                {
                    previous = current;
                    EventHandler combined = (EventHandler)(object)Delegate.Combine(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref valueChanged, combined, previous);
                }
                while (current != previous);
            }
            remove
            {
                EventHandler current = valueChanged;
                EventHandler previous;
                do
                {
                    previous = current;
                    EventHandler reduced = (EventHandler)(object)Delegate.Remove(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref valueChanged, reduced, previous);
                }
                while (current != previous);
            }
        }

        public event EventHandler TypeChanged
        {
            add
            {
                EventHandler current = typeChanged;
                EventHandler previous;
                do
                {
                    previous = current;
                    EventHandler combined = (EventHandler)(object)Delegate.Combine(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref typeChanged, combined, previous);
                }
                while (current != previous);
            }
            remove
            {
                EventHandler current = typeChanged;
                EventHandler previous;
                do
                {
                    previous = current;
                    EventHandler reduced = (EventHandler)(object)Delegate.Remove(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref typeChanged, reduced, previous);
                }
                while (current != previous);
            }
        }

        /// <summary>
        /// Raised only when subscribers exist. The editor is the sender, and the arguments come
        /// from the triggering handler, for example TextChangedEventArgs or EventArgs.Empty.
        /// </summary>
        protected void OnValueChanged(EventArgs e)
        {
            if (valueChanged != null)
            {
                valueChanged(this, e);
            }
        }

        /// <summary>
        /// Raised only from OnSelectorTypeChanged, after the number's type, value and visible input
        /// have been updated.
        /// </summary>
        protected void OnTypeChanged(EventArgs e)
        {
            if (typeChanged != null)
            {
                typeChanged(this, e);
            }
        }
    }
}
