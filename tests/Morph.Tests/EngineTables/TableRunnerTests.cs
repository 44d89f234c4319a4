using System.Linq;
using System.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.Engine;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.EngineTables;

/// <summary>
/// The column, table, filter and text runners of the engine, called as the dispatch calls them, on
/// one small table.
/// </summary>
public class TableRunnerTests
{
    private static Dataset NewInput() => new Dataset(new[]
    {
        new Field("Region", Compressed(new[] { Cell.NewText("a"), Cell.NewText("b"), Cell.NewText("a") })),
        new Field("Name", Compressed(new[] { Cell.NewText(" x\ty "), Cell.NewText("<b>y</b>"), Cell.NewText("z <i") })),
        new Field("Amount", Compressed(new[] { Cell.NewNumber(1m), Cell.NewNumber(3m), Cell.NewNumber(2m) })),
        new Field("Empty", Compressed(new[] { Cell.Nothing, Cell.Nothing, Cell.Nothing })),
    });

    // The engine holds compressed columns; the runners take no other kind.
    private static ColumnBase Compressed(Cell[] cells) => Compression.compressCells(CancellationToken.None, cells);

    private static EvaluationContext NewContext() => new EvaluationContext(null, null, CancellationToken.None, null, "test");

    private static T WithInput<T>(T action) where T : ActionBase
    {
        action.FirstInput = new ActionMetaDataset(null) { Dataset = NewInput() };
        return action;
    }

    private static Cell[] Column(Field[] fields, string name)
    {
        var result = new Dataset(fields);
        var field = result.GetField(name);
        return Enumerable.Range(0, result.Length).Select(i => field[i]).ToArray();
    }

    [Fact]
    public void Sort_orders_the_rows_by_the_listed_column()
    {
        var action = WithInput(new SortAction(new SortColumnCollection(new[] { new SortColumn("Amount", SortOrder.Descending) })));

        var fields = SortActionMapper.ExecuteSortAction(NewContext(), action);

        Assert.Equal(new[] { Cell.NewNumber(3m), Cell.NewNumber(2m), Cell.NewNumber(1m) }, Column(fields, "Amount"));
        Assert.Equal(new[] { Cell.NewText("b"), Cell.NewText("a"), Cell.NewText("a") }, Column(fields, "Region"));
    }

    // Keep min/max reads its count through the module's parameters.
    [Fact]
    public void Keep_max_inside_groups_keeps_the_largest_value_of_each_group()
    {
        var action = WithInput(new FilterMinMaxAction { ColumnName = "Amount", ProcessInsideGroups = true });
        action.GroupColumns.Add("Region");
        var context = new EvaluationContext(new Model(new Project().StartModule), null, CancellationToken.None, null, "test");

        var fields = MinMaxFilter.ApplyMinMaxFilter(context, action);

        Assert.Equal(new[] { Cell.NewNumber(2m), Cell.NewNumber(3m) }, Column(fields, "Amount"));
    }

    [Fact]
    public void Column_runners_move_a_column_and_drop_the_empty_one()
    {
        var reorder = WithInput(new ReorderColumnsAction(new ColumnPositionRuleCollection(new[]
        {
            new ColumnPositionRule(ColumnPosition.Leftmost, "Amount", null),
            new ColumnPositionRule(ColumnPosition.AfterColumn, "Region", "Name"),
        })));
        var removeEmpty = WithInput(new RemoveEmptyColumnsAction { Mode = RemoveEmptyColumnsMode.Empty });

        var reordered = ColumnReorder.ReorderColumns(reorder);
        var kept = EmptyColumnChecks.FilterEmptyColumns(NewContext(), removeEmpty);

        Assert.Equal(new[] { "Amount", "Name", "Region", "Empty" }, reordered.Select(f => f.Name));
        Assert.Equal(new[] { "Region", "Name", "Amount" }, kept.Select(f => f.Name));
    }

