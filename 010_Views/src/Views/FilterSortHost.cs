namespace Views
{
    /// <summary>
    /// A combo box with filtering and sorting switched on from the start.
    /// </summary>
    internal sealed class FilterSortHost : MissableItemComboBox
    {
        public FilterSortHost() { AllowFilter = true; AllowSort = true; }

        /// <summary>Lists the names and selects the given one (the column chooser of the filter profile window).</summary>
        public void UpdateItemSource(System.Collections.Generic.IEnumerable<string> names, string selected) => LoadItemsFromStrings(names, selected, false);

        /// <summary>Empties the list, with nothing selected.</summary>
        public void ClearItemSource() => LoadItemsFromStrings(null, null, false);
    }
}
