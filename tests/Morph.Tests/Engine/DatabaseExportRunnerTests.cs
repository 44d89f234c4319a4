using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Conditions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Database;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Queries;
using Morph.Engine;
using Morph.DataServices;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.Engine;

// The database export, update, delete and select-by-keys runners as the dispatch calls them, on a SQLite file the test writes.
public class DatabaseExportRunnerTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("morph-exportdb").FullName;
    private SQLiteDataConnector _connector = null!;

    public void Dispose() => Directory.Delete(_folder, true);

    private EvaluationContext Place(ActionBase action, string? insert = null)
    {
        _connector = new SQLiteDataConnector { FileName = Path.Combine(_folder, "sample.db"), Name = "conn" };
        SQLiteDataConnector.CreateDatabaseFile(_connector.FileName);
        _connector.ExecuteNonQuery("create table people (id integer, name text not null)");
        if (insert != null) _connector.ExecuteNonQuery(insert);
        var project = new Project();
        var table = new Table("T");
        project.StartModule.Groups[0].Tables.Add(table);
        table.Actions.Add(action);
        ((IActionWithDataConnector)action).SetDataConnectorReference("conn", true);
        action.FirstInput = new ActionMetaDataset(null) { Dataset = new Dataset(new[]
        {
            new Field("id", Compression.compressCells(CancellationToken.None, new[] { Cell.NewNumber(1m), Cell.NewNumber(2m) })),
            new Field("name", Compression.compressCells(CancellationToken.None, new[] { Cell.NewText("Anna"), Cell.Nothing })),
        }) };
        var config = new RunSessionConfig(new DataConnectorCollection { _connector }, null, null, null, null, null);
        return new EvaluationContext(new Model(project.StartModule), config, CancellationToken.None, null, "test");
    }

    [Fact]
    public void A_delete_on_condition_run_through_the_dispatch_removes_the_matching_rows_and_passes_the_input_through()
    {
        var model = new SqlQueryModel { TableName = new TypifiedText("people") };
        model.WhereConditionTree = ConditionTree.CreateWithSingleCondition(ConditionColumn.CreateModel("name", DbColumnType.Text, false),
            new ConditionEquals { Value = new ConditionValue("Bob", ConditionValueType.Value, ConditionValueDataType.Text) });
        var action = new DeleteDbRowsAction { Query = new Query(model) };
        var context = Place(action, "insert into people values (1, 'Ann'), (2, 'Bob'), (3, 'Bob')");

        var result = DispatchedRunnerTests.Dispatch(action, context);

        Assert.Equal(new[] { "id", "name" }, Array.ConvertAll(result.Fields, f => f.Name));
        Assert.Equal(1L, _connector.ExecuteScalar("select count(*) from people"));
        Assert.Equal("Ann", _connector.ExecuteScalar("select name from people"));
    }

    [Fact]
    public void A_delete_by_keys_run_through_the_dispatch_removes_the_rows_whose_key_is_in_the_input()
    {
        var action = new DeleteDbRowsByKeysAction
        {
            TableName = new TypifiedText("people", TypifiedTextType.Text),
            MatchingColumns = new MatchingColumnCollection(new[] { new NamePair("id", "id") }),
        };
        var context = Place(action, "insert into people values (1, 'Ann'), (2, 'Bob'), (3, 'Cy')");

        var result = DispatchedRunnerTests.Dispatch(action, context);

        Assert.Equal(new[] { "id", "name" }, Array.ConvertAll(result.Fields, f => f.Name));
        Assert.Equal(1L, _connector.ExecuteScalar("select count(*) from people"));
        Assert.Equal("Cy", _connector.ExecuteScalar("select name from people"));
    }

    [Fact]
    public void A_delete_of_rows_not_matching_removes_the_rows_whose_key_is_not_in_the_input()
    {
        var action = new DeleteDbRowsByKeysAction
        {
            TableName = new TypifiedText("people", TypifiedTextType.Text),
            MatchingColumns = new MatchingColumnCollection(new[] { new NamePair("name", "name") }),
            DeleteNotMatching = true,
        };
        var context = Place(action, "insert into people values (1, 'Ann'), (3, 'Cy'), (2, 'Bob'), (4, 'Dee')");
        // Text keys: the key table the delete matches against takes no number columns.
        action.FirstInput = new ActionMetaDataset(null) { Dataset = new Dataset(new[]
        {
            new Field("name", Compression.compressCells(CancellationToken.None, new[] { Cell.NewText("Ann"), Cell.NewText("Bob") })),
        }) };

        DispatchedRunnerTests.Dispatch(action, context);

        Assert.Equal("Ann,Bob", _connector.ExecuteScalar("select group_concat(name, ',') from (select name from people order by id)"));
    }

    [Fact]
    public void A_select_by_keys_run_through_the_dispatch_reads_the_rows_whose_key_is_in_the_input()
    {
        var action = new SelectDbRowsAction
        {
            TableName = new TypifiedText("people", TypifiedTextType.Text),
            MatchingColumns = new MatchingColumnCollection(new[] { new NamePair("id", "id") }),
            DbColumnNames = new StringCollection { "id", "name" },
        };
        var context = Place(action, "insert into people values (1, 'Ann'), (3, 'Cy'), (2, 'Bob')");

        var dataset = new Dataset(DispatchedRunnerTests.Dispatch(action, context).Fields);

        Assert.Equal(new[] { "id", "name" }, dataset.FieldNames);
        Assert.Equal(new[] { "Ann", "Bob" }, new[] { dataset.RefCell(1, 0).ToString(), dataset.RefCell(1, 1).ToString() });
        Assert.Equal(2, dataset.Length);
    }

    [Fact]
    public void A_select_by_keys_on_a_real_column_reads_the_row_of_a_key_with_a_fraction()
    {
        var action = new SelectDbRowsAction
        {
            TableName = new TypifiedText("prices", TypifiedTextType.Text),
            MatchingColumns = new MatchingColumnCollection(new[] { new NamePair("amount", "amount") }),
            DbColumnNames = new StringCollection { "amount", "name" },
        };
        var context = Place(action, "create table prices (amount real, name text); insert into prices values (1.5, 'Ann'), (2, 'Bob')");
        action.FirstInput = new ActionMetaDataset(null) { Dataset = new Dataset(new[]
        {
            new Field("amount", Compression.compressCells(CancellationToken.None, new[] { Cell.NewNumber(1.5m) })),
        }) };

        var dataset = new Dataset(DispatchedRunnerTests.Dispatch(action, context).Fields);

        Assert.Equal(1, dataset.Length);
        Assert.Equal("Ann", dataset.RefCell(1, 0).ToString());
    }

    [Fact]
    public void A_custom_sql_command_run_through_the_dispatch_runs_its_statement_with_the_parameter_inserted()
    {
        var action = new SqlCommandAction { CommandType = SqlCommandType.Custom };
        action.CommandCustom.Statement = "insert into people values (7, '{who}')";
        var context = Place(action);
        var who = new TextParameter("who", "Dee");
        context.Model.Parameters.Add(who);
        Parameters.EvaluateParameter(who);

        var result = DispatchedRunnerTests.Dispatch(action, context);

        Assert.Equal(new[] { "id", "name" }, Array.ConvertAll(result.Fields, f => f.Name));
        Assert.Equal("Dee", _connector.ExecuteScalar("select name from people where id = 7"));
    }

    [Fact]
    public void A_sql_command_that_creates_a_table_makes_it_with_the_input_columns()
    {
        var action = new SqlCommandAction { CommandType = SqlCommandType.Create };
        action.CommandCreate.TableName = new TypifiedText("pets", TypifiedTextType.Text);
        action.CommandCreate.SimpleColumns.Add(new ExportColumn("id", ColumnType.Number));
        action.CommandCreate.SimpleColumns.Add(new ExportColumn("name", ColumnType.Text));
        var context = Place(action);
        // The programs store the data types map at their start (morph-cmd the empty one).
        lock (typeof(DataTypesMapStorage))
            if (!DataTypesMapStorage.IsDataTypesMapStored) DataTypesMapStorage.StoreDataTypesMap(new DataTypesMap());

        DispatchedRunnerTests.Dispatch(action, context);

        Assert.Equal("CREATE TABLE \"pets\" (\"id\" real, \"name\" text)", _connector.ExecuteScalar("select sql from sqlite_master where name = 'pets'"));
    }

    [Fact]
    public void A_sql_command_that_lists_table_fields_gives_a_row_per_column()
    {
        var action = new SqlCommandAction { CommandType = SqlCommandType.ListFields };
        action.CommandListFields.TableName = new TypifiedText("people", TypifiedTextType.Text);
        var context = Place(action);

        var dataset = new Dataset(DispatchedRunnerTests.Dispatch(action, context).Fields);

        Assert.Equal(new[] { "name", "type", "description" }, dataset.FieldNames);
        Assert.Equal(new[] { "id", "name" }, new[] { dataset.RefCell(0, 0).ToString(), dataset.RefCell(0, 1).ToString() });
    }

    [Fact]
    public async Task An_update_writes_the_matched_rows_and_passes_the_input_through()
    {
        var action = new UpdateDbAction
        {
            TableName = new TypifiedText("people", TypifiedTextType.Text),
            MatchingColumns = new MatchingDbColumnCollection(new[] { new MatchingDbColumn("id", "id") }),
            ColumnMappings = new ColumnMappingCollection(new[] { new NamePair("name", "name") }),
            EmptyValueHandlingOption = UpdateDbEmptyValueHandlingOption.UpdateNonEmpty,
        };
        var context = Place(action, "insert into people values (1, 'Ann'), (2, 'Bob')");

        var result = await ExportDb.updateDbCSharpTask(context, action);

        Assert.Same(((MetaDataset)action.FirstInput).Dataset.Fields, result.Fields);
        Assert.Equal("Anna", _connector.ExecuteScalar("select name from people where id = 1"));
        Assert.Equal("Bob", _connector.ExecuteScalar("select name from people where id = 2"));
    }

    [Fact]
    public async Task An_update_matches_a_table_column_on_an_input_column_of_another_name()
    {
        var action = new UpdateDbAction
        {
            TableName = new TypifiedText("people", TypifiedTextType.Text),
            MatchingColumns = new MatchingDbColumnCollection(new[] { new MatchingDbColumn("id", "key") }),
            ColumnMappings = new ColumnMappingCollection(new[] { new NamePair("name", "name") }),
        };
        var context = Place(action, "insert into people values (1, 'Ann'), (2, 'Bob')");
        action.FirstInput = new ActionMetaDataset(null) { Dataset = new Dataset(new[]
        {
            new Field("key", Compression.compressCells(CancellationToken.None, new[] { Cell.NewNumber(2m) })),
            new Field("name", Compression.compressCells(CancellationToken.None, new[] { Cell.NewText("Bea") })),
        }) };

        await ExportDb.updateDbCSharpTask(context, action);

        Assert.Equal("Ann", _connector.ExecuteScalar("select name from people where id = 1"));
        Assert.Equal("Bea", _connector.ExecuteScalar("select name from people where id = 2"));
    }

    [Fact]
    public async Task A_failed_update_batch_of_twenty_is_retried_row_by_row_and_names_the_failing_row()
    {
        var action = new UpdateDbAction
        {
            TableName = new TypifiedText("people", TypifiedTextType.Text),
            MatchingColumns = new MatchingDbColumnCollection(new[] { new MatchingDbColumn("id", "id") }),
            ColumnMappings = new ColumnMappingCollection(new[] { new NamePair("name", "name") }),
            EmptyValueHandlingOption = UpdateDbEmptyValueHandlingOption.WriteNulls,
            BatchSize = 20,
        };
        var context = Place(action, "insert into people values (1, 'Ann'), (2, 'Bob')");

        var error = await Assert.ThrowsAnyAsync<Exception>(() => ExportDb.updateDbCSharpTask(context, action));

        Assert.StartsWith("Unable to update 2.", error.Message);
    }

    [Fact]
    public async Task An_export_that_flags_batches_writes_the_good_rows_and_returns_the_error_column()
    {
        var action = new ExportDbAction
        {
            TableName = new TypifiedText("people", TypifiedTextType.Text),
            BatchSize = 1,
            BatchFailureOption = ExportDbBatchFailureOption.FlagBatches,
        };
        var context = Place(action);

        var result = await ExportDb.exportDbCSharpTask(context, action);

        Assert.Equal(new[] { "id", "name", DatasetModule.SysColErrors }, new Dataset(result.Fields).FieldNames);
        Assert.Equal("Anna", _connector.ExecuteScalar("select name from people"));
        Assert.Equal(1L, Convert.ToInt64(_connector.ExecuteScalar("select count(*) from people")));
    }

    [Fact]
    public async Task A_failed_batch_of_twenty_is_retried_row_by_row_and_names_the_failing_row()
    {
        var action = new ExportDbAction { TableName = new TypifiedText("people", TypifiedTextType.Text), BatchSize = 20 };
        var context = Place(action);

        var error = await Assert.ThrowsAnyAsync<Exception>(() => ExportDb.exportDbCSharpTask(context, action));

        Assert.StartsWith("Row 2: ", error.Message);
    }

    [Fact]
    public async Task A_flagged_batch_with_a_value_of_the_wrong_type_names_the_column_type_and_the_row()
    {
        var action = new ExportDbAction
        {
            TableName = new TypifiedText("people", TypifiedTextType.Text),
            BatchSize = 1,
            BatchFailureOption = ExportDbBatchFailureOption.FlagBatches,
            ColumnTypeMismatchOption = ExportDbColumnTypeMismatchOption.FailBatch,
        };
        var context = Place(action);
        action.FirstInput = new ActionMetaDataset(null) { Dataset = new Dataset(new[]
        {
            new Field("id", Compression.compressCells(CancellationToken.None, new[] { Cell.NewText("x") })),
            new Field("name", Compression.compressCells(CancellationToken.None, new[] { Cell.NewText("Cy") })),
        }) };

        var result = await ExportDb.exportDbCSharpTask(context, action);

        Assert.Contains("[id] contains badly formatted value for target column of type Number at row 1", new Dataset(result.Fields).GetField(DatasetModule.SysColErrors)[0].ToString());
    }
}