    [Fact]
    public void Remove_empty_columns_in_constant_mode_drops_the_columns_that_repeat_one_value()
    {
        var action = new RemoveEmptyColumnsAction { Mode = RemoveEmptyColumnsMode.Constant };
        action.FirstInput = new ActionMetaDataset(null)
        {
            Dataset = new Dataset(new[]
            {
                new Field("Same", Compressed(new[] { Cell.NewText("s"), Cell.NewText("s"), Cell.NewText("s") })),
                new Field("Region", Compressed(new[] { Cell.NewText("a"), Cell.NewText("b"), Cell.NewText("a") })),
                new Field("Gaps", Compressed(new[] { Cell.Nothing, Cell.NewText("s"), Cell.NewText("s") })),
                new Field("Empty", Compressed(new[] { Cell.Nothing, Cell.Nothing, Cell.Nothing })),
            }),
        };

        var kept = EmptyColumnChecks.FilterEmptyColumns(NewContext(), action);

        Assert.Equal(new[] { "Region", "Gaps" }, kept.Select(f => f.Name));
    }

    [Fact]
    public void Sanitize_replaces_tabs_trims_and_strips_tags()
    {
        var action = WithInput(new SanitizeAction());
        action.TabsMode = SanitizeMode.ReplaceWithSpaces;

        var fields = TextSanitizers.SanitizeFields(NewContext(), action);

        // An unclosed '<' keeps the rest of the text as it is.
        Assert.Equal(new[] { Cell.NewText("x y"), Cell.NewText("y"), Cell.NewText("z <i") }, Column(fields, "Name"));
    }

    // A text from a Windows file keeps its line breaks as "\r\n"; compacting them keeps one, on any platform.
    [Fact]
    public void Sanitize_compacts_repeated_windows_line_breaks_to_one()
    {
        var action = new SanitizeAction { LineBreaksMode = SanitizeMode.RemoveRepeating };
        action.FirstInput = new ActionMetaDataset(null) { Dataset = new Dataset(new[] { new Field("Note", Compressed(new[] { Cell.NewText("a\r\n\r\nb") })) }) };

        var fields = TextSanitizers.SanitizeFields(NewContext(), action);

        Assert.Equal(new[] { Cell.NewText("a\r\nb") }, Column(fields, "Note"));
    }

    [Fact]
    public void Add_columns_puts_a_constant_column_after_the_named_one()
    {
        var action = WithInput(new AddColumnsAction());
        action.Columns = new NameExpressionPairCollection(new[] { new NameExpressionPair("Flag", "yes", TypifiedExpressionType.Constant) });
        action.InsertPosition.Position = ColumnPosition.AfterColumn;
        action.InsertPosition.AfterColumnName = "Region";

        var result = ColumnActions.ApplyAddColumns(NewContext(), action);

        Assert.Equal(new[] { "Region", "Flag", "Name", "Amount", "Empty" }, result.Fields.Select(f => f.Name));
        Assert.All(Column(result.Fields, "Flag"), cell => Assert.Equal(Cell.NewText("yes"), cell));
    }

    [Fact]
    public void Running_totals_restart_in_each_group_and_ranks_follow_the_values()
    {
        var sum = WithInput(new RunningTotalAction { NewColumnName = "Total", TargetColumnName = "Amount", Mode = RunningTotalMode.CumulativeSum, ResetInsideGroups = true });
        sum.GroupColumns.Add("Region");
        var rank = WithInput(new RunningTotalAction { NewColumnName = "Rank", TargetColumnName = "Amount", Mode = RunningTotalMode.Rank });

        var sums = ColumnRanking.AddRunningTotalField(NewContext(), sum);
        var ranks = ColumnRanking.AddRunningTotalField(NewContext(), rank);

        Assert.Equal(new[] { Cell.NewNumber(1m), Cell.NewNumber(3m), Cell.NewNumber(3m) }, Column(sums, "Total"));
        Assert.Equal(new[] { Cell.NewNumber(1m), Cell.NewNumber(3m), Cell.NewNumber(2m) }, Column(ranks, "Rank"));
    }

    // A running count counts the column's values: an empty cell and an error cell (a formula that failed) count as none,
    // as the engine's own Counter (the RunningTotal copy) leaves tags Error and Nothing out.
    [Fact]
    public void A_running_count_counts_neither_empty_nor_error_cells()
    {
        var count = new RunningTotalAction { NewColumnName = "Count", TargetColumnName = "Value", Mode = RunningTotalMode.Count };
        count.FirstInput = new ActionMetaDataset(null)
        {
            Dataset = new Dataset(new[] { new Field("Value", Compressed(new[] { Cell.NewText("a"), Cell.NewError("failed"), Cell.Nothing, Cell.NewNumber(5m) })) }),
        };

        var counts = ColumnRanking.AddRunningTotalField(NewContext(), count);

        Assert.Equal(new[] { Cell.NewNumber(1m), Cell.NewNumber(1m), Cell.NewNumber(1m), Cell.NewNumber(2m) }, Column(counts, "Count"));
    }

