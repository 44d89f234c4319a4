using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Morph.CSContracts;

namespace Morph.Parameters
{
    /// <summary>
    /// Edits a column selector parameter: column names typed in, or picked from the columns of the dataset it is made
    /// with (none when it is made without one, as the launcher does, which has no dataset at hand).
    /// </summary>
    internal class ColumnSelectorParameterValueControl : App.Controls.ParameterValueControl
    {
        private readonly ComboBox _cboValue;

        public ColumnSelectorParameterValueControl(MetaDataset metaDataset)
        {
            _cboValue = new ComboBox { Height = 24, IsEditable = true };
            if (metaDataset != null)
            {
                _cboValue.ItemsSource = MetaDataset.GetKnownColumnNames(metaDataset);
            }
            _cboValue.AddHandler(TextBoxBase.TextChangedEvent, new TextChangedEventHandler(cboValue_TextChanged));
            Content = _cboValue;
        }

        private void cboValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            OnValueChanged(e);
        }

        public override string Value
        {
            get { return _cboValue.Text; }
            set { _cboValue.Text = value; }
        }
    }
}
