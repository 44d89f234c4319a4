/*
 * Shows one of four inner editors, chosen by the type of the bound Parameter, and writes edits
 * back into that same Parameter object. All four editors are built once in the constructor.
 * Setting the Parameter property or calling WriteParameter switches Content to the matching editor
 * and loads its value. Each editor's change event copies the value back through UpdateParameter
 * before raising TextChanged. A type outside the four leaves Content as it was and the value
 * untouched.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Util;

namespace Views
{
    sealed class ParameterEditor : UserControl
    {
        private TextBox tb;
        private FilePathSelector ttv;
        private NumberBox nb;
        private DatePicker dp;
        private Parameter mParameter;

        public ParameterEditor()
        {
            this.tb = new TextBox
            {
                Height = 23,
                Style = (Style)this.FindResource("InlineTextBox"),
            };
            this.tb.TextChanged += this.tbTextChanged;
            this.ttv = new FilePathSelector
            {
                Height = 23
            };
            // In the designer no project is available, so the file path selector gets null there.
            this.ttv.SetProject(WpfUtil.IsDesignMode() ? null : AppContext.GetProject());
            this.ttv.TextChanged += this.ppTextChanged;
            this.nb = new NumberBox
            {
                Height = 23
            };
            this.nb.TextChanged += this.nbTextChanged;
            this.dp = new DatePicker
            {
                Height = 23
            };
            this.dp.SelectedDateChanged += this.dpSelectedDateChanged;
        }

        /// <summary>
        /// Binds two-way by default; each change of the value, including to null, goes through
        /// ParameterChanged into WriteParameter.
        /// </summary>
        public static readonly DependencyProperty ParameterProperty =
            DependencyProperty.Register(
                "Parameter",
                typeof(Parameter),
                typeof(ParameterEditor),
                new FrameworkPropertyMetadata(
                    null,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    ParameterChanged));

        public Parameter Parameter
        {
            get => (Parameter)this.GetValue(ParameterProperty);
            set => this.SetValue(ParameterProperty, value);
        }

        #region Event handlers

        private void tbTextChanged(object e, EventArgs v)
        {
            this.UpdateParameter();
            this.OnValueChanged(v);
        }

        private void ppTextChanged(object e, EventArgs v)
        {
            this.UpdateParameter();
            this.OnValueChanged(v);
        }

        private void nbTextChanged(object e, EventArgs v)
        {
            this.UpdateParameter();
            this.OnValueChanged(v);
        }

        private void dpSelectedDateChanged(object e, SelectionChangedEventArgs v)
        {
            this.UpdateParameter();
            this.OnValueChanged(v);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Copies the active editor's text into the held Parameter in place and does nothing while
        /// no Parameter is held. A Date value is formatted by Parameter.FormatDateValue from the
        /// picker's selected date, which may be null.
        /// </summary>
        private void UpdateParameter()
        {
            if (this.mParameter != null)
            {
                if (this.mParameter.Type == ParameterType.String)
                    this.mParameter.Value = this.tb.Text;
                else if (this.mParameter.Type == ParameterType.FilePath)
                    this.mParameter.Value = this.ttv.GetPathText();
                else if (this.mParameter.Type == ParameterType.Number)
                    this.mParameter.Value = this.nb.GetNumberText();
                else if (this.mParameter.Type == ParameterType.Date)
                    this.mParameter.Value = Parameter.FormatDateValue(this.dp.SelectedDate);
            }
        }

        /// <summary>
        /// Needs a non-null mParameter, which WriteParameter checks first. Setting the text box's
        /// Text here can fire tbTextChanged, so TextChanged may be raised while loading.
        /// </summary>
        private void LoadEditor()
        {
            if (this.mParameter.Type == ParameterType.String)
            {
                this.Content = this.tb;
                this.tb.Text = this.mParameter.Value;
            }
            else if (this.mParameter.Type == ParameterType.FilePath)
            {
                this.Content = this.ttv;
                this.ttv.SetPathText(this.mParameter.Value);
            }
            else if (this.mParameter.Type == ParameterType.Number)
            {
                this.Content = this.nb;
                this.nb.SetNumberText(this.mParameter.Value);
            }
            else if (this.mParameter.Type == ParameterType.Date)
            {
                this.Content = this.dp;
                this.dp.SelectedDate = Parameter.GetDateValue(this.mParameter);
            }
        }

        /// <summary>
        /// Only Date parameters are checked, through the picker's IsValid(true); every other type
        /// counts as valid. A Parameter must be held.
        /// </summary>
        public bool Validate() => this.mParameter.Type != ParameterType.Date || this.dp.IsValid(true);

        /// <summary>
        /// Refreshes the Parameter from the visible editor before returning it, so the result
        /// matches the screen even if no change event fired.
        /// </summary>
        public Parameter ReadParameter()
        {
            this.UpdateParameter();
            return this.mParameter;
        }

        public void WriteParameter(Parameter parameter)
        {
            this.mParameter = parameter;
            if (this.mParameter != null)
            {
                this.LoadEditor();
                return;
            }
            // A null parameter empties the control.
            this.Content = null;
        }

        #region static

        private static void ParameterChanged(
            DependencyObject e,
            DependencyPropertyChangedEventArgs v)
        {
            ((ParameterEditor)e).WriteParameter((Parameter)v.NewValue);
        }

        #endregion

        #endregion

        #region Events

        public event EventHandler TextChanged;

        protected void OnValueChanged(EventArgs e)
        {
            TextChanged?.Invoke(this, e);
        }

        #endregion        
    }
}
