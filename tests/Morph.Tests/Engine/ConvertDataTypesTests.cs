using System;
using System.Linq;
using Morph.CSContracts;
using Morph.Engine;
using Morph.FSContracts;
using Xunit;

namespace Morph.Tests.Engine;

// The date/time format that the desktop's Text to date column command (ActionAccelerator.AddConvertDataTypesAction)
// gives the convert step it adds: the one format that reads the text dates of the selected columns.
public class ConvertDataTypesTests
{
    private static Dataset Shipped(params string[] texts) =>
        new(new[] { new Field("Shipped", new UncompressedColumn(texts.Select(Cell.NewText).ToArray())) });

    [Fact]
    public void Text_to_date_detects_the_one_format_that_reads_the_text_dates()
    {
        var detected = ConvertDataTypes.detectFormats(Shipped("2024-01-31", "", "2024-02-15"), new[] { "Shipped", "Missing" }, DataTypeConversion.TextToDate);

        Assert.Equal(Tuple.Create(true, "yyyy-MM-dd"), detected);
        // Day and month both below 13 read either way round: no one format, so the step waits for the user's.
        Assert.Equal(Tuple.Create(false, string.Empty),
            ConvertDataTypes.detectFormats(Shipped("01/02/2024", "03/04/2024"), new[] { "Shipped" }, DataTypeConversion.TextToDate));
    }
}
