/*
 * Edits one TypifiedNamedValue as a literal value, a parameter name or a column name. A
 * three-option selector picks the kind: HandleTypeSelectionChanged writes the chosen kind into the
 * held object, and SetVisibility shows the matching input and refills it through its
 * Set...Behavior method. Selection handlers on the three inputs write straight into the held
 * object and raise the value-changed event. The fill methods detach those handlers first, so
 * programmatic filling does not write back. The object arrives through the two-way
 * TypifiedNamedValue dependency property, or through Bind, and both paths reach ApplyNamedValue;
 * known values and column names arrive separately through SetKnownValues and SetDataset.
 */
namespace Views
{
    using Morph.CSContracts;
    using Morph.CSContracts.Localization;
    using Morph.CSContracts.Util;
    using Morph.Parameters;
    using Morph.Wpf.Common.Utils;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    internal sealed class TypifiedValueEditor : UserControl
    {
        /// <summary>
        /// Registered under the same name as the CLR wrapper below, so bindings by that name
        /// resolve. The default is null, bindings are two-way by default, and each change is routed
        /// to ApplyNamedValue.
        /// </summary>
        public static readonly DependencyProperty NamedValueProperty =
            DependencyProperty.Register(
                "TypifiedNamedValue",
                typeof(TypifiedNamedValue),
                typeof(TypifiedValueEditor),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTypifiedNamedValuePropertyChanged));

        private readonly OptionView typeOptionView;
        private readonly ParameterComboBox parameterComboBox;
        private readonly FieldSelector valueAssistComboBox;
        private readonly FieldSelector columnComboBox;
        private readonly FadeButton deleteButton;
        /// <summary>
        /// Column names for the column selector, set only by SetDataset; while this is null,
        /// ValidateInput returns false whatever the value's kind.
        /// </summary>
        private IEnumerable<string> tmedsKnownColumnNames;
        /// <summary>
        /// Pairs of display name (Item1) and stored value (Item2); the value selector lists the
        /// Item1 names in this order, so a selected index maps straight back to a pair.
        /// </summary>
        private List<Tuple<string, string>> knownValueTuples;
        private bool showDelete;
        /// <summary>
        /// The object being edited; the selection handlers change it in place. It is replaced only
        /// in ApplyNamedValue.
        /// </summary>
        private TypifiedNamedValue typifiedNamedValue;
        private Action deleteAction;

        private EventHandler typeSelectionChanged;
        private EventHandler valueAssistChanged;

        /// <summary>
        /// Resolved once per type. HandleTypeSelectionChanged compares the selected option text
        /// against these same strings, so the options string and those comparisons stay consistent.
        /// </summary>
        private static readonly string typeValueText = Localizer.Localize("Value");
        private static readonly string typeParameterText = Localizer.Localize("Parameter");
        private static readonly string typeColumnText = Localizer.Localize("Column");

        public TypifiedValueEditor()
        {
            var uiGrid = new Grid();
            WpfUtil.AddGridColumns(uiGrid,
                new GridLength(1, GridUnitType.Star),
                GridLength.Auto,
                GridLength.Auto);

            // Options are separated by ';' in the order Value, Parameter, Column;
            // SetTypeOptionView relies on this order when it picks the text for a type.
            typeOptionView = new OptionView
            {
                Width = 24,
                Height = 24,
                ToolTip = Localizer.Localize("Choose the type of value"),
                Options = $"{typeValueText};{typeParameterText};{typeColumnText}"
            };

            typeOptionView.SourceChanged += HandleTypeSelectionChanged;

            WpfUtil.AddToGrid(typeOptionView, uiGrid, 2, 0, 1, 1);

            // The value, parameter and column selectors overlap in the grid; SetVisibility keeps
            // only the one matching the current type visible.
            valueAssistComboBox = new FieldSelector
            {
                Height = 24
            };
            valueAssistComboBox.SelectionChanged += ValueAssistComboBox_SelectionChanged;
            WpfUtil.AddToGrid(valueAssistComboBox, uiGrid, 0, 0, 1, 1);

            parameterComboBox = new ParameterComboBox
            {
                Height = 24
            };
            parameterComboBox.SelectionChanged += ParameterComboBox_SelectionChanged;
            WpfUtil.AddToGrid(parameterComboBox, uiGrid, 0, 0, 2, 1);

            columnComboBox = new FieldSelector
            {
                Height = 24
            };
            columnComboBox.SelectionChanged += ColumnComboBox_SelectionChanged;
            WpfUtil.AddToGrid(columnComboBox, uiGrid, 0, 0, 2, 1);

            deleteButton = new FadeButton
            {
                Width = 24,
                Height = 24
            };
            deleteButton.Click += DeleteButton_Click;
            WpfUtil.AddToGrid(deleteButton, uiGrid, 1, 0, 1, 1);

            Content = uiGrid;
        }

