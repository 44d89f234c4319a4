namespace Views
{
    /// <summary>
    /// A combo box with filtering and sorting switched on from the start.
    /// </summary>
    internal sealed class FilterSortHost : MissableItemComboBox
    {
        public FilterSortHost() { AllowFilter = true; AllowSort = true; }
    }
}
