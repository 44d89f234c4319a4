using Morph.CSContracts.Util;  // For utility functions
using System;   // Basic system types
using System.Collections.Generic;  // For lists
using System.Windows; // WPF core
using System.Windows.Controls;  // WPF controls
using System.Windows.Input;  // Keyboard navigation
using Morph.CSContracts.Parameters;  // Parameter handling

namespace Views
{
    /// <summary>
    /// Shows one editor at a time for a Parameter, chosen by its type. All editors share grid cell
    /// (0,0), and visibility decides which one is shown.
    /// </summary>
    internal sealed class ParameterRow : UserControl  // Editor control
    {
        // Dependency property for binding parameter
        public static readonly DependencyProperty ParameterProperty = DependencyProperty.Register("Parameter", typeof(Parameter), typeof(ParameterRow), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(parameterChanged)));

        private ComboPicker parameterType;  // Type selector
        private TextBox textBox;  // Text input
        private ExpressionTextBox comboBox;  // Formula input
        private FileDialogs dateTimePicker;  // Multi-line input
        private TextValueEditor timePicker;  // Picker input
        private DateValuePicker datePicker;  // Simple date picker
        private Parameter _Parameter;  // Backing field

        // Initializes the editor
        public ParameterRow()
        {
            KeyboardNavigation.SetTabNavigation(this, System.Windows.Input.KeyboardNavigationMode.Local);  // Local tab nav
            Grid grid = new Grid();  // Container grid
            WpfUtil.AddGridColumns(grid, new GridLength(1, GridUnitType.Star), GridLength.Auto);  // Columns for text and button
            this.Content = grid;  // Sets as content

            // Type button
            this.parameterType = new ComboPicker { Width = 24, Height = 24, Margin = new Thickness(0), ToolTip = ResourceStrings.Lookup(1419722037), TabIndex = 100 };
            // These four entries are cleared again straight away, so only the entry added after
            // ClearItems stays in the picker.
            this.parameterType.AddItem(ResourceStrings.Lookup(1419722193));
            this.parameterType.AddItem(ResourceStrings.Lookup(1419656225));
            this.parameterType.AddItem(ResourceStrings.Lookup(1419660765));
            this.parameterType.AddItem(ResourceStrings.Lookup(1419662298));
            // The selected index is cast directly to ParameterType, so picker entries must keep
            // the same order as the enum values.
            this.parameterType.ClearItems();
            this.parameterType.AddItem(ResourceStrings.Lookup(1419722212));
            // The type is applied only when the drop-down closes, not on every change of the
            // highlighted item.
            this.parameterType.DropDownClosed += parameterType_SelectionChanged;  // Handles selection
            WpfUtil.AddToGrid(this.parameterType, grid, 1, 0);  // Adds to grid

            // Text box
            this.textBox = new System.Windows.Controls.TextBox { Height = 24, Style = (Style)this.FindResource("eStyleForTextBox"), TabIndex = 0 };  // Basic style
            this.textBox.TextChanged += textBox_TextChanged;  // Updates on text change
            WpfUtil.AddToGrid(this.textBox, grid, 0, 0);  // Adds to grid

            // Formula box
            this.comboBox = new ExpressionTextBox { Height = 24, Context = ExpressionContext.EditParameters, TabIndex = 0 };  // With context
            this.comboBox.ExpressionChanged += comboBox_SelectionChanged;  // Handles selection
            WpfUtil.AddToGrid(this.comboBox, grid, 0, 0);  // Adds to grid

            // Multi-line input
            this.dateTimePicker = new FileDialogs { Height = 24 };  // Height set
            // In the designer no app services are used, so null is passed instead.
            this.dateTimePicker.ShowMonthYearPicker(!WpfUtil.IsDesignMode() ? AppServices.GetDefault() : null);  // Shows pickers
            this.dateTimePicker.TabIndex = 0;  // Tab order
            this.dateTimePicker.Watermark = ResourceStrings.Lookup(1419722235);  // Placeholder
            this.dateTimePicker.ShowTodayButton(false);  // Hides today button
            this.dateTimePicker.TextChanged += dateTimePicker_TextChanged;  // Updates on text change
            WpfUtil.AddToGrid(this.dateTimePicker, grid, 0, 0);  // Adds to grid

            // Picker input
            this.timePicker = new TextValueEditor { Height = 24, Margin = new Thickness(0), TabIndex = 0 };  // Height set
            this.timePicker.TextChanged += timePicker_TextChanged;  // Updates on text change
            WpfUtil.AddToGrid(this.timePicker, grid, 0, 0);  // Adds to grid

            // Date picker
            this.datePicker = new DateValuePicker { Height = 24, TabIndex = 0 };  // Height set
            this.datePicker.SelectedDateChanged += datePicker_SelectedDateChanged;  // Updates on selection
            WpfUtil.AddToGrid(this.datePicker, grid, 0, 0);  // Adds to grid
        }

