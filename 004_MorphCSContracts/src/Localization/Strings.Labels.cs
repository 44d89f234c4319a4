namespace Morph.CSContracts
{
    public static partial class Strings
    {
        // The resource keys the workspace filter panel (010 Morph.Workflow.Analysis.WorkspaceFiltersPanel) localizes
        // by name (Localize(nameof(...))): the message without a dataset, the text without filters, and the message
        // of a filtered table left without rows. Each is its own key.
        public const string Label_YouMustChooseADataset = nameof(Label_YouMustChooseADataset);
        public const string Label_NoFilters = nameof(Label_NoFilters);
        public const string Label_NoValuesForFilters = nameof(Label_NoValuesForFilters);

        // The key of the filter panel's context menu item that turns the selected filter into steps of the workflow.
        public const string MenuItem_AddAction = nameof(MenuItem_AddAction);
    }
}
