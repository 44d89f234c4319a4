namespace Views {

    /// <summary>
    /// Field selector with filtering and sorting turned on.
    /// </summary>
    internal sealed class FilterableFieldSelector : Morph.Controls.NameSelector.NameSelector {

        public FilterableFieldSelector() {
            AllowFilter = true;
            AllowSort = true;
        }
    }
}
