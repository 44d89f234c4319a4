/*
 * Offers a filterable drop-down of State items, shown in one column without a header and bound to
 * their Name, which is also the displayed value. SetItems copies the given array into a list and
 * passes it to Initialize.
 */
using System.Collections.Generic;
using System.Linq;
using Morph.Controls;
using Morph.CSContracts.ReferenceBooks.Countries;

namespace Views
{
    internal sealed class UsStates : MultiColumnComboBox<State>
    {
        public UsStates()
        {
            AllowFilter = true;
            ShowColumnHeaders = false;
            DisplayValuePropertyName = "Name";
            List<ColumnSpec> columns =
            [
                new(string.Empty, "Name"),
            ];
            SetColumns(columns);
        }

        /// <summary>
        /// Fills the combobox with the states
        /// </summary>
        /// <param name="states"></param>
        public void SetItems(State[] states)
        {
            Initialize(states.ToList(), null, null, 0);
        }

    }
}
