namespace Views
{
    /// <summary>
    /// Labels of the chart series list and the Excel recalculate command editor (a resource class the tree does not
    /// hold; each label is read off its name).
    /// </summary>
    internal static class LanguageResources
    {
        public const string Add = "Add";
        public const string ChartSeriesListUserControl_Remove = "Remove";
        public const string ChartSeriesListUserControl_ClickToAdd = "Click to add a series";
        public const string CommandRecalculateWorkbook_RebuildAllRelationships = "Rebuild all relationships";
    }
}
