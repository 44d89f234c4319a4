using Morph.CSContracts;
using Morph.CSContracts.Analysis;
using Morph.FSContracts;

/// <summary>
/// The analysis page of the analysis window (Views.FiltersEditor): the charts and cross tables of the
/// window's analysis view, calculated over the loaded dataset as the window's filters leave it.
/// </summary>
internal sealed class AnalysisPage : Views.AnalysisWorkspaceView
{
    private readonly MetaDataset metaDataset = MetaDataset.Empty();
    private IDataset filteredDataset;
    private AnalysisView analysisView;

    protected override AnalysisView AnalysisView => analysisView;

    protected override MetaDataset MetaDataset => metaDataset;

    protected override IDataset FilteredDataset => filteredDataset;

    /// <summary>
    /// The dataset the window loaded; the filters start from all of its rows.
    /// </summary>
    public void InitializeDataset(Dataset dataset)
    {
        metaDataset.Dataset = dataset;
        UpdateDataset(dataset);
    }

    /// <summary>
    /// The rows the filters leave: every object is calculated again over them.
    /// </summary>
    public async void UpdateDataset(IDataset dataset)
    {
        filteredDataset = dataset;
        await UpdateControlsAsync();
    }

    /// <summary>
    /// Shows the objects of the window's analysis view and calculates them.
    /// </summary>
    public async void RefreshStatistics(AnalysisView view)
    {
        analysisView = view;
        AttachTabControl();
        await UpdateControlsAsync();
    }
}
