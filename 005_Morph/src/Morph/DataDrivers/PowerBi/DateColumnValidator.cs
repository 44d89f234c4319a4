/*
 * Date-column rule. Empty cells and numbers that pass the OA-date check are accepted. Any other
 * cell, such as text or a number outside the OA-date range, throws through Fail with a message
 * that suggests converting the column's type.
 */
namespace Morph.DataDrivers.PowerBi
{
	using Morph.CSContracts;
	using Morph.CSContracts.Util;
	using Morph.FSContracts;

	/// <summary>
	/// Accepts empty cells and numbers that are dates (OA dates).
	/// </summary>
	public sealed class DateColumnValidator : ColumnValidator
	{
		public DateColumnValidator(PowerBiColumnType powerBiColumnType, Field field) : base(powerBiColumnType, field)
		{
		}

		public override bool EachCellRule(Cell cell)
		{
			if (cell.IsNothing)
			{
				return true;
			}
			if (cell is Cell.Number number && ContractsUtil.IsOADate(number.Item))
			{
				return true;
			}
			return base.Fail(string.Concat("It's a Date column, but the ", this.WriteFoundMistake(cell, null), " ", this.SuggestTryToConvert(base.PowerBiColumnType)));
		}
	}
}
