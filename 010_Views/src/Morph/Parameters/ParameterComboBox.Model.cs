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
            Items.Add(new MissableListItem<string>(NewParameterText, null, null));
        }

        partial void OnNewParameterItemSelected(ref bool handled)
        {
            if (_restoringSelection)
            {
                handled = true;
                return;
            }
            if (SelectedIndex < 0 || SelectedIndex != Items.Count - 1 || _listedParameters != null)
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