        // Handles parameter type selection change
        private void parameterType_SelectionChanged(object sender, EventArgs e)
        {
            // The cast ties the picker index to the enum order; an out-of-range index gives a
            // ParameterType value that no branch handles.
            if (this._Parameter == null)
            {
                return;
            }
            this._Parameter.Type = (ParameterType)this.parameterType.SelectedIndex;  // Updates type
            switchTypeEditor();  // Switches UI
            this.OnTypeChanged(EventArgs.Empty);  // Notifies change
        }

        // Handles text box updates
        private void textBox_TextChanged(object sender, EventArgs e)
        {
            // Each editor saves into the parameter first and then raises ValueChanged, so
            // listeners always read the updated value.
            saveEditorValueToParameter();  // Saves to parameter
            this.OnValueChanged(e);  // Notifies change
        }

        // Handles formula box updates
        private void comboBox_SelectionChanged(object sender, EventArgs e)
        {
            saveEditorValueToParameter();  // Saves to parameter
            this.OnValueChanged(e);  // Notifies change
        }

        // Handles multi-line input updates
        private void dateTimePicker_TextChanged(object sender, EventArgs e)
        {
            saveEditorValueToParameter();  // Saves to parameter
            this.OnValueChanged(e);  // Notifies change
        }

        // Handles picker input updates
        private void timePicker_TextChanged(object sender, EventArgs e)
        {
            saveEditorValueToParameter();  // Saves to parameter
            this.OnValueChanged(e);  // Notifies change
        }