    private static MergeAction NewMerge(MergeMode mode)
    {
        var action = WithInput(new MergeAction { MergeMode = mode });
        action.SecondInput = new ActionMetaDataset(null)
        {
            Dataset = new Dataset(new[]
            {
                new Field("Code", Compressed(new[] { Cell.NewText("a"), Cell.NewText("c") })),
                new Field("Label", Compressed(new[] { Cell.NewText("A"), Cell.NewText("C") })),
            }),
        };
        action.MatchingColumns.Add(new NamePair("Region", "Code"));
        action.Columns.Add("Label");
        return action;
    }

    [Fact]
    public void Merge_left_join_keeps_every_row_and_fills_the_matches()
    {
        var result = MergeActionRunner.RunMerge(NewContext(), NewMerge(MergeMode.LeftJoin));

        Assert.Equal(new[] { "Region", "Name", "Amount", "Empty", "Label" }, result.Fields.Select(f => f.Name));
        Assert.Equal(new[] { Cell.NewText("A"), Cell.Nothing, Cell.NewText("A") }, Column(result.Fields, "Label"));
    }

    [Fact]
    public void Merge_full_join_adds_the_unmatched_second_rows_with_their_keys()
    {
        var result = MergeActionRunner.RunMerge(NewContext(), NewMerge(MergeMode.FullJoin));

        Assert.Equal(new[] { Cell.NewText("a"), Cell.NewText("b"), Cell.NewText("a"), Cell.NewText("c") }, Column(result.Fields, "Region"));
        Assert.Equal(new[] { Cell.NewText("A"), Cell.Nothing, Cell.NewText("A"), Cell.NewText("C") }, Column(result.Fields, "Label"));
        Assert.Equal(Cell.Nothing, Column(result.Fields, "Amount")[3]);
    }

    [Fact]
    public void Append_at_the_bottom_matches_the_columns_by_name_and_leaves_the_missing_ones_empty()
    {
        var action = WithInput(new AppendTableAction { Position = AppendPosition.Bottom });
        action.SecondInput = new ActionMetaDataset(null)
        {
            Dataset = new Dataset(new[]
            {
                new Field("Extra", Compressed(new[] { Cell.NewText("e") })),
                new Field("Amount", Compressed(new[] { Cell.NewNumber(5m) })),
            }),
        };

        var fields = FieldPadding.AppendTable(NewContext(), action);

        Assert.Equal(new[] { "Region", "Name", "Amount", "Empty", "Extra" }, fields.Select(f => f.Name));
        Assert.Equal(new[] { Cell.NewNumber(1m), Cell.NewNumber(3m), Cell.NewNumber(2m), Cell.NewNumber(5m) }, Column(fields, "Amount"));
        Assert.Equal(new[] { Cell.Nothing, Cell.Nothing, Cell.Nothing, Cell.NewText("e") }, Column(fields, "Extra"));
    }

    [Fact]
    public void Cross_merge_pairs_each_row_with_every_row_of_the_second_table()
    {
        var action = WithInput(new CrossMergeAction { MergeAllColumns = false });
        action.Columns.Add("Label");
        action.SecondInput = new ActionMetaDataset(null)
        {
            Dataset = new Dataset(new[]
            {
                new Field("Code", Compressed(new[] { Cell.NewText("x"), Cell.NewText("y") })),
                new Field("Label", Compressed(new[] { Cell.NewText("X"), Cell.NewText("Y") })),
            }),
        };

        var fields = FieldOps.CrossMergeFields(NewContext(), action);

        Assert.Equal(new[] { "Region", "Name", "Amount", "Empty", "Label" }, fields.Select(f => f.Name));
        Assert.Equal(new[] { Cell.NewNumber(1m), Cell.NewNumber(1m), Cell.NewNumber(3m), Cell.NewNumber(3m), Cell.NewNumber(2m), Cell.NewNumber(2m) }, Column(fields, "Amount"));
        Assert.Equal(new[] { Cell.NewText("X"), Cell.NewText("Y"), Cell.NewText("X"), Cell.NewText("Y"), Cell.NewText("X"), Cell.NewText("Y") }, Column(fields, "Label"));
    }

