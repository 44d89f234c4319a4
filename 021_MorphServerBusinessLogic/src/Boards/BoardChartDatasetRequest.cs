/*
 * Holds the read-only inputs for loading one board chart's dataset. The constructor checks them,
 * so every instance has a non-empty file path and chart name.
 */
using Morph.CSContracts.Util;

namespace Morph.Server.BusinessLogic.Boards;

public class BoardChartDatasetRequest
{
    public string DsetFilePath { get; }

    public bool UseCustomAnalysisView { get; }

    public string CustomAnalysisView { get; }

    public string ChartName { get; }

    public BoardChartDatasetRequest(string dsetFilePath,
        bool useCustomAnalysisView,
        string customAnalysisView,
        string chartName)
    {
        StringUtil.EnsureNonEmptyStringArgument(dsetFilePath, nameof(dsetFilePath));
        // The custom view is checked only when the flag is set. Otherwise any value, even null or
        // empty, is stored as given.
        if (useCustomAnalysisView)
        {
            StringUtil.EnsureNonEmptyStringArgument(customAnalysisView, nameof(customAnalysisView));
        }

        StringUtil.EnsureNonEmptyStringArgument(chartName, nameof(chartName));
        DsetFilePath = dsetFilePath;
        UseCustomAnalysisView = useCustomAnalysisView;
        CustomAnalysisView = customAnalysisView;
        ChartName = chartName;
    }
}
