/*
 * Sets up a filterable combo box of State items with one column and no column header. The same
 * resource string names both the display property and that column's property, so the closed box
 * shows the same value as the list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using Morph.CSContracts.ReferenceBooks.Countries;
using Morph.Controls;

namespace Views
{
    /// <summary>
    /// Combo box for selecting a state.
    /// </summary>
    internal sealed class StateComboBox : MultiColumnComboBox<State>
    {
        public StateComboBox()
            : base()
        {
            AllowFilter = true;
            ShowColumnHeaders = false;
            DisplayValuePropertyName = ResourceStrings.GetString(-1197617730);
            var columns = new List<ColumnSpec>() { new ColumnSpec(string.Empty, ResourceStrings.GetString(-1197617730)), };
            SetColumns(columns);
        }

        public void SetStates(State[] states)
        {
            // The states argument must not be null, because ToList throws on a null source.
            Initialize(states.ToList(), null, null, 0);
        }
    }
}
