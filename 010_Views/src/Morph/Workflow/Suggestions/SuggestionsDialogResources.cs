using System.Windows;

namespace Morph.Workflow.Suggestions
{
    /// <summary>
    /// The resource strings the suggestions dialog reads from its resources (Resources.rst_...): no resource file
    /// of this tree holds them, so each is the marker made from its key alone ("_" + key), as R's keys are.
    /// </summary>
    internal static class SuggestionsDialogResources
    {
        extension(ResourceDictionary resources)
        {
            public string rst_SuggestionsDialog_ColumnName => "_rst_SuggestionsDialog_ColumnName";

            public string rst_Shared_CountColumnHeader => "_rst_Shared_CountColumnHeader";

            public string rst_SuggestionsDialog_NoInsightsForColumnExplanation1 => "_rst_SuggestionsDialog_NoInsightsForColumnExplanation1";

            public string rst_SuggestionsDialog_NoInsightsForColumnExplanation2 => "_rst_SuggestionsDialog_NoInsightsForColumnExplanation2";

            public string rst_SuggestionsDialog_SelectAColumn => "_rst_SuggestionsDialog_SelectAColumn";
        }
    }
}
