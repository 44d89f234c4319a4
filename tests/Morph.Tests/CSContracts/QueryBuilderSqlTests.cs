using Morph.CSContracts;
using Morph.CSContracts.Conditions;
using Morph.CSContracts.Database;
using Morph.CSContracts.Database.SqlDialects;
using Morph.CSContracts.Queries;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.CSContracts;

// The SQL a dialect writes for a query-builder model, as the database import sends it.
public class QueryBuilderSqlTests
{
    [Fact]
    public void An_equals_condition_compares_with_the_single_equals_sign_of_SQL()
    {
        // The reader sets the flag once it knows the columns' types.
        var model = new SqlQueryModel { AreColumnAndExpressionTypesValid = true };
        model.TableName = new TypifiedText("people");
        model.SelectItems.Add(new SqlSelectItem("name"));
        model.WhereConditionTree = ConditionTree.CreateWithSingleCondition(ConditionColumn.CreateModel("id", DbColumnType.Number, false),
            new ConditionEquals { Value = new ConditionValue("2", ConditionValueType.Value, ConditionValueDataType.Number) });

        string sql = new PostgreSqlDialect().GenerateSql(new SqlQueryModelWrapper(model), true);

        Assert.EndsWith("WHERE \"id\" = 2", sql.Trim());
    }

    // Without inserted parameters (the SQL the query builder shows, a view's definition) a typed list still holds its values.
    [Fact]
    public void An_in_condition_on_typed_values_keeps_them_when_parameters_are_not_inserted()
    {
        var model = new SqlQueryModel { AreColumnAndExpressionTypesValid = true };
        model.TableName = new TypifiedText("people");
        model.SelectItems.Add(new SqlSelectItem("name"));
        model.WhereConditionTree = ConditionTree.CreateWithSingleCondition(ConditionColumn.CreateModel("id", DbColumnType.Number, false),
            new ConditionIn { ListType = ConditionListType.Manual, Values = new CellSet(new[] { Cell.NewNumber(2m) }), ValueDataType = ConditionValueDataType.Number });

        string sql = new PostgreSqlDialect().GenerateSql(new SqlQueryModelWrapper(model), false);

        Assert.EndsWith("WHERE \"id\" IN (2)", sql.Trim());
    }

    // Access keeps the row limit in the ordered query itself, so TOP takes the first rows of that order.
    [Fact]
    public void An_access_row_limit_takes_the_first_rows_of_the_order()
    {
        var model = new SqlQueryModel { AreColumnAndExpressionTypesValid = true, SelectAllRows = false, Rows = new TypifiedNumber(5) };
        model.TableName = new TypifiedText("people");
        model.SelectItems.Add(new SqlSelectItem("name", SqlSortOrder.Ascending, SqlAggregationType.None));

        string sql = new AccessDialect().GenerateSql(new SqlQueryModelWrapper(model), true);

        Assert.Equal("SELECT TOP 5 [name] FROM [people] ORDER BY [name] ASC", sql.Trim());
    }
}
