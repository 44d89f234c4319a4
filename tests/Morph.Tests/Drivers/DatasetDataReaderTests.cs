using System;
using Morph.CSContracts;
using Morph.CSContracts.Database;
using Morph.DataDrivers.Database.Helpers;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.Drivers;

// The reader the SQL Server bulk export streams rows through.
public class DatasetDataReaderTests
{
    [Fact]
    public void Cells_are_given_as_the_mapped_column_types_want_them()
    {
        var id = Guid.NewGuid();
        var dataset = new Dataset(new[]
        {
            new Field("Id", new UncompressedColumn(new[] { Cell.NewText(id.ToString()), Cell.NewText("not a guid") })),
            new Field("Note", new UncompressedColumn(new[] { Cell.NewNumber(7m), Cell.Nothing })),
        });
        var reader = new DatasetDataReader(dataset, new[]
        {
            new DbColumnMapping { FieldName = "Id", FieldIndex = 0, DbColumnType = DbColumnType.UUID },
            new DbColumnMapping { FieldName = "Note", FieldIndex = 1, DbColumnType = DbColumnType.Other },
        });

        Assert.True(reader.Read());
        Assert.Equal(id, reader.GetValue(0));
        Assert.Equal("7", reader.GetValue(1));
        Assert.True(reader.Read());
        Assert.Throws<CellExportException>(() => reader.GetValue(0));
        Assert.True(reader.IsDBNull(1));
        Assert.False(reader.Read());
    }
}
