namespace Views {
    
    
    /// <summary>
    /// Column selector with filtering and sorting allowed.
    /// </summary>
    internal sealed class FilterSortColumnSelector : ColumnSelector {
        
        /// <summary>
        /// Enables both filtering and sorting on the base column selector when constructed.
        /// </summary>
        public FilterSortColumnSelector() {
            AllowFilter = true;
            AllowSort = true;
        }
    }
}