        public TypifiedNamedValue TypifiedNamedValue
        {
            get { return (TypifiedNamedValue)GetValue(NamedValueProperty); }
            set { SetValue(NamedValueProperty, value); }
        }

        /// <summary>
        /// For a non-null value, the type selector is set first with its handler detached;
        /// SetVisibility then shows and refills the matching input, and the stored name is
        /// selected. For null, the selector resets to the first option, the inputs are cleared and
        /// every input and the delete button is hidden.
        /// </summary>
        public void ApplyNamedValue(TypifiedNamedValue tnv)
        {
            typifiedNamedValue = tnv;
            if (typifiedNamedValue != null)
            {
                SetTypeOptionView();
                SetVisibility();
                if (typifiedNamedValue.Type == TypifiedNamedValueType.Value)
                {
                    SetValueComboBoxBehavior();
                }
                else if (typifiedNamedValue.Type == TypifiedNamedValueType.Parameter)
                {
                    // This assignment happens with ParameterComboBox_SelectionChanged attached, so
                    // if the combo box raises SelectionChanged, the name is written back and
                    // value-changed fires.
                    parameterComboBox.SelectedValue = typifiedNamedValue.ParameterName;
                }
                else if (typifiedNamedValue.Type == TypifiedNamedValueType.ColumnName)
                {
                    columnComboBox.SelectedValue = typifiedNamedValue.ColumnName;
                }
            }
            else
            {
                typeOptionView.SelectedOptionIndex = 0;
                valueAssistComboBox.Clear(false);
                parameterComboBox.Clear(false);
                columnComboBox.Initialize();
                WpfUtil.SetVisibility(false, valueAssistComboBox, parameterComboBox, columnComboBox, deleteButton);
            }
        }

        #region Event management

