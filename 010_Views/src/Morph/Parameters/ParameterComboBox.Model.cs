using System.Windows;
using Morph.Controls;
using Morph.CSContracts.Parameters;

namespace Morph.Parameters
{
    /// <summary>
    /// The parts that need the open model: without a ParametersProvider the list holds the model's parameters
    /// (ModelParameterUpdater), and the last item of the list creates a new parameter: picking it never becomes a selection; the previous one is
    /// restored and the add-parameter dialog opens with NewParameterName, NewParameterType and NewParameterValue. A
    /// parameter that the dialog adds is listed and selected.
    /// </summary>
    internal partial class ParameterComboBox
    {
        private const string NewParameterText = "New parameter";

        private int _lastSelectedIndex = -1;

        private MissableListItem<string> _newParameterItem;

        private bool _restoringSelection;

        partial void GetDefaultParametersProvider(ref ParameterEditorBase provider)
        {
            if (provider == null)
            {
                provider = ModelParameterUpdater.GetInstance();
            }
        }

        partial void AddNewParameterItem()
        {
            _newParameterItem = new MissableListItem<string>(NewParameterText, null, null);
            Items.Add(_newParameterItem);
        }

        partial void OnNewParameterItemSelected(ref bool handled)
        {
            if (_restoringSelection)
            {
                handled = true;
                return;
            }
            // The new-parameter item is told by itself, not by its place: while Initialize fills the list the last
            // parameter is the last item until the new-parameter item is added.
            if (base.SelectedItem == null || base.SelectedItem != _newParameterItem || _listedParameters != null)
            {
                _lastSelectedIndex = SelectedIndex;
                return;
            }

            handled = true;
            _restoringSelection = true;
            SelectedIndex = _lastSelectedIndex;
            _restoringSelection = false;

            ParameterBase parameter = AddParameterDialog.ShowAddParameterDialog(NewParameterName, NewParameterType, NewParameterValue,
                GetParametersProvider(), Window.GetWindow(this));
            if (parameter != null)
            {
                Initialize(_parameterType, parameter.Name);
            }
        }
    }
}
