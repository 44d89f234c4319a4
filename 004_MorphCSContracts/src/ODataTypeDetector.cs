/*
 * Infers an OData export type for a column by testing sampled cells against an ordered list of
 * rules. Each non-empty cell removes the rules it fails, and the first rule still standing wins.
 * When no cells are sampled or no rule survives, String is returned and flagged as any type.
 */
using System;
using System.Linq;
using Morph.FSContracts;

namespace Morph.CSContracts
{
    public static class ODataTypeDetector
    {
        /// <summary>
        /// Order matters because the first survivor is taken: a Text sample of "abc" and "x" leaves
        /// only String, and a Boolean cell after Text also removes Guid, which leaves String.
        /// </summary>
        private static readonly (ODataExportType type, Func<Cell, bool> predicate)[] _typeRules =
        {
            (ODataExportType.DateTimeOffset, cell =>
                cell is Cell.Number num
                && num.Item >= -Helper.timeDiffForOACaseDates
                && num.Item <= Helper.maxDate),

            (ODataExportType.Date, cell =>
                cell is Cell.Number num
                && num.Item >= -Helper.timeDiffForOACaseDates
                && num.Item <= Helper.maxDate),

            (ODataExportType.Int64, cell =>
                cell is Cell.Number num && !double.IsNaN((double)num.Item) && Math.Abs(num.Item) <= long.MaxValue && num.Item == decimal.Truncate(num.Item)),

            (ODataExportType.Decimal, cell =>
                cell is Cell.Number),

            (ODataExportType.Boolean, cell =>
                cell is Cell.Boolean),

            (ODataExportType.Guid, cell =>
                        cell is Cell.Text text && Guid.TryParse(text.Item, out _)),

            (ODataExportType.String, cell =>
                cell is Cell.Text or Cell.Number or Cell.Boolean)
        };

        /// <summary>
        /// Detects the basic export type by sampling values from the field.
        /// </summary>
        public static (bool HasNothingInSampledValues, bool IsAnyType, ODataExportType ExportType) DetectBasicExportType(Field field, int sampleSize = 80)
        {
            // A null or empty field gives the default tuple: both flags false and the enum's
            // default value.
            if (field is null || field.Length == 0)
            {
                return default;
            }

            var hasNothing = field.Column.HasNothing;
            var sample = field.Sample(sampleSize, true);

            return DetectBasicExportType(hasNothing, sample);
        }

        /// <summary>
        /// Detects export type from array of cells.
        /// </summary>
        public static (bool HasNothingInSampledValues, bool IsAnyType, ODataExportType ExportType) DetectBasicExportType(bool hasNothing, Cell[] sample)
        {
            if (sample.Length == 0)
            {
                return (hasNothing, true, ODataExportType.String);
            }

            // Works on a copy, so removing rules never touches the shared static array.
            var candidates = _typeRules.ToList();

            foreach (var cell in sample)
            {
                if (cell.IsNothing)
                {
                    continue;
                }

                candidates.RemoveAll(rule => !rule.predicate(cell));

                // Stops early once no rule is left, since later cells cannot add any back.
                if (candidates.Count == 0)
                {
                    break;
                }
            }

            if (candidates.Count > 0)
            {
                return (hasNothing, false, candidates.First().type);
            }

            // Reached only when a cell is not Text, Number or Boolean, because the String rule
            // accepts all three.
            return (hasNothing, true, ODataExportType.String);
        }
    }
}
