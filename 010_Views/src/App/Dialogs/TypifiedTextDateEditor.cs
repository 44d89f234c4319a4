/*
 * Edits a TypifiedTextDate value that takes one of four kinds: literal text, a date, a parameter
 * or a column. A mode selector picks the kind, and only the matching editor (text box, date
 * picker, parameter combo box or column combo box) is shown; all four share one grid cell. Setting
 * the TypifiedTextDate dependency property runs LoadTypifiedValue, which copies the bound object's
 * value into a cache field for its kind and shows the matching editor. Editor events update that
 * cache, UpdateValue writes the current kind's cache back into the same bound object in place, and
 * ValueChanged is raised. Switching mode raises TypeChanged, and each kind keeps its own cache, so
 * switching back restores what was last entered for that kind.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Morph.CSContracts;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;
using Morph.Parameters;

namespace App.Dialogs
{
    internal sealed class TypifiedTextDateEditor : UserControl
    {
        public TypifiedTextDateEditor()
        {
            Grid grid = new Grid();

            // Column 0 takes the remaining width and holds the editors; column 1 sizes to the mode
            // button.
            WpfUtil.AddGridColumns(grid,
                new GridLength(1, GridUnitType.Star),
                GridLength.Auto);

            //type button

            modeSelector = new ModeSelector()
            {
                Width = 24,
                Height = 24,
                ToolTip = StringTable.GetString(1113271368), //i18n
                Caption = StringTable.GetString(1113271173) //i18n
            };
            modeSelector.ModeChanged += OnModeChanged;
            // The mode button sits in column 1, row 0, to the right of the editors.
            WpfUtil.AddToGrid(modeSelector, grid, 1, 0);

            //text box

            textBox = new ValidatedTextBox()
            {
                Height = 24
            };
            // The literal is committed through four paths: each keystroke while commitOnType is
            // set, Return, loss of focus, and the text box's own commit handler. All of them go
            // through CommitLiteral, which skips commits when nothing changed.
            textBox.TextChanged += OnTextBoxTextChanged;
            textBox.KeyDown += OnTextBoxKeyDown;
            textBox.LostFocus += OnTextBoxLostFocus;
            textBox.AddCommitHandler(OnTextBoxCommit);
            WpfUtil.AddToGrid(textBox, grid, 0, 0);

            //date picker control

            datePicker = new DateValuePicker()
            {
                Height = 24
            };
            // Caches the picked date and passes it, formatted with a localized format string, to
            // the parameter combo box as the value for a new parameter. A cleared date passes an
            // empty string.
            datePicker.SelectedDateChanged += (sender, e) =>
                {
                    dateValue = datePicker.SelectedDate;

                    if (dateValue.HasValue)
                        parameterComboBox.NewParameterValue =
                            dateValue.Value.ToString(StringTable.GetString(1113243365)); //i18n
                    else
                        parameterComboBox.NewParameterValue = string.Empty;

                    // Unlike the combo box handlers, this raises ValueChanged in any mode.
                    // UpdateValue still writes only the cache for the current kind.
                    UpdateValue();
                    RaiseValueChanged(e);
                };
            // The date picker and both combo boxes share cell (0,0) with the text box;
            // UpdateVisibility keeps only the one for the current kind visible.
            WpfUtil.AddToGrid(datePicker, grid, 0, 0);

            parameterComboBox = new ParameterComboBox()
            {
                Height = 24,
                NewParameterType = typeof(DateParameter)
            };

            parameterComboBox.SelectionChanged += OnParameterSelectionChanged;
            WpfUtil.AddToGrid(parameterComboBox, grid, 0, 0);

            columnComboBox = new ColumnComboBox()
            {
                Height = 24
            };

            columnComboBox.SelectionChanged += OnColumnSelectionChanged;
            WpfUtil.AddToGrid(columnComboBox, grid, 0, 0);

            Content = grid;
        }

        /// <summary>
        /// Binds two-way by default, so edits made through this control flow back to the binding
        /// source. Every change of the property is routed to LoadTypifiedValue.
        /// </summary>
        public static readonly DependencyProperty TypifiedTextDateProperty = DependencyProperty.Register(
            StringTable.GetString(1113271291), typeof(TypifiedTextDate),
            typeof(TypifiedTextDateEditor),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnTypifiedTextDateChanged));

        /// <summary>
        /// The object last passed to LoadTypifiedValue; UpdateValue writes into it directly. It
        /// stays null until a value is loaded.
        /// </summary>
        private TypifiedTextDate typifiedTextDate;

        public TypifiedTextDate TypifiedTextDate
        {
            get { return (TypifiedTextDate) GetValue(TypifiedTextDateProperty); }
            set { SetValue(TypifiedTextDateProperty, value); }
        }

        /// <summary>
        /// Defaults to true, in which case every keystroke in the text box commits the literal.
        /// </summary>
        public bool GetCommitOnType()
        {
            return commitOnType;
        }

        public void SetCommitOnType(bool value)
        {
            commitOnType = value;
        }

        /// <summary>
        /// Only the cache for the value's own kind is overwritten, so entries made earlier for
        /// other kinds survive a reload.
        /// </summary>
        public void LoadTypifiedValue(TypifiedTextDate value)
        {
            typifiedTextDate = value;

            if (typifiedTextDate != null)
            {
                if (typifiedTextDate.Type == TypifiedTextDateType.Literal)
                    literalValue = typifiedTextDate.Value;
                else if (typifiedTextDate.Type == TypifiedTextDateType.DateValue)
                    dateValue = typifiedTextDate.DateValue;
                else if (typifiedTextDate.Type == TypifiedTextDateType.Parameter)
                    parameterValue = typifiedTextDate.Value;
                else
                    columnValue = typifiedTextDate.Value;

                // The mode index equals the enum's numeric value, and OnModeChanged casts it back
                // the same way, so the selector's modes must be ordered like the enum.
                modeSelector.SelectedModeIndex = (int) typifiedTextDate.Type;
                UpdateVisibility();
            }
            else
            {
                // With no value, the first mode is selected and the date picker and both combo
                // boxes are hidden; the text box's visibility is left as it is.
                modeSelector.SelectedModeIndex = 0;
                WpfUtil.SetVisibility(false, datePicker, parameterComboBox, columnComboBox);
            }
        }

        /// <summary>
        /// Per-kind caches: each holds the last value entered or loaded for that kind, and
        /// UpdateValue copies the one for the current kind into the bound object.
        /// </summary>
        private bool commitOnType = true;
        private string literalValue;
        private string parameterValue = string.Empty;
        private string columnValue = string.Empty;
        private DateTime? dateValue;
        /// <summary>
        /// Null until SetColumnNames runs; it feeds the column combo box.
        /// </summary>
        private IEnumerable<string> columnNames;

        private void OnTextBoxTextChanged(object sender, TextChangedEventArgs e)
        {
            var box = (TextBox) sender;
            literalValue = box.Text;
            // The typed text also becomes the value proposed for a new parameter.
            parameterComboBox.NewParameterValue = literalValue;

            if (GetCommitOnType())
                CommitLiteral();
        }

        private void OnTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                CommitLiteral();
        }

        private void OnTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            CommitLiteral();
        }

        private void OnTextBoxCommit(object sender, EventArgs e)
        {
            CommitLiteral();
        }

        private void OnModeChanged(object sender, EventArgs e)
        {
            // With no loaded value, a mode change does nothing.
            if (typifiedTextDate != null && modeSelector != null)
            {
                // Order matters: the type is set first so that UpdateValue copies the new kind's
                // cache. For example, switching from Literal "abc" to Parameter with an empty
                // parameter cache sets Value to "". Visibility is updated next, and TypeChanged is
                // raised last.
                typifiedTextDate.Type = (TypifiedTextDateType) modeSelector.SelectedModeIndex;
                UpdateValue();
                UpdateVisibility();
                RaiseTypeChanged(EventArgs.Empty);
            }
        }

        private void CommitLiteral()
        {
            // Compares with typifiedTextDate.Value whatever the current kind is; nothing is
            // committed while no value is bound.
            if (typifiedTextDate != null && literalValue != typifiedTextDate.Value)
            {
                // In Literal mode, UpdateValue copies literalValue into Value.
                UpdateValue();
                RaiseValueChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Requires a loaded value. Selections are taken only in Parameter mode.
        /// </summary>
        private void OnParameterSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (typifiedTextDate.Type == TypifiedTextDateType.Parameter)
            {
                parameterValue = parameterComboBox.SelectedValue;
                UpdateValue();
                RaiseValueChanged(e);
            }
        }

        private void OnColumnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (typifiedTextDate.Type == TypifiedTextDateType.Column)
            {
                columnValue = columnComboBox.SelectedValue;
                // The picked column name also becomes the value proposed for a new parameter.
                parameterComboBox.NewParameterValue = columnValue;
                UpdateValue();
                RaiseValueChanged(e);
            }
        }

        /// <summary>
        /// Any type other than Literal, DateValue or Parameter falls to the column branch. Only the
        /// DateValue kind writes the DateValue property; the other three write Value.
        /// </summary>
        private void UpdateValue()
        {
            if (typifiedTextDate != null)
            {
                if (typifiedTextDate.Type == TypifiedTextDateType.Literal)
                {
                    typifiedTextDate.Value = literalValue;
                }
                else if (typifiedTextDate.Type == TypifiedTextDateType.DateValue)
                {
                    typifiedTextDate.DateValue = dateValue;
                }
                else if (typifiedTextDate.Type == TypifiedTextDateType.Parameter)
                {
                    typifiedTextDate.Value = parameterValue;
                }
                else
                {
                    typifiedTextDate.Value = columnValue;
                }
            }
        }

        private void UpdateVisibility()
        {
            // Shows exactly one editor and fills it from that kind's cache. A type outside the
            // four kinds changes nothing.
            if (typifiedTextDate.Type == TypifiedTextDateType.Literal)
            {
                WpfUtil.SetVisibility(true, textBox);
                WpfUtil.SetVisibility(false, datePicker, parameterComboBox, columnComboBox);
                textBox.Text = literalValue;
            }
            else if (typifiedTextDate.Type == TypifiedTextDateType.DateValue)
            {
                WpfUtil.SetVisibility(true, datePicker);
                WpfUtil.SetVisibility(false, textBox, parameterComboBox, columnComboBox);
                datePicker.SelectedDate = dateValue;
            }
            else if (typifiedTextDate.Type == TypifiedTextDateType.Parameter)
            {
                WpfUtil.SetVisibility(true, parameterComboBox);
                WpfUtil.SetVisibility(false, textBox, datePicker, columnComboBox);
                // The handler is detached while Initialize selects the cached parameter, so any
                // SelectionChanged that Initialize raises does not overwrite the cache or raise
                // ValueChanged.
                parameterComboBox.SelectionChanged -= OnParameterSelectionChanged;
                parameterComboBox.Initialize(parameterValue);
                parameterComboBox.SelectionChanged += OnParameterSelectionChanged;
            }
            else if (typifiedTextDate.Type == TypifiedTextDateType.Column)
            {
                WpfUtil.SetVisibility(true, columnComboBox);
                WpfUtil.SetVisibility(false, textBox, datePicker, parameterComboBox);
                RefreshColumns();
            }
        }

        private void RefreshColumns()
        {
            // Detached for the same reason as in the parameter case, while the items are replaced
            // and columnValue is reselected.
            columnComboBox.SelectionChanged -= OnColumnSelectionChanged;
            columnComboBox.SetItemsSource(columnNames, columnValue, false);
            columnComboBox.SelectionChanged += OnColumnSelectionChanged;
        }

        /// <summary>
        /// Requires a loaded value. Validates only the editor of the current kind and returns its
        /// result. When name is null or empty, a localized default name is used; onInvalid is
        /// passed through to the validator.
        /// </summary>
        public bool ValidateValue(string name, Action onInvalid)
        {
            if (typifiedTextDate.Type == TypifiedTextDateType.Literal)
            {
                if (string.IsNullOrEmpty(name))
                    name = StringTable.GetString(1113229119); //i18n

                return DialogHelper.ValidateTextBox(textBox, name, false, onInvalid, false);
            }

            if (typifiedTextDate.Type == TypifiedTextDateType.DateValue)
            {
                if (string.IsNullOrEmpty(name))
                    name = StringTable.GetString(1113229119); //i18n

                return datePicker.Validate(true, onInvalid);
            }

            if (typifiedTextDate.Type == TypifiedTextDateType.Parameter)
            {
                if (string.IsNullOrEmpty(name))
                    name = StringTable.GetString(1113229911); //i18n

                return parameterComboBox.ValidateRequired(name, onInvalid);
            }
            else
            {
                if (string.IsNullOrEmpty(name))
                    name = StringTable.GetString(1113229119); //i18n

                return columnComboBox.ValidateRequired(name, onInvalid);
            }
        }

        public void FocusEditor()
        {
            // With no loaded value, no editor takes focus.
            if (typifiedTextDate == null) return;

            if (typifiedTextDate.Type == TypifiedTextDateType.Literal)
                textBox.Focus();

            else if (typifiedTextDate.Type == TypifiedTextDateType.DateValue)
                datePicker.Focus();

            else if (typifiedTextDate.Type == TypifiedTextDateType.Parameter)
                parameterComboBox.Focus();

            else
                columnComboBox.Focus();
        }

        private readonly ModeSelector modeSelector;
        private readonly ValidatedTextBox textBox;
        private readonly DateValuePicker datePicker;
        private readonly ParameterComboBox parameterComboBox;
        private readonly ColumnComboBox columnComboBox;
        /// <summary>
        /// Backing delegates for the ValueChanged and TypeChanged events; they are null while
        /// nobody subscribes.
        /// </summary>
        private System.EventHandler valueChanged;
        private System.EventHandler typeChanged;

        public string GetParameterName()
        {
            return parameterComboBox.NewParameterName;
        }

        public void SetParameterName(string name)
        {
            parameterComboBox.NewParameterName = name;
        }

        public System.Collections.Generic.IEnumerable<string> GetColumnNames()
        {
            return columnNames;
        }

        public void SetColumnNames(System.Collections.Generic.IEnumerable<string> names)
        {
            // Outside Column mode, the new names are only stored; UpdateVisibility loads them when
            // the mode switches to Column.
            columnNames = names;

            if (typifiedTextDate != null && typifiedTextDate.Type == TypifiedTextDateType.Column)
                RefreshColumns();
        }

        public void SetValueAndColumns(TypifiedTextDate value, MetaDataset dataset)
        {
            // The property is set first, so LoadTypifiedValue has run before LoadColumnNames reads
            // TypifiedTextDate.
            TypifiedTextDate = value;
            LoadColumnNames(dataset);
        }

        public void LoadColumnNames(MetaDataset dataset)
        {
            // A null dataset or value leaves the current column names unchanged. The current
            // column name is passed only in Column mode, and null otherwise.
            if (dataset != null && TypifiedTextDate != null)
            {
                SetColumnNames(MetaDataset.GetKnownColumnNames(dataset,
                    TypifiedTextDate.Type == TypifiedTextDateType.Column ? TypifiedTextDate.Value : null));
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

        /// <summary>
        /// Property change callback: hands the new value, which may be null, to the instance's
        /// LoadTypifiedValue.
        /// </summary>
        private static void OnTypifiedTextDateChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ((TypifiedTextDateEditor) sender).LoadTypifiedValue((TypifiedTextDate) e.NewValue);
        }

        public event EventHandler ValueChanged
        {
            add
            {
                // Lock-free subscribe: this combines the handler with a snapshot of the delegate
                // and swaps it in only if the field still holds that snapshot. If another thread
                // changed the field in between, CompareExchange returns the newer delegate and the
                // loop retries with it.
                var current = valueChanged;
                System.EventHandler previous;

                do
                {
                    previous = current;
                    var combined = (System.EventHandler) System.Delegate.Combine(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref valueChanged, combined, previous);
                } while (current != previous);
            }
            remove
            {
                // The same compare-and-swap loop as add, but removing the handler from the
                // snapshot.
                var current = valueChanged;
                System.EventHandler previous;

                do
                {
                    previous = current;
                    var combined = (System.EventHandler) System.Delegate.Remove(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref valueChanged, combined, previous);
                } while (current != previous);
            }
        }

        /// <summary>
        /// Invokes subscribers with this control as sender; with no subscribers, nothing happens.
        /// </summary>
        protected void RaiseValueChanged(System.EventArgs e)
        {
            if (valueChanged != null)
                valueChanged(this, e);
        }

        public event EventHandler TypeChanged
        {
            add
            {
                // The same lock-free compare-and-swap loops as ValueChanged, applied to the
                // typeChanged delegate.
                var current = typeChanged;
                System.EventHandler previous;

                do
                {
                    previous = current;
                    var combined = (System.EventHandler) System.Delegate.Combine(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref typeChanged, combined, previous);
                } while (current != previous);
            }
            remove
            {
                var current = typeChanged;
                System.EventHandler previous;

                do
                {
                    previous = current;
                    var combined = (System.EventHandler) System.Delegate.Remove(previous, value);
                    current = System.Threading.Interlocked.CompareExchange(ref typeChanged, combined, previous);
                } while (current != previous);
            }
        }

        /// <summary>
        /// Raised only by OnModeChanged, after the value and the visible editor have been updated.
        /// </summary>
        protected void RaiseTypeChanged(System.EventArgs e)
        {
            if (typeChanged != null)
                typeChanged(this, e);
        }
    }
}