        /// <summary>
        /// Called by Wpf when Property TypifiedNamedValue is changed. We listen to update the respective WPF components.
        /// </summary>
        private static void OnTypifiedNamedValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Static callback; d is the editor whose property changed, and the new property value
            // is applied.
            var view = d as TypifiedValueEditor;
            view.ApplyNamedValue(e.NewValue as TypifiedNamedValue);
        }

        private void HandleTypeSelectionChanged(object sender, EventArgs e)
        {
            // Until a value is applied, changing the option does nothing, not even raising
            // type-changed. If the text matches none of the three strings, Type is left as it was,
            // but visibility is still refreshed and the event is still raised.
            if (typifiedNamedValue != null && typeOptionView != null)
            {
                if (typeOptionView.SelectedOptionText == typeValueText)
                {
                    typifiedNamedValue.Type = TypifiedNamedValueType.Value;
                }
                else if (typeOptionView.SelectedOptionText == typeParameterText)
                {
                    typifiedNamedValue.Type = TypifiedNamedValueType.Parameter;
                }
                else if (typeOptionView.SelectedOptionText == typeColumnText)
                {
                    typifiedNamedValue.Type = TypifiedNamedValueType.ColumnName;
                }
                SetVisibility();
                OnTypeChanged(EventArgs.Empty);
            }
        }

        private void ValueAssistComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Example: with three known pairs, index -1 (no selection) or index 3 clears both Name
            // and Value; index 1 sets Name to pair 1's Item1 and Value to its Item2.
            if (CollectionUtil.IsListNullOrEmpty(knownValueTuples) || valueAssistComboBox.SelectedIndex < 0 || valueAssistComboBox.SelectedIndex >= knownValueTuples.Count)
            {
                typifiedNamedValue.Value = string.Empty;
                typifiedNamedValue.Name = string.Empty;
            }
            else
            {
                typifiedNamedValue.Value = knownValueTuples[valueAssistComboBox.SelectedIndex].Item2;
                typifiedNamedValue.Name = knownValueTuples[valueAssistComboBox.SelectedIndex].Item1;
            }
            // Subscribers to value-changed receive the combo box's SelectionChangedEventArgs as
            // the event arguments.
            OnValueChanged(e);
        }

        private void ParameterComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            typifiedNamedValue.ParameterName = parameterComboBox.SelectedValue;
            OnValueChanged(e);
        }

        private void ColumnComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            typifiedNamedValue.ColumnName = columnComboBox.SelectedValue;
            OnValueChanged(e);
        }

        #endregion



        #region Helpers for responsive  User Interface

        /// <summary>
        /// The delete button can appear only for the Value type, and then only when ActionAllowed
        /// is set; the Parameter and Column types always hide it. The visible input is refilled on
        /// each call.
        /// </summary>
        private void SetVisibility()
        {
            if (typifiedNamedValue == null)
            {
                return;
            }

            if (typifiedNamedValue.Type == TypifiedNamedValueType.Value)
            {
                WpfUtil.SetVisibility(true, valueAssistComboBox);
                WpfUtil.SetVisibility(false, parameterComboBox, columnComboBox);
                WpfUtil.SetVisibility(showDelete, deleteButton);
                SetValueComboBoxBehavior();
            }
            else if (typifiedNamedValue.Type == TypifiedNamedValueType.Parameter)
            {
                WpfUtil.SetVisibility(true, parameterComboBox);
                WpfUtil.SetVisibility(false, valueAssistComboBox, columnComboBox, deleteButton);
                SetParameterComboBoxBehavior();
            }
            else if (typifiedNamedValue.Type == TypifiedNamedValueType.ColumnName)
            {
                WpfUtil.SetVisibility(true, columnComboBox);
                WpfUtil.SetVisibility(false, valueAssistComboBox, parameterComboBox, deleteButton);
                SetColumnComboBoxBehavior();
            }
        }

        /// <summary>
        /// Three cases: with a known list, its names are filled in and the current name is selected
        /// when the value is a Value type with HasValue; with no list but a held value, a one-pair
        /// list is built from that value; otherwise the selector is just initialized. The handler
        /// is detached throughout, so filling does not overwrite Name and Value.
        /// </summary>
        private void SetValueComboBoxBehavior()
        {
            valueAssistComboBox.SelectionChanged -= ValueAssistComboBox_SelectionChanged;
            if (knownValueTuples != null)
            {
                var validValues = knownValueTuples.Select(c => c.Item1).ToList();
                if (typifiedNamedValue != null && typifiedNamedValue.Type == TypifiedNamedValueType.Value && typifiedNamedValue.HasValue)
                {
                    Tuple<string, string> peek;
                    // Example: with known pairs ("A","1") and ("B","2"), a value of "3" named "C"
                    // matches nothing and ("C","3") is appended; an empty value named "B" matches
                    // the pair at index 1 and nothing is appended.
                    if (!string.IsNullOrEmpty(typifiedNamedValue.Value))
                    {
                        // Match by stored value first, and fall back to display name only when the
                        // value is empty. The first matching pair is taken if several match.
                        peek = knownValueTuples.FirstOrDefault(c => c.Item2 == typifiedNamedValue.Value);
                    }
                    else
                    {
                        peek = knownValueTuples.FirstOrDefault(c => c.Item1 == typifiedNamedValue.Name);
                    }
                    // Because peek comes from this same list, the index is -1 only when no pair
                    // matched.
                    if ((peek != null ? knownValueTuples.IndexOf(peek) : -1) == -1)
                    {
                        // The append goes into the same list object that was passed to
                        // SetKnownValues, so the caller's list grows too.
                        knownValueTuples.Add(new Tuple<string, string>(typifiedNamedValue.Name, typifiedNamedValue.Value));
                    }
                    valueAssistComboBox.FillAndSelectValue(validValues, typifiedNamedValue.Name, false);
                }
                else
                {
                    valueAssistComboBox.FillAndSelectValue(validValues, null, false);
                }
            }
            else if (typifiedNamedValue != null && typifiedNamedValue.HasValue)
            {
                // This list is created here, so a later SetKnownValues call replaces it.
                knownValueTuples = new List<Tuple<string, string>>() { new Tuple<string, string>(typifiedNamedValue.Name, typifiedNamedValue.Value) };
                valueAssistComboBox.FillAndSelectValue(null, typifiedNamedValue.Name, false);
            }
            else
            {
                valueAssistComboBox.Initialize();
            }
            valueAssistComboBox.SelectionChanged += ValueAssistComboBox_SelectionChanged;
        }

        private void SetParameterComboBoxBehavior()
        {    
            parameterComboBox.SelectionChanged -= ParameterComboBox_SelectionChanged;          
            // The current parameter name is passed as the initial selection while the handler is
            // detached, so initializing does not write back into the value.
            parameterComboBox.Initialize(typifiedNamedValue.ParameterName);
            parameterComboBox.SelectionChanged += ParameterComboBox_SelectionChanged;
        }

        private void SetColumnComboBoxBehavior()
        {
            columnComboBox.SelectionChanged -= ColumnComboBox_SelectionChanged;
            // May receive null column names when SetDataset has not yet run.
            columnComboBox.FillAndSelectValue(tmedsKnownColumnNames, typifiedNamedValue.ColumnName, false);
            columnComboBox.SelectionChanged += ColumnComboBox_SelectionChanged;
        }

        #endregion

        /// <summary>
        /// Returns false without validating anything until SetDataset and a value have both been
        /// set. Otherwise the visible input's ValidateRequired decides; validatee is passed on only
        /// for the Value type, and every type other than Value and Parameter goes to the column
        /// selector.
        /// </summary>
        public bool ValidateInput(string validatee, Action focusAction)
        {
            if (tmedsKnownColumnNames == null || typifiedNamedValue == null)
            {
                return false;
            }

            if (typifiedNamedValue.Type == TypifiedNamedValueType.Value)
            {
                return valueAssistComboBox.ValidateRequired(validatee, focusAction);

            }
            else if (typifiedNamedValue.Type == TypifiedNamedValueType.Parameter)
            {
                return parameterComboBox.ValidateRequired("Parameter", focusAction);
            }
            else
            {
                return columnComboBox.ValidateRequired(ResourceStrings.Get(-1197614055), focusAction);
            }
        }

        /// <summary>
        /// Uses the same dispatch as ValidateInput: Value, then Parameter, with any other type
        /// focusing the column selector.
        /// </summary>
        public void FocusInput()
        {
            if (typifiedNamedValue == null)
            {
                return;
            }

            if (typifiedNamedValue.Type == TypifiedNamedValueType.Value)
            {
                valueAssistComboBox.Focus();

            }
            else if (typifiedNamedValue.Type == TypifiedNamedValueType.Parameter)
            {
                parameterComboBox.Focus();
            }
            else
            {
                columnComboBox.Focus();
            }
        }

        private void SetTypeOptionView()
        {
            if (typifiedNamedValue != null && typeOptionView != null)
            {
                // Detaching the handler keeps any SourceChanged raised by this assignment from
                // reaching HandleTypeSelectionChanged, which would rewrite Type and raise
                // type-changed.
                typeOptionView.SourceChanged -= HandleTypeSelectionChanged;
                // The type's integer value is passed to Choose together with the three texts, in
                // the same order as the options string.
                typeOptionView.SelectedOptionText = HelperUtil.Choose<string>((int)typifiedNamedValue.Type, typeValueText, typeParameterText, typeColumnText);
                typeOptionView.SourceChanged += HandleTypeSelectionChanged;
            }
        }

        /// <summary>
        /// Order matters: setting the property runs ApplyNamedValue, which stores the value that
        /// SetDataset then reads. WPF does not raise the change callback when the new value equals
        /// the current one, and in that case the previously held value stays.
        /// </summary>
        public void Bind(TypifiedNamedValue tnv, MetaDataset tmeds)
        {
            TypifiedNamedValue = tnv;
            SetDataset(tmeds);
        }

        public void SetDataset(MetaDataset tmeds)
        {
            // The current column name is passed along with the dataset, and the result feeds the
            // column selector.
            tmedsKnownColumnNames = MetaDataset.GetKnownColumnNames(tmeds, typifiedNamedValue.ColumnName);
            SetColumnComboBoxBehavior();
        }

        public void SetKnownValues(List<Tuple<string, string>> values)
        {
            // Kept by reference, not copied; SetValueComboBoxBehavior may append to this list.
            knownValueTuples = values;
            SetValueComboBoxBehavior();
        }

        public string NewParameterName
        {
            get { return parameterComboBox.NewParameterName; }
            set { parameterComboBox.NewParameterName = value; }
        }

        public Action GetAction()
        {
            return this.deleteAction;
        }

        /// <summary>
        /// The stored action runs when the delete button is clicked; when it is null, a click does
        /// nothing.
        /// </summary>
        public void SetAction(Action newDeleteAction)
        {
            this.deleteAction = newDeleteAction;
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            GetAction()?.Invoke();
        }

        public bool GetActionEnabled()
        {
            return deleteButton.IsEnabled;
        }

        public void SetActionEnabled(bool enabled)
        {
            deleteButton.IsEnabled = enabled;
        }

        /// <summary>
        /// Only stored here; it takes effect the next time SetVisibility runs, and AddEntry and
        /// RemoveEntry also check it.
        /// </summary>
        public bool ActionAllowed {
            get
            {
                return showDelete;
            }
            set
            {
                showDelete = value;
            } 
        }

        /// <summary>
        /// Fades the delete button in only when deletion is allowed and the held value is of the
        /// Value type; otherwise nothing happens.
        /// </summary>
        public void AddEntry()
        {
            if (ActionAllowed && typifiedNamedValue != null && typifiedNamedValue.Type == TypifiedNamedValueType.Value)
            {
                deleteButton.FadeIn();
            }
        }

        /// <summary>
        /// Mirrors AddEntry and fades the button out under the same conditions.
        /// </summary>
        public void RemoveEntry()
        {
            if (ActionAllowed && typifiedNamedValue != null && typifiedNamedValue.Type == TypifiedNamedValueType.Value)
            {
                deleteButton.FadeOut();
            }
        }

        /// <summary>
        /// Value-changed and type-changed use private delegates, and callers subscribe and
        /// unsubscribe through these paired methods.
        /// </summary>
        public void AddValueChanged(EventHandler handler)
        {
            valueAssistChanged += handler;
        }

        public void RemoveValueChanged(EventHandler handler)
        {
            valueAssistChanged -= handler;
        }

        public void AddTypeChanged(EventHandler handler)
        {
            typeSelectionChanged += handler;
        }

        public void RemoveTypeChanged(EventHandler handler)
        {
            typeSelectionChanged -= handler;
        }

        protected void OnValueChanged(EventArgs e)
        {
            valueAssistChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Type-changed subscribers always receive EventArgs.Empty, raised from
        /// HandleTypeSelectionChanged after visibility has been updated.
        /// </summary>
        protected void OnTypeChanged(EventArgs e)
        {
            typeSelectionChanged?.Invoke(this, e);
        }
    }
}