    // The key pairs line up by position: Region with Code and Amount with Value.
    [Fact]
    public void Keep_matching_keeps_the_rows_whose_keys_stand_together_in_a_row_of_the_second_table()
    {
        var action = WithInput(new KeepRemoveMatchingAction { Mode = KeepRemoveMatchingMode.Keep });
        action.SecondInput = new ActionMetaDataset(null)
        {
            Dataset = new Dataset(new[]
            {
                new Field("Code", Compressed(new[] { Cell.NewText("a"), Cell.NewText("b") })),
                new Field("Value", Compressed(new[] { Cell.NewNumber(2m), Cell.NewNumber(1m) })),
            }),
        };
        action.MatchingColumns = new MatchingColumnCollection(new[] { new NamePair("Region", "Code"), new NamePair("Amount", "Value") });

        var fields = KeepRemoveMatchingFunctions.EvaluateKeepRemoveMatching(NewContext(), action);

        Assert.Equal(new[] { Cell.NewNumber(2m) }, Column(fields, "Amount"));
    }

    // Appending to the right pads the shorter table: its constant column keeps the value on its own rows, empty below.
    [Fact]
    public void Append_right_pads_a_constant_column_of_the_shorter_table_with_empty_rows()
    {
        var action = new AppendTableAction { Position = AppendPosition.Right };
        action.FirstInput = new ActionMetaDataset(null) { Dataset = new Dataset(new[] { new Field("Flag", new ConstantColumn(1, Cell.NewText("yes"))) }) };
        action.SecondInput = new ActionMetaDataset(null) { Dataset = new Dataset(new[] { new Field("X", Compressed(new[] { Cell.NewText("x"), Cell.NewText("y") })) }) };

        var fields = FieldPadding.AppendTable(NewContext(), action);

        Assert.Equal(new[] { Cell.NewText("yes"), Cell.Nothing }, Column(fields, "Flag"));
    }

    [Fact]
    public void Unpivot_turns_the_columns_not_kept_into_label_and_value_rows()
    {
        var action = WithInput(new UnpivotAction { LabelsColumnName = "Label", DataColumnName = "Value" });
        action.ExceptColumnNames = new StringCollection("Region", "Name", "Empty");

        var fields = UnpivotHelpers.UnpivotFields(action);

        Assert.Equal(new[] { Cell.NewText("a"), Cell.NewText("b"), Cell.NewText("a") }, Column(fields, "Region"));
        Assert.Equal(new[] { Cell.NewText("Amount"), Cell.NewText("Amount"), Cell.NewText("Amount") }, Column(fields, "Label"));
        Assert.Equal(new[] { Cell.NewNumber(1m), Cell.NewNumber(3m), Cell.NewNumber(2m) }, Column(fields, "Value"));
    }

    // A kept column of one repeated value (held as a constant column) keeps its format, as a kept column of several
    // values does.
    [Fact]
    public void Unpivot_keeps_the_format_of_a_kept_column_of_one_value()
    {
        var action = new UnpivotAction { LabelsColumnName = "Label", DataColumnName = "Value" };
        action.ExceptColumnNames = new StringCollection("Day");
        action.FirstInput = new ActionMetaDataset(null)
        {
            Dataset = new Dataset(new[]
            {
                new Field("Day", new ConstantColumn(2, Cell.NewNumber(45000m)), new MetaColumn("Day", ColumnFormat.DateYYYYMMDD)),
                new Field("Amount", Compressed(new[] { Cell.NewNumber(1m), Cell.NewNumber(2m) })),
            }),
        };

        var fields = UnpivotHelpers.UnpivotFields(action);

        Assert.Equal(ColumnFormat.DateYYYYMMDD, fields.Single(f => f.Name == "Day").MetaColumn.Format);
    }

