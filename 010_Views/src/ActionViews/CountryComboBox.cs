/*
 * A filterable single-column combo box, without column headers, that lists Country items by their
 * EnglishNameFormatted property. SetCountries copies the given array into a new list before
 * initializing.
 */
using Morph.CSContracts.ReferenceBooks.Countries;
using System.Collections.Generic;

namespace ActionViews
{
    internal sealed class CountryComboBox : Morph.Controls.MultiColumnComboBox<Country>
    {
        public CountryComboBox()
        {
            AllowFilter = true;
            ShowColumnHeaders = false;
            DisplayValuePropertyName = "EnglishNameFormatted";

            SetColumns([
                new ColumnSpec(string.Empty, "EnglishNameFormatted")
                ]);
        }

        public void SetCountries(Country[] values)
        {
            Initialize(new List<Country>(values));
        }
    }
}
