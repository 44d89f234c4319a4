using System.Linq;
using System.Threading;
using Morph.DataServices.Aux;
using Morph.FSContracts;
using Morph.FSContracts.Profiling.Domain;
using Morph.FSContracts.Profiling.Views;
using SelectionMode = Morph.DataServices.Profiling.SelectionMode;
using Xunit;

namespace Morph.Tests.DataServices;

public class ColumnProfilingTests
{
    private static Field CompressedField(Cell[] vocabulary, int[] codes, bool hasNothing, bool exact)
    {
        var compressor = new IntCompressor(codes.Length, vocabulary.Length - 1);
        foreach (int code in codes)
            compressor.Add(code);
        var packed = compressor.FinishCompression(IntCompressorBase.TrimmingMode.Trim);
        var vector = CompressedBitArray.create(packed.Data, packed.BitWidth, packed.Count);
        return new Field("City", new CompressedColumn(vocabulary, vector, hasNothing, exact));
    }

    // 70 packed codes of a vocabulary with an empty entry: the profile counts each entry.
    [Fact]
    public void Counts_the_values_of_a_column()
    {
        Cell[] vocabulary = { Cell.Nothing, Cell.NewText("Oslo"), Cell.NewText("Rome"), Cell.NewText("Lima") };
        var codes = new int[70];
        for (int i = 0; i < codes.Length; i++)
            codes[i] = i % 10 == 0 ? 0 : i % 3 == 0 ? 2 : 1;

        var profile = FieldProfileInfoModule.create(CancellationToken.None, null, CompressedField(vocabulary, codes, hasNothing: true, exact: true));

        Assert.Same(vocabulary, profile.Vocabulary);
        Assert.Equal(new[] { 7, 42, 21, 0 }, profile.TotalCounts);
        Assert.Equal(profile.TotalCounts, profile.UniqueCounts);
        Assert.False(profile.IsOriginalUnique);
        Assert.Null(profile.VocabularyVector);
    }

    // A vocabulary that is not exact is reported in the order its entries first occur.
    [Fact]
    public void Lists_entries_of_an_inexact_vocabulary_in_order_of_first_use()
    {
        Cell[] vocabulary = { Cell.NewNumber(1m), Cell.NewNumber(2m), Cell.NewNumber(3m) };

        var profile = FieldProfileInfoModule.create(CancellationToken.None, null, CompressedField(vocabulary, new[] { 2, 0, 2 }, hasNothing: false, exact: false));

        Assert.Equal(new[] { 1, 0, 2 }, profile.TotalCounts);
        Assert.Equal(new[] { 2, 0 }, profile.VocabularyVector.Value);
        Assert.False(profile.IsOriginalUnique);
    }

    // A view selection (rows in view) narrows the unique counts; the totals stay.
    [Fact]
    public void Counts_only_the_rows_in_view()
    {
        Cell[] vocabulary = { Cell.Nothing, Cell.NewText("x"), Cell.NewText("y") };
        var field = CompressedField(vocabulary, new[] { 1, 2, 2, 1, 2 }, hasNothing: true, exact: true);

        var profile = FieldProfileInfoModule.create(CancellationToken.None, Microsoft.FSharp.Core.FSharpOption<int[]>.Some(new[] { 1, 2, 4 }), field);

        Assert.Equal(new[] { 0, 2, 3 }, profile.TotalCounts);
        Assert.Equal(new[] { 0, 0, 3 }, profile.UniqueCounts);
    }

    [Fact]
    public void Profiles_a_constant_column_as_one_value()
    {
        var profile = FieldProfileInfoModule.create(CancellationToken.None, null, new Field("Flag", new ConstantColumn(4, Cell.NewBoolean(true))));

        Assert.Equal(new[] { Cell.NewBoolean(true) }, profile.Vocabulary);
        Assert.Equal(new[] { 4 }, profile.TotalCounts);
        Assert.False(profile.IsOriginalUnique);
    }

    // The column control of the profile panel finds the view of its column by the field's name.
    [Fact]
    public void The_view_of_a_column_is_found_by_its_field_name()
    {
        var city = CompressedField(new[] { Cell.NewText("Oslo"), Cell.NewText("Rome") }, new[] { 0, 1, 1 }, hasNothing: false, exact: true);
        var view = new ProfileDatasetView(new Dataset(new[] { city }));
        view.CreateProfileFieldView(0, CancellationToken.None);

        Assert.Same(city, view.GetProfileFieldViews().Single(f => f.Field.Name == "City").Field);
    }

    // Values picked in a column view filter the dataset only once applied; the other column's
    // view then counts only the rows left.
    [Fact]
    public void Applying_a_column_selection_filters_the_dataset()
    {
        var city = CompressedField(new[] { Cell.NewText("Oslo"), Cell.NewText("Rome") }, new[] { 0, 1, 1, 0, 1 }, hasNothing: false, exact: true);
        var size = CompressedField(new[] { Cell.NewNumber(1m), Cell.NewNumber(2m) }, new[] { 0, 0, 1, 1, 1 }, hasNothing: false, exact: true);
        var view = new ProfileDatasetView(new Dataset(new[] { city, size }));
        var cities = view.CreateProfileFieldView(0, CancellationToken.None);
        var sizes = view.CreateProfileFieldView(1, CancellationToken.None);

        cities.Select(SelectionMode.NewRow(1, true), CancellationToken.None);
        Assert.True(cities.HasChanges());
        Assert.Equal(5, view.FilteredDataset.Length);

        Assert.True(view.Apply(cities, CancellationToken.None));
        Assert.False(cities.HasChanges());
        Assert.Equal(1, cities.AppliedSelectionCount);
        Assert.Equal(new[] { Cell.NewText("Rome") }, cities.GetAppliedSelectedCells());
        Assert.Equal(3, view.FilteredDataset.Length);
        Assert.Equal(Cell.NewText("Rome"), view.FilteredDataset.RefCell(0, 2));
        SpinWait.SpinUntil(() => sizes.GetLine(0).Count == 1, 5000);
        Assert.Equal(1, sizes.GetLine(0).Count);
        Assert.Equal(2, sizes.GetLine(1).Count);
    }

    // Sorting the profiled dataset by a column orders the rows left by the applied selections.
    [Fact]
    public async System.Threading.Tasks.Task Sorting_the_dataset_orders_the_filtered_rows_by_a_column()
    {
        var city = CompressedField(new[] { Cell.NewText("Oslo"), Cell.NewText("Rome") }, new[] { 0, 1, 1, 0, 1 }, hasNothing: false, exact: true);
        var size = CompressedField(new[] { Cell.NewNumber(5m), Cell.NewNumber(2m), Cell.NewNumber(9m) }, new[] { 0, 1, 2, 2, 0 }, hasNothing: false, exact: true);
        var view = new ProfileDatasetView(new Dataset(new[] { city, size }));
        var cities = view.CreateProfileFieldView(0, CancellationToken.None);
        cities.Select(SelectionMode.NewRow(1, true), CancellationToken.None);
        view.Apply(cities, CancellationToken.None);

        await view.Sort(Microsoft.FSharp.Core.FSharpOption<SortInfo>.Some(new SortInfo(1, SortOrder.Desc)), CancellationToken.None);

        var rows = view.FilteredDataset;
        Assert.Equal(new[] { 9m, 5m, 2m }, Enumerable.Range(0, rows.Length).Select(r => ((Cell.Number)rows.RefCell(1, r)).Item));
    }
}
