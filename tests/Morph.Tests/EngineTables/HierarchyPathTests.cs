using System;
using System.Linq;
using System.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.Engine;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.EngineTables;

/// <summary>
/// The hierarchy path runner (HierarchyPathBuilder), called as the dispatch calls it: each row gets
/// the path from its root down to itself, joined with the runner's separator.
/// </summary>
public class HierarchyPathTests
{
    // The separator is a hidden string; the runner reads it through the accessor.
    private static readonly string Sep = StringLookup.LookupString(-1667721192);

    private static ColumnBase Compressed(Cell[] cells) => Compression.compressCells(CancellationToken.None, cells);

    private static EvaluationContext NewContext() => new EvaluationContext(null, null, CancellationToken.None, null, "test");

    private static HierarchyPathAction NewAction(Cell[] ids, Cell[] parents, Cell[] labels)
    {
        var action = new HierarchyPathAction { PrimaryKeyColumnName = "Id", ParentKeyColumnName = "Parent", LabelsColumnName = "Label" };
        action.FirstInput = new ActionMetaDataset(null)
        {
            Dataset = new Dataset(new[]
            {
                new Field("Id", Compressed(ids)),
                new Field("Parent", Compressed(parents)),
                new Field("Label", Compressed(labels)),
            })
        };
        return action;
    }

    private static Cell[] T(params string[] texts) => texts.Select(t => t == null ? Cell.Nothing : Cell.NewText(t)).ToArray();

    private static Cell[] PathColumn(Field[] fields)
    {
        var dataset = new Dataset(fields);
        var path = fields[fields.Length - 1];
        return Enumerable.Range(0, dataset.Length).Select(i => path[i]).ToArray();
    }

    [Fact]
    public void Labels_paths_run_from_the_root_to_the_row()
    {
        var action = NewAction(T("1", "2", "3"), T(null, "1", "2"), T("top", "mid", "leaf"));

        var result = HierarchyPathBuilder.BuildHierarchyColumn(NewContext(), action);

        Assert.Equal(4, result.Fields.Length);
        Assert.Equal(T("top", "top" + Sep + "mid", "top" + Sep + "mid" + Sep + "leaf"), PathColumn(result.Fields));
    }

    [Fact]
    public void Primary_key_paths_use_the_keys_and_reverse_on_request()
    {
        var action = NewAction(T("1", "2", "3"), T(null, "1", "1"), T("top", "mid", "leaf"));
        action.PathType = HierarchyPathType.PrimaryKeys;
        action.ReversePaths = true;

        var result = HierarchyPathBuilder.BuildHierarchyColumn(NewContext(), action);

        Assert.Equal(T("1", "2" + Sep + "1", "3" + Sep + "1"), PathColumn(result.Fields));
    }

    [Fact]
    public void An_ancestor_and_a_descendant_may_share_a_label()
    {
        var action = NewAction(T("1", "2", "3"), T(null, "1", "2"), T("Sales", "Europe", "Sales"));

        var result = HierarchyPathBuilder.BuildHierarchyColumn(NewContext(), action);

        Assert.Equal(T("Sales", "Sales" + Sep + "Europe", "Sales" + Sep + "Europe" + Sep + "Sales"), PathColumn(result.Fields));
    }

    [Fact]
    public void A_parent_cycle_fails_instead_of_looping()
    {
        var action = NewAction(T("1", "2"), T("2", "1"), T("a", "b"));

        Assert.ThrowsAny<Exception>(() => HierarchyPathBuilder.BuildHierarchyColumn(NewContext(), action));
    }

    [Fact]
    public void A_parent_key_that_matches_no_row_fails()
    {
        var action = NewAction(T("1", "2"), T(null, "9"), T("a", "b"));

        Assert.ThrowsAny<Exception>(() => HierarchyPathBuilder.BuildHierarchyColumn(NewContext(), action));
    }
}