    [Fact]
    public void Pivot_sorted_puts_the_label_columns_in_ascending_order_after_the_kept_ones()
    {
        var action = new PivotAction { LabelsColumnName = "Label", DataColumnName = "Value", UseAggregation = true, Aggregation = PivotAggregation.Sum, ColumnOrder = PivotColumnOrder.Sorted };
        action.FirstInput = new ActionMetaDataset(null)
        {
            Dataset = new Dataset(new[]
            {
                new Field("Key", Compressed(new[] { Cell.NewText("x"), Cell.NewText("x"), Cell.NewText("y"), Cell.NewText("y") })),
                new Field("Label", Compressed(new[] { Cell.NewText("b"), Cell.NewText("a"), Cell.NewText("b"), Cell.NewText("b") })),
                new Field("Value", Compressed(new[] { Cell.NewNumber(1m), Cell.NewNumber(2m), Cell.NewNumber(3m), Cell.NewNumber(4m) })),
            }),
        };

        var fields = PivotHelper.PivotFields(NewContext(), action);

        Assert.Equal(new[] { "Key", "a", "b" }, fields.Select(f => f.Name));
        Assert.Equal(new[] { Cell.NewNumber(1m), Cell.NewNumber(7m) }, Column(fields, "b"));
    }

    [Fact]
    public void Natural_merge_inner_pairs_the_columns_of_equal_name_and_drops_the_second_key()
    {
        var action = WithInput(new NaturalMergeAction { NaturalMergeMode = NaturalMergeMode.Inner });
        action.SecondInput = new ActionMetaDataset(null)
        {
            Dataset = new Dataset(new[]
            {
                new Field("Region", Compressed(new[] { Cell.NewText("a"), Cell.NewText("c") })),
                new Field("Label", Compressed(new[] { Cell.NewText("A"), Cell.NewText("C") })),
            }),
        };

        var result = NaturalMergeActions.ApplyNaturalMerge(NewContext(), action);

        Assert.Equal(new[] { "Region", "Name", "Amount", "Empty", "Label" }, result.Fields.Select(f => f.Name));
        Assert.Equal(new[] { Cell.NewNumber(1m), Cell.NewNumber(2m) }, Column(result.Fields, "Amount"));
        Assert.Equal(new[] { Cell.NewText("A"), Cell.NewText("A") }, Column(result.Fields, "Label"));
    }

    // The first lookup row of a key gives its value; a key the lookup table lacks is left empty.
    [Fact]
    public void Lookup_puts_the_first_matching_value_in_place_of_the_key()
    {
        var lookupTable = new Table("Labels");
        lookupTable.Actions.Add(new SandboxAction());
        lookupTable.LastAction.FirstOutput.Dataset = new Dataset(new[]
        {
            new Field("Code", Compressed(new[] { Cell.NewText("a"), Cell.NewText("a") })),
            new Field("Label", Compressed(new[] { Cell.NewText("A1"), Cell.NewText("A2") })),
        });
        var action = WithInput(new LookupAction { ColumnName = "Region", LookupColumnName = "Code", ReturnColumnName = "Label", ValueNotFoundOption = NoMatchOption.MakeEmpty });
        action.LookupTable = lookupTable;

        var result = LookupColumnBuilder.ExecuteLookup(NewContext(), action);

        Assert.Equal(new[] { Cell.NewText("A1"), Cell.Nothing, Cell.NewText("A1") }, Column(result.Fields, "Region"));
    }

    [Fact]
    public void Subtotal_inside_groups_gives_each_row_the_total_of_its_group()
    {
        var action = WithInput(new SubtotalAction { NewColumnName = "Top", TargetColumnName = "Amount", Mode = TotalMode.Max, SubtotalInsideGroups = true });
        action.GroupColumns.Add("Region");

        var fields = SubtotalColumns.ApplySubtotal(NewContext(), action);

        Assert.Equal(new[] { Cell.NewNumber(2m), Cell.NewNumber(3m), Cell.NewNumber(2m) }, Column(fields, "Top"));
    }

    // Each amount is added to every ancestor up the parent chain.
    [Fact]
    public void Roll_up_adds_each_amount_to_all_its_ancestors()
    {
        var action = new RollUpAction { PrimaryKeyColumnName = "Id", ParentKeyColumnName = "Parent", AmountsColumnName = "Amount", ResultType = RollUpResultType.UpdateColumn };
        action.FirstInput = new ActionMetaDataset(null)
        {
            Dataset = new Dataset(new[]
            {
                new Field("Id", Compressed(new[] { Cell.NewText("A"), Cell.NewText("B"), Cell.NewText("C") })),
                new Field("Parent", Compressed(new[] { Cell.Nothing, Cell.NewText("A"), Cell.NewText("B") })),
                new Field("Amount", Compressed(new[] { Cell.NewNumber(1m), Cell.NewNumber(2m), Cell.NewNumber(4m) })),
            }),
        };

        var result = RollUpOperations.ExecuteRollUp(NewContext(), action);

        Assert.Equal(new[] { Cell.NewNumber(7m), Cell.NewNumber(6m), Cell.NewNumber(4m) }, Column(result.Fields, "Amount"));
    }

