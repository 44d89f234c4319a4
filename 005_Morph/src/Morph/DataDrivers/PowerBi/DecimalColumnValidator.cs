/*
 * Decimal-column rule. It accepts empty and numeric cells with no range or precision check. A
 * text, boolean or error cell makes Fail throw with the value found and a hint to convert the
 * column.
 */
namespace Morph.DataDrivers.PowerBi
{
	using Morph.CSContracts;
	using Morph.CSContracts.Util;
	using Morph.FSContracts;

	/// <summary>
	/// Accepts any number or empty cell, as the Double validator does.
	/// </summary>
	public sealed class DecimalColumnValidator : ColumnValidator
	{
		public DecimalColumnValidator(PowerBiColumnType powerBiColumnType, Field field) : base(powerBiColumnType, field)
		{
		}

		public override bool EachCellRule(Cell cell)
		{
			if (cell.IsNothing)
			{
				return true;
			}
			if (cell.IsNumber)
			{
				return true;
			}
			return base.Fail(string.Concat("It's a Decimal Number column, but the ", this.WriteFoundMistake(cell, null), " ", this.SuggestTryToConvert(base.PowerBiColumnType)));
		}
	}
}
