internal static class ColumnWidthConfiguration {
    /// <summary>
    /// Saved widths are applied by position; extra saved values beyond the grid's columns are
    /// ignored, and a zero or negative width falls back to 100.
    /// </summary>
    public static void ApplyColumnWidths(Views.GridHost grid, Morph.CSContracts.Configuration.IntListConfiguration configuration) {
        if (Morph.CSContracts.Util.CollectionUtil.IsListNullOrEmpty(configuration.Values)) {
            return;
        }
        for (int i = 0; i < configuration.Values.Count; i++) {
            if (i > grid.Columns.Count - 1) {
                break;
            }
            if (configuration.Values[i] <= 0) {
                grid.Columns[i].Width = 100d;
            } else {
                grid.Columns[i].Width = configuration.Values[i];
            }
        }
    }
    /// <summary>
    /// An empty grid leaves the saved widths untouched rather than clearing them. Widths are
    /// truncated to whole units.
    /// </summary>
    public static void SaveColumnWidths(Views.GridHost grid, Morph.CSContracts.Configuration.IntListConfiguration configuration) {
        if (grid.Columns.Count == 0) {
            return;
        }
        configuration.Values.Clear();
        for (int i = 0; i < grid.Columns.Count; i++) {
            configuration.Values.Add((int)grid.Columns[i].Width);
        }
    }
}
