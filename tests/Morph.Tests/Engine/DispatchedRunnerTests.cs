using System;
using System.Linq;
using System.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.Engine;
using Morph.Engine.Types;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.Engine;

// Runners brought back into the engine's dispatch, each run through the dispatch step (ActionRunWithContext) as a
// run session calls it, on a one-table project whose action input is a small table.
public class DispatchedRunnerTests
{
    internal static ActionResult Dispatch(ActionBase action, EvaluationContext context) =>
        Ply.TplPrimitives.runPlyAsTask(new ActionRunner.ActionRunWithContext(null, action, context).Invoke(null)).GetAwaiter().GetResult();

    private static EvaluationContext Place(ActionBase action, params decimal[] amounts)
    {
        var context = ConnectorRunnerTests.Place(action, null, null);
        var cells = Array.ConvertAll(amounts, Cell.NewNumber);
        action.FirstInput = new ActionMetaDataset(null)
        {
            Dataset = new Dataset(new[] { new Field("Amount", Compression.compressCells(CancellationToken.None, cells)) }),
        };
        return context;
    }

    // A table condition: a formula over a column reaches the compiler's hidden-string keys, which this build
    // does not decode.
    private static HaltAction NewHalt(HaltWarnMode mode, ExecutionConditionType condition) => new HaltAction
    {
        HaltWarnMode = mode, ErrorMessageType = HaltWarnMessageType.Text, ErrorMessage = "no rows expected",
        ExecutionCondition = new ExecutionCondition(condition),
    };

    [Fact]
    public void Halt_stops_the_run_with_its_message_when_its_condition_holds()
    {
        var halt = NewHalt(HaltWarnMode.Halt, ExecutionConditionType.TableNotEmpty);

        var error = Assert.Throws<Exception>(() => Dispatch(halt, Place(halt, 1m, 7m)));

        Assert.Equal("no rows expected", error.Message);
    }

    [Fact]
    public void Halt_in_warn_mode_passes_the_table_through_with_a_warning_and_says_nothing_when_its_condition_fails()
    {
        var warn = NewHalt(HaltWarnMode.Warn, ExecutionConditionType.TableNotEmpty);
        var quiet = NewHalt(HaltWarnMode.Warn, ExecutionConditionType.TableEmpty);

        var warned = Dispatch(warn, Place(warn, 1m, 7m));
        var passed = Dispatch(quiet, Place(quiet, 1m, 7m));

        Assert.Equal(new[] { "no rows expected" }, warned.Warnings);
        Assert.Equal(2, new Dataset(warned.Fields).Length);
        Assert.Empty(passed.Warnings);
    }

    [Fact]
    public void Derive_table_runs_when_its_table_condition_holds_and_is_skipped_with_its_table_when_not()
    {
        var whenNotEmpty = new DeriveTableAction { IsConditional = true };
        var whenEmpty = new DeriveTableAction { IsConditional = true, ExecutionCondition = new ExecutionCondition(ExecutionConditionType.TableEmpty) };

        var derived = Dispatch(whenNotEmpty, Place(whenNotEmpty, 1m, 2m));
        var skipped = Dispatch(whenEmpty, Place(whenEmpty, 1m, 2m));

        Assert.False(whenNotEmpty.IsConditionFailed);
        Assert.Equal(new[] { "Amount" }, Array.ConvertAll(derived.Fields, f => f.Name));
        Assert.True(whenEmpty.IsConditionFailed);
        Assert.True(whenEmpty.Table.IsSkipped);
        Assert.Empty(skipped.Fields);
    }

    // Concatenate text in columns mode joins the selected columns of each row into the new column, leaving out empty
    // values and the joined columns; the rows settings, which a columns-mode action keeps from an earlier choice, are
    // not read.
    [Fact]
    public void Concatenate_text_in_columns_mode_joins_the_selected_columns_of_each_row()
    {
        var concatenate = new ConcatenateTextAction { Mode = ConcatenateTextMode.Columns };
        concatenate.ConcatenateRowsSettings.Columns[0].ColumnName = "Amount";
        var settings = concatenate.ConcatenateColumnsSettings;
        settings.NewColumnName = "Joined";
        settings.ColumnsMode = ConcatenateColumnsMode.Selected;
        settings.Columns.Add("First");
        settings.Columns.Add("Last");
        settings.Separator = new TextSeparator(TextSeparatorType.Comma);
        var first = Column("First", Cell.NewText("a"), Cell.NewText("b"));
        var last = Column("Last", Cell.NewText("x"), Cell.NewText(""));

        var result = Dispatch(concatenate, Place(concatenate, Column("Amount", Cell.NewNumber(1m), Cell.NewNumber(7m)), first, last));

        Assert.Equal(new[] { "Amount", "Joined" }, Array.ConvertAll(result.Fields, f => f.Name));
        Assert.Equal(new[] { Cell.NewText("a,x"), Cell.NewText("b") }, Cells(result.Fields[1]));
    }

