/*
 * Turns a 'from..till' string into a date range: the TypeConverter attribute ties the type to the
 * converter below, which splits on '..' and parses each end as a day.
 */
using System.ComponentModel;
using System.Globalization;

namespace Morph.Server.Dto.Boards;

[TypeConverter(typeof(DateRangeIssueFilterDtoConverter))]
public class DateRangeIssueFilterDto
{
    public DateTime From { get; set; }
    public DateTime Till { get; set; }
}

public class DateRangeIssueFilterDtoConverter : TypeConverter
{
    public override bool CanConvertFrom(ITypeDescriptorContext? context, Type sourceType)
        => sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);

    public override object? ConvertFrom(ITypeDescriptorContext? context, CultureInfo? culture, object? value)
    {
        // Null or any non-string input throws FormatException instead of reaching the base
        // converter.
        if (value is not string str) throw new FormatException("Due date range must be a string");

        var parts = str.Split("..", StringSplitOptions.TrimEntries);
        // Exactly two trimmed parts are required, so 'a..b..c' fails; each part must match
        // yyyy-MM-dd, or ParseExact throws.
        if (parts.Length != 2) throw new FormatException($"Expected 'from..till' for a due date range string, got '{str}'.");
        var from = DateTime.ParseExact(parts[0], "yyyy-MM-dd", CultureInfo.InvariantCulture);
        var till = DateTime.ParseExact(parts[1], "yyyy-MM-dd", CultureInfo.InvariantCulture);
        return new DateRangeIssueFilterDto { From = from, Till = till };
    }
}
