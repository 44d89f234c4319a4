/*
 * Checks each cell of a field bound to a Power BI string column, through the ColumnValidator base.
 * A cell is accepted when it is empty or when it is text no longer than the configured limit.
 */
using Morph.CSContracts;
using Morph.FSContracts;

namespace Morph.DataDrivers.PowerBi
{
    public sealed class StringColumnValidator : ColumnValidator
    {
        private readonly int maxStringLength;

        public StringColumnValidator(
            PowerBiColumnType powerBiColumnType,
            Field field,
            int maxStringLength) :
            base(powerBiColumnType, field)
        {
            this.maxStringLength = maxStringLength;
        }

        /// <summary>
        /// Cells with IsNothing set pass, and so do text cells holding null. Text passes when its
        /// length is at most maxStringLength, so with a limit of 10 a 10-character string passes
        /// and an 11-character string fails. A non-text cell fails with a hint from
        /// SuggestTryToConvert.
        /// </summary>
        public override bool EachCellRule(Cell cell)
        {
            if (cell.IsNothing)
            {
                return true;
            }
            if (cell is Cell.Text text)
            {
                var str = text.Item;
                if (str == null)
                {
                    return true;
                }
                // Length counts UTF-16 code units, so a character outside the Basic Multilingual
                // Plane counts as two.
                if (str.Length <= maxStringLength)
                {
                    return true;
                }
                return Fail($"Field must consist of strings not longer than {maxStringLength} characters but observed a string of {str.Length} characters. {SuggestTryToConvert(PowerBiColumnType)}");
            }
            return Fail($"Field must consist of string values. Found {WriteFoundMistake(cell, null)}. " + SuggestTryToConvert(PowerBiColumnType));
        }
    }
}