    // Synchronize (wait until another table is calculated) gives its input on.
    [Fact]
    public void Synchronize_passes_its_input_through()
    {
        var synchronize = new SynchronizeAction();

        var result = Dispatch(synchronize, Place(synchronize, 1m, 7m));

        Assert.Equal(new[] { Cell.NewNumber(1m), Cell.NewNumber(7m) }, Cells(result.Fields[0]));
    }

    // A sandbox (the table the desktop fills with a dataset it holds) gives that dataset as its output.
    [Fact]
    public void Sandbox_gives_the_dataset_it_holds()
    {
        var held = new Dataset(new[] { new Field("City", new UncompressedColumn(new[] { Cell.NewText("Oslo") })) });
        var sandbox = new SandboxAction(held);
        var project = new Project();
        var table = new Table("T");
        project.StartModule.Groups[0].Tables.Add(table);
        table.Actions.Add(sandbox);

        var result = Dispatch(sandbox, new EvaluationContext(new Model(project.StartModule), null, CancellationToken.None, null, "test"));

        Assert.Equal(new[] { "City" }, Array.ConvertAll(result.Fields, f => f.Name));
        Assert.Equal(Cell.NewText("Oslo"), result.Fields[0][0]);
    }

    // Remove duplicates (DeduplicateAction, which the desktop's column menu adds) keeps the first of each repeated row.
    [Fact]
    public void Remove_duplicates_keeps_the_first_of_each_repeated_row()
    {
        var deduplicate = new DeduplicateAction();

        var result = Dispatch(deduplicate, Place(deduplicate, 3m, 1m, 3m, 2m, 1m));

        Assert.Equal(new[] { Cell.NewNumber(3m), Cell.NewNumber(1m), Cell.NewNumber(2m) }, Cells(result.Fields[0]));
    }

    // Replace (ReplaceAction) puts each listed new value in place of its old value in the column.
    [Fact]
    public void Replace_puts_the_new_values_in_place_of_the_listed_old_ones()
    {
        var replace = new ReplaceAction("Amount");
        replace.Values.Add(Cell.NewNumber(1m), "one");
        replace.Calculate();

        var result = Dispatch(replace, Place(replace, 1m, 2m, 1m));

        Assert.Equal(new[] { Cell.NewText("one"), Cell.NewNumber(2m), Cell.NewText("one") }, Cells(result.Fields[0]));
    }

    // A Teams bot message (TeamsBotAction) goes to its driver, which builds the message before it signs in and posts
    // it to the channel: a card text that is no JSON object stops it there, before any request.
    [Fact]
    public void Teams_bot_hands_its_message_to_the_driver()
    {
        var teamsBot = new TeamsBotAction { ContentType = TeamsBotContentType.AdaptiveCard, ParameterizedText = "Load done" };
        teamsBot.Channel.ChannelId = "19:abc@thread.tacv2";
        var context = ConnectorRunnerTests.Place(teamsBot, teamsBot, new Morph.CSContracts.DataConnectors.TeamsBotDataConnector());

        Assert.Throws<Newtonsoft.Json.JsonReaderException>(() => Dispatch(teamsBot, context));
    }

    // A to-do (ToDoAction) passes its input through with its listed columns added, each filled with its value.
    [Fact]
    public void To_do_adds_its_listed_columns_to_the_input()
    {
        var toDo = new ToDoAction { Text = "Check the totals" };
        toDo.Columns.Add(new NamePair("Owner", "Ann"));

        var result = Dispatch(toDo, Place(toDo, 1m, 7m));

        Assert.Equal(new[] { "Amount", "Owner" }, Array.ConvertAll(result.Fields, f => f.Name));
        Assert.Equal(new[] { Cell.NewText("Ann"), Cell.NewText("Ann") }, Cells(result.Fields[1]));
    }

    // A form submission (ParseFormSubmissionAction) with "keep other columns" puts the form's fields in place of its
    // column among the other columns.
    [Fact]
    public void Parse_form_submission_keeps_the_other_columns_when_asked()
    {
        var parse = new ParseFormSubmissionAction { ColumnName = "Body", KeepOtherColumns = true };
        var context = ConnectorRunnerTests.Place(parse, null, null);
        parse.FirstInput = new ActionMetaDataset(null)
        {
            Dataset = new Dataset(new[]
            {
                new Field("Key", new UncompressedColumn(new[] { Cell.NewText("k1") })),
                new Field("Body", new UncompressedColumn(new[] { Cell.NewText("city=Oslo") })),
                new Field("Day", new UncompressedColumn(new[] { Cell.NewNumber(3m) })),
            }),
        };

        var result = Dispatch(parse, context);

        Assert.Equal(new[] { "Key", "city", "Day" }, Array.ConvertAll(result.Fields, f => f.Name));
        Assert.Equal(Cell.NewText("Oslo"), result.Fields[1][0]);
    }

