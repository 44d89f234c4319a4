/*
 * Edits one parameter value as a string, showing a different input control for each ParameterType:
 * a plain text box, a project picker, a folder-or-file editor or a date picker. All four controls
 * are created once in the constructor and swapped in as Content. The ParameterType and Value
 * dependency properties drive the display through SyncTextBoxFromParameterTypeAndValue. Edits in
 * the active control are written back to Value by SyncParameterValueFromTextBox and announced
 * through ValueChanged. Both properties bind two-way by default, so a binding without an explicit
 * mode carries edits back to its source.
 */
using Morph.CSContracts;
using Morph.CSContracts.Parameters;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Views
{
    internal sealed class ParameterEditor : UserControl
    {
        private TextBox _TextBox;
        private FileDialogs _StandaloneProjectTextBox;
        private DateValuePicker _DateValueTextBox;
        private TextValueEditor _StandaloneFolderOrFileSelector;

        public ParameterEditor()
        {
            // FindResource runs inside the constructor, so the style must be reachable from this
            // control at construction time; FindResource throws when the key is not found.
            _TextBox = new TextBox() { Height = 24, Style = (Style)FindResource("textbox-2-inset") };
            _TextBox.TextChanged += TextBox_TextChanged;
            _StandaloneProjectTextBox = new FileDialogs() { Height = 24, Prompt = "select a project..." };
            _StandaloneProjectTextBox.SetAllowBrowse(false);
            _StandaloneProjectTextBox.TextChanged += _StandaloneProjectTextbox_TextChanged;
            _StandaloneFolderOrFileSelector = new TextValueEditor() { Height = 24 };
            // This editor shares the project box's handler. Every handler only re-reads the
            // control chosen by ParameterType, so whichever one fires, Value comes from the active
            // control.
            _StandaloneFolderOrFileSelector.TextChanged += _StandaloneProjectTextbox_TextChanged;
            _DateValueTextBox = new DateValuePicker() { Height = 24 };
            _DateValueTextBox.SelectedDateChanged += _DateValueTextBox_SelectedDateChanged;
            // With the default metadata (Text and an empty string) this installs the text box as
            // the initial Content.
            SyncTextBoxFromParameterTypeAndValue();
        }

        private void TextBox_TextChanged(object sender, EventArgs e)
        {
            // Both user typing and SyncTextBoxFromParameterTypeAndValue end up here, since a WPF
            // TextBox raises TextChanged for changes made from code too. The round trip stops
            // because setting Value to an equal string does not invoke OnValueChanged.
            SyncParameterValueFromTextBox();
            RaiseValueChanged(e);
        }

        private void _StandaloneProjectTextbox_TextChanged(object sender, EventArgs e)
        {
            SyncParameterValueFromTextBox();
            RaiseValueChanged(e);
        }

        private void _DateValueTextBox_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            SyncParameterValueFromTextBox();
            // Value is updated before ValueChanged is raised, so listeners read the new value.
            RaiseValueChanged(e);
        }

        /// <summary>
        /// Update display value when the parameter type changes.
        /// </summary>
        public static readonly DependencyProperty ParameterTypeProperty =
            DependencyProperty.Register(
                nameof(ParameterType),
                typeof(ParameterType),
                typeof(ParameterEditor),
                new FrameworkPropertyMetadata(ParameterType.Text, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    new PropertyChangedCallback(OnParameterTypeChanged))
            );

        /// <summary>
        /// Backing varible
        /// </summary>
        public ParameterType ParameterType
        {
            get { return (ParameterType)GetValue(ParameterTypeProperty); }
            set { SetValue(ParameterTypeProperty, value); }
        }

        /// <summary>
        /// Update display value when new parameter value is loaded.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(string), typeof(ParameterEditor),
                new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    new PropertyChangedCallback(OnValueChanged))
            );

        /// <summary>
        /// Backing value for this user control.
        /// </summary>
        public string Value
        {
            get { return (string)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// Updates the display value with the new associated parameter.
        /// </summary>
        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ParameterEditor instance = (ParameterEditor)d;
            instance.SyncTextBoxFromParameterTypeAndValue();
        }

        /// <summary>
        /// Updates the display value when the parameter type changes.
        /// </summary>
        private static void OnParameterTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ParameterEditor instance = (ParameterEditor)d;
            instance.SyncTextBoxFromParameterTypeAndValue();
        }

        public event EventHandler ValueChanged;

        protected void RaiseValueChanged(EventArgs e)
        {
            ValueChanged?.Invoke(this, e);
        }

        public bool IsValid()
        {
            // Only dates are checked: every other type counts as valid, and for dates the picker's
            // Validate(true) decides.
            return ParameterType != ParameterType.DateValue || _DateValueTextBox.Validate(true);
        }

        /// <summary>
        /// Save display's input to underlying parameter.
        /// </summary>
        private void SyncParameterValueFromTextBox()
        {
            // Reads only the control matching the current ParameterType, so an event from a
            // control that is not displayed still writes the displayed control's value.
            if (ParameterType == ParameterType.Text)
            {
                this.Value = _TextBox.Text;
            }
            else if (ParameterType == ParameterType.Project)
            {
                this.Value = _StandaloneProjectTextBox.GetProjectPath();
            }
            else if (ParameterType == ParameterType.FolderOrFile)
            {
                this.Value = _StandaloneFolderOrFileSelector.GetText();
            }
            else if (ParameterType == ParameterType.DateValue)
            {
                // Dates are held in Value as the string from Parameter.FormatDateValue and are
                // read back with Parameter.GetDateValue.
                this.Value = Parameter.FormatDateValue(_DateValueTextBox.SelectedDate);
            }
        }

        /// <summary>
        /// Update the display control depending on the parameter type and backing value.
        /// </summary>
        private void SyncTextBoxFromParameterTypeAndValue()
        {
            // A type change swaps Content and reloads that control from the current Value string.
            // For example, switching from Text with a typed word to DateValue passes that word to
            // Parameter.GetDateValue.
            if (ParameterType == ParameterType.Text)
            {
                this.Content = _TextBox;
                _TextBox.Text = this.Value;
            }
            else if (ParameterType == ParameterType.Project)
            {
                this.Content = _StandaloneProjectTextBox;
                _StandaloneProjectTextBox.SetProjectPath(this.Value);
            }
            else if (ParameterType == ParameterType.FolderOrFile)
            {
                this.Content = _StandaloneFolderOrFileSelector;
                _StandaloneFolderOrFileSelector.SetText(this.Value);
            }
            else if (ParameterType == ParameterType.DateValue)
            {
                this.Content = _DateValueTextBox;
                this._DateValueTextBox.SelectedDate = Parameter.GetDateValue(this.Value);
            }
        }

        public Project GetProject()
        {
            // Read from the project picker even when another control is displayed.
            return _StandaloneProjectTextBox.GetProject();
        }

        public void SetProject(Project project)
        {
            _StandaloneProjectTextBox.SetProject(project);
        }
    }
}
