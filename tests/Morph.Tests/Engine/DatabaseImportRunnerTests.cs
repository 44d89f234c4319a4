using System.IO;
using System.Threading;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Conditions;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Parameters;
using Morph.CSContracts.Queries;
using Morph.Engine;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.Engine;

// The import-database runner as the dispatch calls it, on a SQLite file the test writes.
public class DatabaseImportRunnerTests : System.IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("morph-importdb").FullName;

    public void Dispose() => Directory.Delete(_folder, true);

    private EvaluationContext Place(ImportSqlAction action)
    {
        var connector = new SQLiteDataConnector { FileName = Path.Combine(_folder, "sample.db"), Name = "conn" };
        SQLiteDataConnector.CreateDatabaseFile(connector.FileName);
        connector.ExecuteNonQuery("create table people (id integer, name text)");
        connector.ExecuteNonQuery("insert into people values (1, 'Ann'), (2, 'Bob')");
        var project = new Project();
        var table = new Table("T");
        project.StartModule.Groups[0].Tables.Add(table);
        table.Actions.Add(action);
        action.SetDataConnectorReference("conn", true);
        var config = new RunSessionConfig(new DataConnectorCollection { connector }, null, null, null, null, null);
        return new EvaluationContext(new Model(project.StartModule), config, CancellationToken.None, null, "test");
    }

    [Fact]
    public void A_sql_query_imports_the_rows_of_the_database()
    {
        var action = new ImportSqlAction(new Query("select id, name from people order by id"));

        var result = ImportDb.Run(Place(action), action);

        var dataset = new Dataset(result.Fields);
        Assert.Equal(new[] { "id", "name" }, dataset.FieldNames);
        Assert.Equal(new[] { Cell.NewText("Ann"), Cell.NewText("Bob") }, new[] { dataset.RefCell(1, 0), dataset.RefCell(1, 1) });
        Assert.Empty(result.Warnings);
    }

    [Fact]
    public void A_builder_query_that_limits_unsorted_rows_warns()
    {
        var model = new SqlQueryModel { SelectAllRows = false, Rows = new TypifiedNumber(1) };
        model.TableName = new TypifiedText("people");
        model.SelectItems.Add(new SqlSelectItem("name"));
        var action = new ImportSqlAction(new Query(model));

        var result = ImportDb.Run(Place(action), action);

        Assert.Single(result.Warnings);
        Assert.Equal(1, new Dataset(result.Fields).Length);
    }

    [Fact]
    public void A_builder_query_with_a_where_condition_does_not_warn()
    {
        var model = new SqlQueryModel { SelectAllRows = false, Rows = new TypifiedNumber(1) };
        model.TableName = new TypifiedText("people");
        model.SelectItems.Add(new SqlSelectItem("name"));
        model.WhereConditionTree = ConditionTree.CreateWithSingleCondition(ConditionColumn.CreateModel("name", DbColumnType.Text, false), new ConditionEquals { Value = new ConditionValue(ConditionValueType.Null) });
        var action = new ImportSqlAction(new Query(model));

        var result = ImportDb.Run(Place(action), action);

        Assert.Empty(result.Warnings);
        Assert.Equal(0, new Dataset(result.Fields).Length);
    }

    [Fact]
    public void A_builder_query_with_a_greater_than_condition_reads_back_from_the_project_and_keeps_the_rows_above()
    {
        var model = new SqlQueryModel();
        model.TableName = new TypifiedText("people");
        model.SelectItems.Add(new SqlSelectItem("name"));
        model.WhereConditionTree = ConditionTree.CreateWithSingleCondition(ConditionColumn.CreateModel("id", DbColumnType.Number, false),
            new ConditionGreater { Value = new ConditionValue("1", ConditionValueType.Value, ConditionValueDataType.Number) });
        var query = new Query();
        query.Read(new Query(model).Save());
        var action = new ImportSqlAction(query);

        var result = ImportDb.Run(Place(action), action);

        var dataset = new Dataset(result.Fields);
        Assert.Equal(new[] { Cell.NewText("Bob") }, new[] { dataset.RefCell(0, 0) });
        Assert.Equal(1, dataset.Length);
    }

    [Fact]
    public void A_builder_query_with_an_in_condition_on_a_parameter_keeps_the_rows_of_the_values_selected_in_it()
    {
        var model = new SqlQueryModel();
        model.TableName = new TypifiedText("people");
        model.SelectItems.Add(new SqlSelectItem("name"));
        model.WhereConditionTree = ConditionTree.CreateWithSingleCondition(ConditionColumn.CreateModel("id", DbColumnType.Number, false),
            new ConditionIn { ListType = ConditionListType.Parameter, ParameterName = "ids" });
        var action = new ImportSqlAction(new Query(model));
        var context = Place(action);
        var ids = new MultipleChoiceParameter("ids", "2");
        ids.Values.Add(new ParameterValueListItem("1"));
        ids.Values.Add(new ParameterValueListItem("2"));
        context.Model.Parameters.Add(ids);
        Parameters.EvaluateParameter(ids);

        var result = ImportDb.Run(context, action);

        var dataset = new Dataset(result.Fields);
        Assert.Equal(1, dataset.Length);
        Assert.Equal(Cell.NewText("Bob"), dataset.RefCell(0, 0));
    }

    [Fact]
    public void A_builder_query_with_an_in_condition_on_values_picked_from_the_list_keeps_the_rows_of_those_values()
    {
        var model = new SqlQueryModel();
        model.TableName = new TypifiedText("people");
        model.SelectItems.Add(new SqlSelectItem("id"));
        model.WhereConditionTree = ConditionTree.CreateWithSingleCondition(ConditionColumn.CreateModel("name", DbColumnType.Text, false),
            new ConditionIn { ListType = ConditionListType.List, Values = new CellSet(new[] { Cell.NewText("Bob") }), ValueDataType = ConditionValueDataType.Text });
        var action = new ImportSqlAction(new Query(model));

        var result = ImportDb.Run(Place(action), action);

        var dataset = new Dataset(result.Fields);
        Assert.Equal(1, dataset.Length);
        Assert.Equal(Cell.NewNumber(2m), dataset.RefCell(0, 0));
    }

    [Fact]
    public void A_builder_query_summing_a_column_gives_the_sum()
    {
        var model = new SqlQueryModel();
        model.TableName = new TypifiedText("people");
        model.SelectItems.Add(new SqlSelectItem("id", SqlSortOrder.None, SqlAggregationType.Sum));
        var action = new ImportSqlAction(new Query(model));

        var result = ImportDb.Run(Place(action), action);

        Assert.Equal(Cell.NewNumber(3m), new Dataset(result.Fields).RefCell(0, 0));
    }
}
