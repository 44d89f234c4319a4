using System;
using Morph.CSContracts.Database;
using Morph.CSContracts.Database.SqlDialects;
using Morph.CSContracts;
using Morph.CSContracts.AdvancedDataTypes;
using Morph.DataServices;
using Xunit;

namespace Morph.Tests.CSContracts;

// The type a new database table's column gets from its column kind, per dialect, as the table definition asks for it.
public class TableColumnTypeTests
{
    [Theory]
    [InlineData(typeof(AthenaDialect))]
    [InlineData(typeof(HiveDialect))]
    public void A_new_table_gets_the_dialects_own_types_for_text_numbers_and_dates(Type dialectType)
    {
        var dialect = (SqlDialectBase)Activator.CreateInstance(dialectType)!;

        var definition = DbTableDefinition.Create(new DbTable("s", "t"),
            new[] { ("name", ColumnType.Text), ("amount", ColumnType.Number), ("day", ColumnType.Date) }, dialect, null);

        Assert.Equal(new[] { ("name", "VARCHAR(255)"), ("amount", "DOUBLE"), ("day", "DATE") }, definition.Columns);
    }

    // The catalogs give type names in capitals (the lookup upper-cases them anyway).
    [Theory]
    [InlineData(typeof(RedshiftDialect))]
    [InlineData(typeof(SapHanaDialect))]
    public void A_table_column_read_back_gets_the_kind_its_database_type_names(Type dialectType)
    {
        var dialect = (SqlDialectBase)Activator.CreateInstance(dialectType)!;

        Assert.Equal(new[] { DbColumnType.Number, DbColumnType.Text, DbColumnType.Date, DbColumnType.DateTime },
            Array.ConvertAll(new[] { "INTEGER", "VARCHAR(20)", "DATE", "TIMESTAMP" }, dialect.GetColumnType));
    }

    [Fact]
    public void A_varchar_column_read_back_from_DuckDB_is_text()
    {
        Assert.Equal(DbColumnType.Text, new DuckDbDialect().GetColumnType("VARCHAR"));
    }

    [Fact]
    public void Advanced_column_definitions_saved_and_read_back_give_the_table_their_types()
    {
        var dialect = new MySqlDialect();
        var columns = new AdvancedColumnCollection
        {
            new AdvancedColumn("amount", DataTypeDefinition.CreateWithIntParameters(dialect, "DECIMAL", 12, 3), true, false),
            new AdvancedColumn("shape", "GEOMETRY"),
        };

        var read = new AdvancedColumnCollection();
        read.Read(columns.Save("Columns"));

        Assert.Equal(new[] { ("amount", "DECIMAL(12, 3) NOT NULL"), ("shape", "GEOMETRY") }, DbTableDefinition.Create("t", read, dialect).Columns);
    }
}
