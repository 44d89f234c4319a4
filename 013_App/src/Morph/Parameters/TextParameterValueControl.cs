/*
 * Edits a plain text parameter in a single-line TextBox, with Value mapped directly to its Text
 * and every text change raised as ValueChanged.
 */
using System.Windows.Controls;
using Morph.CSContracts.Parameters;

namespace Morph.Parameters
{
    /// <summary>
    /// Управляет редактированием значения соответствующего примитива.
    /// </summary>
    internal class TextParameterValueControl : App.Controls.ParameterValueControl
    {
        #region Fields

        private TextBox _txtValue;

        #endregion // Fields

        #region Constructors

        public TextParameterValueControl()
        {
            // FindResource throws if 'MorphSingleLineTextBoxStyle' cannot be resolved from this
            // control at construction.
            _txtValue = new TextBox() { Height = 24, Style = (System.Windows.Style)FindResource("MorphSingleLineTextBoxStyle") };
            _txtValue.TextChanged += new System.Windows.Controls.TextChangedEventHandler(txtValue_TextChanged);
            Content = _txtValue;
        }

        #endregion // Constructors

        #region EventHandlers

        void txtValue_TextChanged(object sender, System.EventArgs e)
        {
            OnValueChanged(e);
        }

        #endregion // EventHandlers

        #region Properties

        /// <summary>
        /// Значение параметра.
        /// </summary>
        public override string Value
        {
            get { return _txtValue.Text; }
            // Setting Value changes Text, so when the text actually differs it raises ValueChanged
            // just like a user edit.
            set { _txtValue.Text = value; }
        }

        #endregion // Properties
    }
}
