/*
 * A selector of State items that is editable, never allows a null selection, and is refilled by
 * SetStates, which copies the given array into a list.
 */
using System.Collections.Generic;
using System.Linq;
using Morph.CSContracts.ReferenceBooks.Countries;

namespace App.Views
{
    internal sealed class StateSelector : ItemsControlBase<State>
    {
        public StateSelector()
        {
            IsEditable = true;

            NullableSelection = false;

            EmptyItemCaption = StringResources.Get(1620348514);

            Items = new List<ColumnHeader> { new ColumnHeader(string.Empty, StringResources.Get(1620348514)) };
        }

        public void SetStates(State[] states)
        {
            SetItems(Enumerable.ToList(states));
        }
    }
}