    // A row is repeated as many times as its count says (none for 0), and the count column numbers the copies.
    [Fact]
    public void Repeat_rows_repeats_each_row_by_its_count_and_numbers_the_copies()
    {
        var action = new RepeatRowsAction { CountsColumnName = "Times" };
        action.FirstInput = new ActionMetaDataset(null)
        {
            Dataset = new Dataset(new[]
            {
                new Field("Name", Compressed(new[] { Cell.NewText("x"), Cell.NewText("y"), Cell.NewText("z") })),
                new Field("Times", Compressed(new[] { Cell.NewNumber(2m), Cell.NewNumber(0m), Cell.NewNumber(1m) })),
            }),
        };

        var fields = RepeatIndexing.RepeatRows(NewContext(), action);

        Assert.Equal(new[] { Cell.NewText("x"), Cell.NewText("x"), Cell.NewText("z") }, Column(fields, "Name"));
        Assert.Equal(new[] { Cell.NewNumber(1m), Cell.NewNumber(2m), Cell.NewNumber(1m) }, Column(fields, "Times"));
    }

    private static Dataset Table(params (string Name, Cell[] Cells)[] columns) =>
        new Dataset(columns.Select(c => new Field(c.Name, Compressed(c.Cells))).ToArray());

    private static T WithInput<T>(T action, Dataset input) where T : ActionBase
    {
        action.FirstInput = new ActionMetaDataset(null) { Dataset = input };
        return action;
    }

    // A table of the model whose output is the given dataset (the lookup and peek steps read a table's output).
    private static Table OutputOf(Dataset dataset)
    {
        var table = new Table("L");
        var sandbox = new SandboxAction(dataset);
        table.Actions.Add(sandbox);
        sandbox.FirstOutput.Dataset = dataset;
        return table;
    }

    // A step that reads its settings through its module (parameters) stands in a table of a project.
    private static T InProject<T>(T action) where T : ActionBase
    {
        var table = new Table("T");
        new Project().StartModule.Groups[0].Tables.Add(table);
        table.Actions.Add(action);
        return action;
    }

    private static EvaluationContext ModelContext() => new EvaluationContext(new Model(new Project().StartModule), null, CancellationToken.None, null, "test");

    private static Cell[] Numbers(params decimal[] values) => values.Select(Cell.NewNumber).ToArray();

    [Fact]
    public void Fill_down_fills_the_empty_cells_from_the_row_above_or_within_each_group()
    {
        var input = Table(("Region", new[] { Cell.NewText("a"), Cell.NewText("b"), Cell.NewText("a"), Cell.NewText("b") }),
            ("Amount", new[] { Cell.NewNumber(1m), Cell.NewNumber(2m), Cell.Nothing, Cell.Nothing }));
        var fill = WithInput(new FillGapsAction { ColumnNames = new StringCollection { "Amount" } }, input);
        var fillInGroups = WithInput(new FillGapsAction { ColumnNames = new StringCollection { "Amount" }, GroupByColumns = true, GroupColumnNames = new StringCollection { "Region" } }, input);

        Assert.Equal(Numbers(1m, 2m, 2m, 2m), Column(FillHelpers.FillGaps(NewContext(), fill), "Amount"));
        Assert.Equal(Numbers(1m, 2m, 1m, 2m), Column(FillHelpers.FillGaps(NewContext(), fillInGroups), "Amount"));
    }

    [Fact]
    public void Fill_right_copies_a_value_into_the_empty_cells_to_its_right_in_the_given_row()
    {
        var action = WithInput(new FillRightAction { RowNumber = new TypifiedNumber(1) },
            Table(("A", new[] { Cell.NewText("x"), Cell.NewText("y") }), ("B", new[] { Cell.Nothing, Cell.Nothing }), ("C", new[] { Cell.Nothing, Cell.NewText("z") })));

        var fields = FillHelpers.FillRight(ModelContext(), action);

        Assert.Equal(new[] { Cell.NewText("x"), Cell.Nothing }, Column(fields, "B"));
        Assert.Equal(new[] { Cell.NewText("x"), Cell.NewText("z") }, Column(fields, "C"));
    }