    internal static EvaluationContext Place(ActionBase action, params Field[] fields)
    {
        var context = ConnectorRunnerTests.Place(action, null, null);
        action.FirstInput = new ActionMetaDataset(null) { Dataset = new Dataset(fields) };
        return context;
    }

    internal static Field Column(string name, params Cell[] cells) => new Field(name, Compression.compressCells(CancellationToken.None, cells));

    // Fill gaps (FillGapsAction) by groups fills an empty cell with the last value above it in its own group.
    [Fact]
    public void Fill_gaps_by_groups_fills_an_empty_cell_from_its_own_group_only()
    {
        var fillGaps = new FillGapsAction { GroupByColumns = true };
        fillGaps.ColumnNames.Add("Amount");
        fillGaps.GroupColumnNames.Add("Shop");
        var shop = Column("Shop", Cell.NewText("a"), Cell.NewText("b"), Cell.NewText("a"), Cell.NewText("b"));
        var amount = Column("Amount", Cell.NewNumber(5m), Cell.Nothing, Cell.Nothing, Cell.NewNumber(3m));

        var result = Dispatch(fillGaps, Place(fillGaps, shop, amount));

        Assert.Equal(new[] { Cell.NewNumber(5m), Cell.Nothing, Cell.NewNumber(5m), Cell.NewNumber(3m) }, Cells(result.Fields[1]));
    }

    internal static Cell[] Cells(Field field) => Enumerable.Range(0, field.Length).Select(i => field[i]).ToArray();

    // Select columns and Remove columns, the single-purpose column actions the panel lists beside keep/remove columns.
    [Fact]
    public void Select_columns_keeps_the_named_columns_and_remove_columns_drops_them()
    {
        var select = new SelectColumnsAction();
        select.ColumnNames.Add("Amount");
        var remove = new RemoveColumnsAction();
        remove.ColumnNames.Add("Amount");
        Field[] Table() => new[] { Column("Shop", Cell.NewText("a")), Column("Amount", Cell.NewNumber(5m)) };

        var selected = Dispatch(select, Place(select, Table()));
        var removed = Dispatch(remove, Place(remove, Table()));

        Assert.Equal(new[] { "Amount" }, Array.ConvertAll(selected.Fields, f => f.Name));
        Assert.Equal(new[] { "Shop" }, Array.ConvertAll(removed.Fields, f => f.Name));
    }

    // Incoming HTTP request: a run with no request (no input reader, none kept on the step) gives no table; a server
    // run reads the request the server decomposed, whose records the step looks up by hidden-string keys that this
    // build does not decode, so it ends in the step's missing-record error (its message a marker too).
    [Fact]
    public void Incoming_request_gives_no_table_without_a_request_and_misses_the_records_of_a_server_request()
    {
        var action = new IncomingHttpRequestAction();
        var project = new Project();
        var table = new Table("T");
        project.StartModule.Groups[0].Tables.Add(table);
        table.Actions.Add(action);
        var request = new RunSessionInputDataRecord("httpRequest", new[] { new RunSessionInputValueItem("requestUrl", Microsoft.FSharp.Core.FSharpOption<string>.Some("/orders")) });
        var reader = new RequestReader(IncomingRequestContainer.FromArray(Microsoft.FSharp.Core.FSharpOption<string>.Some("{}"), new[] { request }));
        EvaluationContext Run(IRunSessionInputContainerBuilder builder) => new EvaluationContext(new Model(project.StartModule),
            new RunSessionConfig(new Morph.CSContracts.DataConnectors.DataConnectorCollection(), null, null, null, null, builder == null ? null : Microsoft.FSharp.Core.FSharpOption<IRunSessionInputContainerBuilder>.Some(builder)), CancellationToken.None, null, "test");

        var none = Dispatch(action, Run(null));
        var error = Assert.Throws<Exception>(() => Dispatch(action, Run(reader)));

        Assert.Empty(none.Fields);
        Assert.Equal("_-1604483389", error.Message);
    }

    private sealed class RequestReader(IncomingRequestContainer container) : IRunSessionInputContainerBuilder
    {
        public System.Threading.Tasks.Task<IncomingRequestContainer> BuildContainerAsync(CancellationToken cancellationToken) => System.Threading.Tasks.Task.FromResult(container);
    }
}