        // Handles date picker updates
        private void datePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            saveEditorValueToParameter();  // Saves to parameter
            this.OnValueChanged(e);  // Notifies change
        }

        // Saves editor value to parameter
        private void saveEditorValueToParameter()
        {
            // A null parameter happens after setParameter(null), and edits are ignored then.
            if (this._Parameter != null)
            {
                // Types outside these five branches leave Value unchanged.
                if (this._Parameter.Type == ParameterType.StaticText)  // Static
                {
                    this._Parameter.Value = this.textBox.Text;
                }
                else if (this._Parameter.Type == ParameterType.MultiLineTextbox)  // Multi-line
                {
                    this._Parameter.Value = this.dateTimePicker.getValue();
                }
                else if (this._Parameter.Type == ParameterType.ComboBox)  // Combo
                {
                    this._Parameter.Value = this.timePicker.Get();
                }
                else if (this._Parameter.Type == ParameterType.EnumerableList)  // Date
                {
                    // EnumerableList is edited with the date picker, and its value is stored as
                    // formatted date text.
                    this._Parameter.Value = Parameter.FormatDateValue(this.datePicker.SelectedDate);
                }
                else if (this._Parameter.Type == ParameterType.Formula)  // Formula
                {
                    this._Parameter.Value = this.comboBox.Expression;
                }
            }
        }

        // Switches UI based on parameter type
        private void switchTypeEditor()
        {
            // Dereferences _Parameter with no null check. Callers reach it only with a parameter
            // set, or by a type pick that assumes one.
            if (this._Parameter.Type == ParameterType.StaticText)  // Static
            {
                WpfUtil.SetVisibility(true, this.textBox);  // Shows text box
                WpfUtil.SetVisibility(false, this.comboBox, this.dateTimePicker, this.timePicker, this.datePicker);  // Hides others
                // Assigning Text raises TextChanged, which writes the same value straight back to
                // the parameter.
                this.textBox.Text = this._Parameter.Value;
            }
            else if (this._Parameter.Type == ParameterType.MultiLineTextbox)  // Multi-line
            {
                WpfUtil.SetVisibility(true, this.dateTimePicker);  // Shows multi-line input
                WpfUtil.SetVisibility(false, this.textBox, this.timePicker, this.comboBox, this.datePicker);  // Hides others
                this.dateTimePicker.setValue(this._Parameter.Value);
            }
            else if (this._Parameter.Type == ParameterType.ComboBox)  // Combo
            {
                WpfUtil.SetVisibility(true, this.timePicker);  // Shows picker input
                WpfUtil.SetVisibility(false, this.textBox, this.dateTimePicker, this.comboBox, this.datePicker);  // Hides others
                this.timePicker.Set(this._Parameter.Value);
            }
            else if (this._Parameter.Type == ParameterType.EnumerableList)  // Date
            {
                WpfUtil.SetVisibility(true, this.datePicker);  // Shows date
                WpfUtil.SetVisibility(false, this.textBox, this.comboBox, this.dateTimePicker, this.timePicker);  // Hides others
                this.datePicker.SelectedDate = Parameter.GetDateValue(this._Parameter);
            }
            else if (this._Parameter.Type == ParameterType.Formula)  // Formula
            {
                WpfUtil.SetVisibility(true, this.comboBox);  // Shows formula box
                WpfUtil.SetVisibility(false, this.textBox, this.dateTimePicker, this.timePicker, this.datePicker);  // Hides others
                this.comboBox.Expression = this._Parameter.Value;
            }
        }

        // Gets expression parameters
        public IEnumerable<Parameter> getEnumParameters()
        {
            return this.comboBox.GetParameters();  // Passes to formula box
        }

        // Sets expression parameters
        public void setEnumParameters(IEnumerable<Parameter> value)
        {
            this.comboBox.SetParameters(value);  // Passes to formula box
        }

        // Validates date picker
        public bool isPickedDateValid()
        {
            // Only the date editor is checked. Every other type counts as valid.
            return this._Parameter.Type != ParameterType.EnumerableList || this.datePicker.IsValid(true);  // Checks if valid date
        }

        // Callback for parameter changes
        private static void parameterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ParameterRow)d).setParameter((Parameter)e.NewValue);
        }

        // Gets or sets the parameter
        public Parameter Parameter
        {
            get { return (Parameter)this.GetValue(ParameterProperty); }
            set { this.SetValue(ParameterProperty, value); }
        }

        // Gets the current parameter
        public Parameter getParameter()
        {
            // Reads the type from the picker again before saving, so the returned parameter
            // matches what the picker shows.
            this._Parameter.Type = (ParameterType)this.parameterType.SelectedIndex;  // Sets type
            saveEditorValueToParameter();  // Saves value
            return this._Parameter;  // Returns
        }

        // Sets the parameter
        public void setParameter(Parameter value)
        {
            this._Parameter = value;  // Stores
            if (this._Parameter != null)
            {
                // Setting the index programmatically does not raise DropDownClosed, so
                // switchTypeEditor is called directly.
                this.parameterType.SelectedIndex = (int)this._Parameter.Type;  // Sets type
                switchTypeEditor();  // Switches UI
            }
            else
            {
                this.parameterType.SelectedIndex = 0;  // Default to static
                // Every editor, including the picker input (timePicker), is hidden.
                WpfUtil.SetVisibility(false, this.textBox, this.comboBox, this.dateTimePicker, this.timePicker, this.datePicker);  // Hides all
            }
        }

        // Notifies when the value changes
        public event EventHandler ValueChanged;

        // Notifies when parameter type changes
        public event EventHandler TypeChanged;

        // Fires value change event
        protected void OnValueChanged(EventArgs e)
        {
            // A local copy keeps the null check and the call on the same delegate if handlers
            // change in between.
            EventHandler changedHandler = this.ValueChanged;
            if (changedHandler != null)
            {
                changedHandler(this, e);
            }
        }

        // Fires parameter type change event
        protected void OnTypeChanged(EventArgs e)
        {
            EventHandler typeChangedHandler = this.TypeChanged;
            if (typeChangedHandler != null)
            {
                typeChangedHandler(this, e);
            }
        }
    }
}