    [Fact]
    public void Trim_table_removing_the_top_rows_keeps_the_rest()
    {
        var action = WithInput(new TrimTableAction { RowCount = new TypifiedNumber(1), RemoveRows = true });

        Assert.Equal(Numbers(3m, 2m), Column(TrimTableActions.TrimTable(ModelContext().Model, action), "Amount"));
    }

    [Fact]
    public void Rename_and_modify_column_names_rename_the_listed_columns_and_prefix_all_but_the_excluded()
    {
        var rename = WithInput(new RenameColumnsAction(new NamePairCollection(new[] { new NamePair("Amount", "Total") })));
        var modify = WithInput(InProject(new ModifyColumnNamesAction(ModifyColumnNamesMode.ModifyAllExceptSelected) { AddPrefix = true, ExcludedColumnNames = new StringCollection { "Region" } }));
        modify.Prefix.Value = "p_";

        Assert.Equal(new[] { "Region", "Name", "Total", "Empty" }, ColumnRenamer.RenameColumns(rename).Select(f => f.Name));
        Assert.Equal(new[] { "Region", "p_Name", "p_Amount", "p_Empty" }, ColumnRenamer.ModifyColumnNames(modify).Select(f => f.Name));
    }

    [Fact]
    public void Keep_duplicates_keeps_the_rows_whose_compared_column_repeats()
    {
        var action = WithInput(new KeepDuplicatesAction(new StringCollection { "Region" }));

        Assert.Equal(Numbers(1m, 2m), Column(KeepDuplicatesRunner.ExecuteKeepDuplicates(NewContext(), action), "Amount"));
    }

    [Fact]
    public void Filter_by_type_keeps_the_rows_with_text_in_the_column_or_removes_those_with_an_empty_cell()
    {
        var input = Table(("Value", new[] { Cell.NewNumber(1m), Cell.NewText("x"), Cell.Nothing }));
        var keepText = WithInput(new FilterByTypeAction { FilterText = true, FilterAllColumns = false, ColumnNames = new StringCollection { "Value" } }, input);
        var removeEmpty = WithInput(new FilterByTypeAction { FilterEmpty = true, RemoveSelectedValues = true }, input);

        Assert.Equal(new[] { Cell.NewText("x") }, Column(RowFilter.FilterRows(NewContext(), keepText), "Value"));
        Assert.Equal(new[] { Cell.NewNumber(1m), Cell.NewText("x") }, Column(RowFilter.FilterRows(NewContext(), removeEmpty), "Value"));
    }

    [Fact]
    public void Clean_up_blanks_the_listed_values_of_the_column()
    {
        var action = WithInput(new CleanUpAction { ColumnName = "Region", RemoveParticularValues = true });
        action.Values.Add(Cell.NewText("a"));

        Assert.Equal(new[] { Cell.Nothing, Cell.NewText("b"), Cell.Nothing }, Column(CleanUpEvaluator.CleanUpFields(NewContext(), action), "Region"));
    }

    [Fact]
    public void Group_puts_the_group_value_in_place_of_the_selected_values_in_a_new_column()
    {
        var action = WithInput(new GroupAction { LookupColumnName = "Region" });
        action.AddReplaceColumn.ColumnName = "Group";
        action.GroupValue.Value = "A";
        action.Values.Add(Cell.NewText("a"));

        var result = GroupActionLowering.ApplyGroupAction(NewContext(), action);

        Assert.Equal(new[] { Cell.NewText("A"), Cell.NewText("b"), Cell.NewText("A") }, Column(result.Fields, "Group"));
    }

    // With no value selected no cell matches, so every cell keeps its value.
    [Fact]
    public void Group_with_no_selected_value_keeps_the_values_of_the_lookup_column()
    {
        var action = WithInput(new GroupAction { LookupColumnName = "Region" });
        action.AddReplaceColumn.ColumnName = "Group";
        action.GroupValue.Value = "A";

        var result = GroupActionLowering.ApplyGroupAction(NewContext(), action);

        Assert.Equal(new[] { Cell.NewText("a"), Cell.NewText("b"), Cell.NewText("a") }, Column(result.Fields, "Group"));
    }

