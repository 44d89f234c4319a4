using System.Linq;
using Morph.CSContracts.Parameters;

namespace Morph.Parameters
{
    /// <summary>
    /// The parameter combo box as the launcher's job parameter editors use it (App.Controls.JobParameterEditor): it lists
    /// the parameters of a given collection (the writeable parameters of a project's start module, no open model at
    /// hand), with no item that creates a parameter, and gives the selected one as a ParameterComboBoxItem.
    /// </summary>
    internal partial class ParameterComboBox
    {
        private ParameterCollection _listedParameters;

        /// <summary>
        /// Lists the names of the given parameters and selects the given name (listed as not found when no parameter has it).
        /// </summary>
        public void Initialize(ParameterCollection parameters, string selectedName)
        {
            _listedParameters = parameters;
            base.Initialize(parameters.Select(p => p.Name), selectedName);
        }

        /// <summary>
        /// Empties the list; this box has no columns to clear (clearColumns is the column switch of the multi-column
        /// combo box that the launcher's version of the box was made on).
        /// </summary>
        public void Clear(bool clearColumns)
        {
            _listedParameters = null;
            Clear();
        }

        /// <summary>
        /// The selected parameter of the listed ones: null when nothing is selected or the selected name is not found.
        /// </summary>
        public new ParameterComboBoxItem SelectedItem
        {
            get
            {
                ParameterBase parameter = _listedParameters?.FindByName(SelectedValue);
                return parameter == null ? null : new ParameterComboBoxItem(parameter);
            }
        }
    }
}
