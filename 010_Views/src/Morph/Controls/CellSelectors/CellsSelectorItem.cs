/*
 * Holds one cell as an entry of a selectable list. The constructor derives a one-line display
 * value from the cell and, for date or numeric formats only, a formatted text kept only when it
 * differs from the raw text.
 */
using Morph.CSContracts.Util;
using Morph.FSContracts;
using Morph.Wpf.Common.Utils;

namespace Morph.Controls.CellSelectors
{
    // Runtime item used by Morph.Controls.CellsSelector.
    //
    internal class CellsSelectorItem
    {
        public string Value { get; set; } = string.Empty;
        public string FormattedValue { get; set; } = string.Empty;

        // -- ctor --

        public CellsSelectorItem(Cell cell, ColumnFormat format)
            : this(cell, default, format)
        { }

        // -- ctor --

        public CellsSelectorItem(Cell cell, int? count, ColumnFormat format)
        {
            this.Cell = cell;
            var cellValue = WpfUtil.RemoveMnemonic(cell.ToString());
            // Error cells go through RemoveIfStartsWith with the error prefix, and other cells
            // through RemoveNewLines; both start from the text with mnemonics removed.
            Value = cell.IsError ? StringUtil.RemoveIfStartsWith(cellValue, ContractsUtil.CellErrorPrefix) : StringUtil.RemoveNewLines(cellValue);
            if (HasFormattedValue(format))
            {
                var formattedValue = WpfUtil.RemoveMnemonic(ContractsUtil.GetCellText(cell, format, null));
                // The comparison uses the raw cellValue, not Value. If the formatted text matches
                // the raw text, FormattedValue stays empty, so it is set only when formatting
                // changed something.
                FormattedValue = cellValue != formattedValue ? formattedValue : string.Empty;
            }
            // The shorter constructor passes default, so Count is null there.
            Count = count;
        }

        // -- Properties --

        public bool IsSelected { get; set; }
        public Cell Cell { get; set; }
        public bool IsMissing { get; set; }
        public int? Count { get; set; }

        // -- Functions --

        public static bool HasFormattedValue(ColumnFormat format)
        {
            return ContractsUtil.IsDateColumnFormat(format) || ContractsUtil.IsNumericColumnFormat(format);
        }
    }
}