    [Fact]
    public void Mass_replace_replaces_the_matching_part_in_the_chosen_column()
    {
        var action = WithInput(new MassReplaceAction { SearchValue = "y", ReplaceValue = "Y", AllowPartialMatch = true, ReplaceMatchingPart = true, ReplaceInAllColumns = false, ColumnNames = new StringCollection { "Name" } });

        Assert.Equal(new[] { Cell.NewText(" x\tY "), Cell.NewText("<b>Y</b>"), Cell.NewText("z <i") }, Column(MassReplaceHelper.ApplyMassReplace(NewContext(), action), "Name"));
    }

    [Fact]
    public void Mass_replace_of_a_text_with_a_comma_between_digits_replaces_that_text_not_a_number()
    {
        var action = WithInput(new MassReplaceAction { SearchValue = "1,3", ReplaceValue = "x", ReplaceInAllColumns = true }, Table(("Code", new[] { Cell.NewText("1,3"), Cell.NewNumber(13m) })));
        // A search value is read as a number in the user's culture too: in one whose decimal mark is the comma, "1,3" is 1.3.
        var saved = System.Globalization.CultureInfo.CurrentCulture;
        System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
        try
        {
            Assert.Equal(new[] { Cell.NewText("x"), Cell.NewNumber(13m) }, Column(MassReplaceHelper.ApplyMassReplace(NewContext(), action), "Code"));
        }
        finally { System.Globalization.CultureInfo.CurrentCulture = saved; }
    }

    [Fact]
    public void Lookup_replace_replaces_the_listed_substrings_in_the_chosen_column()
    {
        var action = WithInput(new LookupReplaceAction { SubstringsColumnName = "Old", ReplaceColumnName = "New", ReplaceInAllColumns = false, ColumnNames = new StringCollection { "Name" } });
        action.SecondInput = new ActionMetaDataset(null) { Dataset = Table(("Old", new[] { Cell.NewText("<b>"), Cell.NewText("</b>") }), ("New", new[] { Cell.NewText("*"), Cell.NewText("*") })) };

        var result = LookupReplaceOperations.ExecuteLookupReplace(NewContext(), action);

        Assert.Equal(Cell.NewText("*y*"), Column(result.Fields, "Name")[1]);
        Assert.Equal(new[] { Cell.NewText("a"), Cell.NewText("b"), Cell.NewText("a") }, Column(result.Fields, "Region"));
    }

    [Fact]
    public void Lookup_rename_renames_the_columns_listed_in_the_other_table()
    {
        var action = WithInput(new LookupRenameAction { OldColumnName = "From", NewColumnName = "To" });
        action.SecondInput = new ActionMetaDataset(null) { Dataset = Table(("From", new[] { Cell.NewText("Region") }), ("To", new[] { Cell.NewText("Area") })) };

        Assert.Equal(new[] { "Area", "Name", "Amount", "Empty" }, Morph.Engine.Rename.renameColumns(action).Select(f => f.Name));
    }

    [Fact]
    public void Select_columns_with_lookup_keeps_the_columns_named_in_the_other_table_ignoring_case()
    {
        var action = WithInput(new SelectColumnsWithLookupAction { LookupColumnName = "Column", IgnoreCase = true });
        action.SecondInput = new ActionMetaDataset(null) { Dataset = Table(("Column", new[] { Cell.NewText("amount"), Cell.NewText("Name") })) };

        Assert.Equal(new[] { "Name", "Amount" }, LookupFieldSelector.SelectLookupFields(NewContext(), action).Select(f => f.Name));
    }

    [Fact]
    public void Sequence_and_peek_give_the_numbers_from_one_and_a_cell_of_another_table_on_every_row()
    {
        var sequence = WithInput(new SequenceAction { Count = new TypifiedNumber(3) });
        var peek = WithInput(new PeekAction { ColumnName2 = "Label", RowNumber = new TypifiedNumber(2) });
        peek.Table2 = OutputOf(Table(("Label", new[] { Cell.NewText("x"), Cell.NewText("y") })));

        var numbers = Assert.Single(SequenceFields.CreateSequenceField(ModelContext(), sequence));
        Assert.Equal(Numbers(1m, 2m, 3m), Enumerable.Range(0, numbers.Length).Select(i => numbers[i]));
        Assert.Equal(new[] { Cell.NewText("y"), Cell.NewText("y"), Cell.NewText("y") }, Column(Morph.Engine.Peek.Apply(ModelContext(), peek), "Label"));
    }
}
