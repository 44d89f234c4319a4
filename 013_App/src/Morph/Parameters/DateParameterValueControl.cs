/*
 * Edits a date parameter through a DatePickerEx, exposing the picked date as the string Value and
 * forwarding each SelectedDateChanged of the picker as ValueChanged.
 */
using System.Windows.Controls;
using Morph.Controls.DateTimeControls;
using Morph.CSContracts.Parameters;

namespace Morph.Parameters
{
    /// <summary>
    /// Управляет редактированием значения соответствующего примитива.
    /// </summary>
    internal class DateParameterValueControl : App.Controls.ParameterValueControl
    {
        #region Fields

        private DatePickerEx _dteValue;

        #endregion // Fields

        #region Constructors

        public DateParameterValueControl()
        {
            _dteValue = new DatePickerEx() {Height = 24};
            _dteValue.SelectedDateChanged += new System.EventHandler<System.Windows.Controls.SelectionChangedEventArgs>(dteValue_SelectedDateChanged);
            Content = _dteValue;
        }

        #endregion // Constructors

        #region Public Methods

        /// <summary>
        /// Validation is left entirely to the date picker; beforeMessageCallback is passed through
        /// unchanged together with true.
        /// </summary>
        public override bool Validate(System.Action beforeMessageCallback = null)
        {
            return _dteValue.Validate(true, beforeMessageCallback);
        }

        #endregion // Public Methods

        #region Properties

        /// <summary>
        /// Значение параметра.
        /// </summary>
        public override string Value
        {
            // Value converts in both directions through DateParameter: reading formats
            // SelectedDate into a string, and writing parses the string back into SelectedDate.
            get { return DateParameter.FormatDateValue(_dteValue.SelectedDate); }
            set { _dteValue.SelectedDate = DateParameter.GetDateValue(value); }
        }

        #endregion // Properties

        #region EventHandlers

        private void dteValue_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            OnValueChanged(e);
        }

        #endregion // EventHandlers

    }
}
