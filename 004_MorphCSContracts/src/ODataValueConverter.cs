/*
 * Turns cells into values for an OData export of a given type. The typed branches convert only
 * when the cell is of the matching kind, and for dates only when it passes Helper.canBeDate. Any
 * other cell passes through with its raw value.
 */
using System;
using System.Globalization;
using Morph.FSContracts;

namespace Morph.CSContracts
{
    public static class ODataValueConverter
    {
        /// <summary>
        /// Enum.TryParse here is case-sensitive and also accepts numeric strings. Null or unknown
        /// names fall back to String.
        /// </summary>
        public static ODataExportType ParseType(string value)
        {
            return Enum.TryParse(value, out ODataExportType result) ? result : ODataExportType.String;
        }

        public static object? ToODataValue(Cell cell, ODataExportType type)
        {
            // The Int64 cast truncates toward zero, so 2.9 becomes 2, and it throws
            // OverflowException outside the long range. Decimal becomes double, and the two date
            // types use OLE Automation dates read as UTC.
            return type switch
            {
                ODataExportType.Int64 => cell is Cell.Number num1
                  ? (long)num1.Item : ToJsonValue(cell),

                ODataExportType.Decimal => cell is Cell.Number num
                  ? (double)num.Item : ToJsonValue(cell),

                ODataExportType.Boolean => cell is Cell.Boolean flag
                  ? flag.Item : ToJsonValue(cell),

                ODataExportType.Date => cell is Cell.Number numDate && Helper.canBeDate(numDate.Item)
                  ? DateTime.FromOADate((double)numDate.Item).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)
                  : ToJsonValue(cell),

                ODataExportType.DateTimeOffset => cell is Cell.Number numDateOffset && Helper.canBeDate(numDateOffset.Item)
                  ? new DateTimeOffset(DateTime.SpecifyKind(DateTime.FromOADate((double)numDateOffset.Item), DateTimeKind.Utc))
                  : ToJsonValue(cell),

                ODataExportType.Guid => cell is Cell.Text textGuid && Guid.TryParse(textGuid.Item, out var guid)
                  ? guid
                  : ToJsonValue(cell),

                ODataExportType.String => ToTextValue(cell),

                _ => ToJsonValue(cell),
            };
        }

        /// <summary>
        /// Numbers use the invariant culture, so 1.5 stays "1.5" in any locale. Booleans become
        /// lowercase text, and any other kind becomes null.
        /// </summary>
        private static string? ToTextValue(Cell cell)
        {
            return cell switch
            {
                Cell.Text text => text.Item,
                Cell.Number number => number.Item.ToString(CultureInfo.InvariantCulture),
                Cell.Boolean flag => flag.Item ? "true" : "false",
                _ => null,
            };
        }
        /// <summary>
        /// Keeps each value's own type, so a number stays decimal here, while the Decimal branch
        /// casts it to double.
        /// </summary>
        private static object? ToJsonValue(Cell cell)
        {
            return cell switch
            {
                Cell.Text text => text.Item,
                Cell.Number number => number.Item,
                Cell.Boolean flag => flag.Item,
                _ => null,
            };
        }
    }
}
