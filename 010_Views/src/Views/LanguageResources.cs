namespace Views
{
    /// <summary>
    /// Labels of the chart series list (a resource class the tree does not hold; each label is read off its name), and
    /// the name the Excel recalculate command editor records its check box's change under: the command's property, as
    /// undo sets it back by that name.
    /// </summary>
    internal static class LanguageResources
    {
        public const string Add = "Add";
        public const string ChartSeriesListUserControl_Remove = "Remove";
        public const string ChartSeriesListUserControl_ClickToAdd = "Click to add a series";
        public const string CommandRecalculateWorkbook_RebuildAllRelationships = nameof(Morph.CSContracts.Commands.ExcelCommandRecalculateWorkbook.RebuildingAllRelationships);
    }
}
