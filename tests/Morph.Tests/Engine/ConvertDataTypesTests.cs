using System;
using System.Linq;
using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.Engine;
using Morph.FSContracts;
using Xunit;
using static Morph.Tests.Engine.DispatchedRunnerTests;

namespace Morph.Tests.Engine;

// The date/time format that the desktop's Text to date column command (ActionAccelerator.AddConvertDataTypesAction)
// gives the convert step it adds: the one format that reads the text dates of the selected columns; and the step run
// through the engine's dispatch.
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

    // Text to number with a decimal comma and a point between thousands: the named column only; a text that reads as
    // no number keeps its value (KeepOriginal), an empty cell stays empty.
    [Fact]
    public void Convert_text_to_number_reads_the_separators_and_keeps_what_does_not_read()
    {
        var convert = new ConvertDataTypesAction(new[] { "Amount" }, DataTypeConversion.TextToNumber) { DecimalSeparator = DecimalSeparator.Comma, ThousandSeparator = ThousandSeparator.Point };
        var amount = Column("Amount", Cell.NewText("1.234,5"), Cell.NewText("n/a"), Cell.Nothing);

        var result = Dispatch(convert, Place(convert, Column("Note", Cell.NewText("1,5"), Cell.NewText("2"), Cell.Nothing), amount));

        Assert.Equal(new[] { Cell.NewText("1,5"), Cell.NewText("2"), Cell.Nothing }, Cells(result.Fields[0]));
        Assert.Equal(new[] { Cell.NewNumber(1234.5m), Cell.NewText("n/a"), Cell.Nothing }, Cells(result.Fields[1]));
    }

    // Text to date in the step's format gives the date's serial number; a text in another format becomes an error
    // value (GenerateError), and halts the run in Halt.
    [Fact]
    public void Convert_text_to_date_reads_the_format_and_fails_as_set()
    {
        var convert = new ConvertDataTypesAction(new[] { "Shipped" }, DataTypeConversion.TextToDate)
        {
            Format = new TypifiedText("dd.MM.yyyy", TypifiedTextType.Text), FailureOption = DataTypeConversionFailureOption.GenerateError,
        };
        var shipped = Column("Shipped", Cell.NewText("31.01.2024"), Cell.NewText("2024-01-31"));

        var result = Dispatch(convert, Place(convert, shipped));
        convert.FailureOption = DataTypeConversionFailureOption.Halt;

        Assert.Equal(Cell.NewNumber((decimal)new DateTime(2024, 1, 31).ToOADate()), result.Fields[0][0]);
        Assert.IsType<Cell.Error>(result.Fields[0][1]);
        Assert.Throws<Exception>(() => Dispatch(convert, Place(convert, shipped)));
    }
}
