using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.Facets;
using Morph.CSContracts.Filters;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.CSContracts;

/// <summary>
/// A values facet over a small dataset: a grid cell's value selected in it and applied filters the rows and
/// recounts the other fields.
/// </summary>
public class DatasetFacetServiceTests
{
    private static Field Field(string name, params Cell[] cells) => new Field(name, Compression.compressCells(CancellationToken.None, cells));

    [Fact]
    public async Task A_value_selected_in_a_basic_facet_and_applied_keeps_its_rows()
    {
        var dataset = new Dataset(new[]
        {
            Field("City", Cell.NewText("Oslo"), Cell.NewText("Rome"), Cell.NewText("Oslo"), Cell.NewText("Lima")),
            Field("Sales", Cell.NewNumber(1), Cell.NewNumber(-2), Cell.NewNumber(3), Cell.NewNumber(4)),
        });
        using var service = new DatasetFacetService(dataset);
        var city = await service.CreateFilterFacetViewAsync(0);
        var sales = await service.CreateProfilerFacetViewAsync(1);

        service.SelectInBasicViews(0, 2, true);
        Assert.True(city.HasChanges);
        Assert.Equal(4, service.FilteredDataset.Length);

        var filtered = service.ApplyOne(city, null);

        Assert.Equal(new[] { 1m, 3m }, Enumerable.Range(0, filtered.Length).Select(r => ((Cell.Number)filtered.RefCell(1, r)).Item));
        Assert.Equal(new[] { "Oslo" }, city.GetAppliedSelectedCells().Select(c => ((Cell.Text)c).Item));
        var counts = sales.GetDisplayData();
        Assert.Equal((4, 2), (counts.GetTotal(CellCategory.Number_All), counts.GetCurrent(CellCategory.Number_All)));
        Assert.Equal(0, counts.GetCurrent(CellCategory.Number_Negative));
    }

    [Fact]
    public async Task A_profiler_filter_saved_with_the_project_comes_back_as_a_profiler_filter()
    {
        var dataset = new Dataset(new[] { Field("Sales", Cell.NewNumber(1), Cell.NewNumber(-2), Cell.NewText("n/a"), Cell.NewNumber(-4)) });
        using var service = new DatasetFacetService(dataset);
        var sales = await service.CreateProfilerFacetViewAsync(0);
        sales.SetSelectionState(new ProfilerFacetOptions { Numbers = true, NumbersMode = ProfilerFacetOptions.NumberCategory.Negative });
        service.ApplyAll(null);
        var saved = new Filter { ColumnName = "Sales", FacetData = sales.SerializeFacetState(true) }.Save("Filter", true);

        var read = new Filter();
        read.Read(saved, true);
        using var reopened = new DatasetFacetService(dataset);
        var views = await reopened.RestorePersistentSelectionState(new FacetCollectionState(new() { read.FacetData }));
        var filtered = reopened.ApplyAll(null);

        Assert.IsType<ProfilerFacetView>(Assert.Single(views));
        Assert.Equal(new[] { -2m, -4m }, Enumerable.Range(0, filtered.Length).Select(r => ((Cell.Number)filtered.RefCell(0, r)).Item));
    }

    [Fact]
    public void A_profiler_filter_of_text_without_a_text_kind_beside_negative_numbers_becomes_the_step_of_all_text_and_negative_numbers()
    {
        string Condition(ProfilerFacetOptions.TextCategory textMode) =>
            ((Morph.CSContracts.Actions.ExpressionFilterAction)Assert.Single(new FacetToActionsConverter.Profiler("Sales", new ProfilerFacetOptions
            {
                Text = true, TextMode = textMode,
                Numbers = true, NumbersMode = ProfilerFacetOptions.NumberCategory.Negative,
            }).ToActions())).Condition;

        Assert.Equal(Condition(ProfilerFacetOptions.TextCategory.All), Condition(ProfilerFacetOptions.TextCategory.None));
    }

    [Fact]
    public async Task A_thresholds_zone_keeps_the_values_between_its_thresholds_with_the_lower_one_included()
    {
        var dataset = new Dataset(new[] { Field("Sales", Cell.NewNumber(-1), Cell.NewNumber(0), Cell.NewNumber(5), Cell.NewNumber(10), Cell.NewText("n/a")) });
        using var service = new DatasetFacetService(dataset);
        var sales = await service.CreateThresholdsFacetViewAsync(0);
        sales.SetThresholds(ThresholdsMode.LowerInclusiveUpperExclusive, new() { 10, 0 });
        sales.Select(Cell.NewNumber(1), true);

        var filtered = service.ApplyAll(null);

        Assert.Equal(new[] { 0m, 5m }, Enumerable.Range(0, filtered.Length).Select(r => ((Cell.Number)filtered.RefCell(0, r)).Item));
        Assert.Equal(new[] { (0, 1), (2, 2), (0, 1), (0, 1) }, sales.GetLines().Select(l => (l.Count, l.TotalCount)));
    }

    [Fact]
    public async Task The_value_list_shows_a_columns_values_with_counts_and_reads_back_the_row_selected()
    {
        var dataset = new Dataset(new[] { Field("City", Cell.NewText("Oslo"), Cell.NewText("Rome"), Cell.NewText("Oslo"), Cell.NewText("Lima")) });
        using var service = new DatasetFacetService(dataset);
        ListBasedFacetView city = await service.CreateFilterFacetViewAsync(0);
        await city.Sort(FilterSortColumn.Count, SortOrderWithNone.Descending);

        city.Select(new SelectOperation.SingleRow(0, true));

        Assert.Equal(3, city.Length);
        var top = city.GetLine(0);
        Assert.Equal(("Oslo", 2, 2, true), (((Cell.Text)top.Value).Item, top.Count, top.TotalCount, top.Selected));
        Assert.Equal(new[] { "Oslo" }, city.GetAllSelectedCells().Select(c => ((Cell.Text)c).Item));
    }
}
