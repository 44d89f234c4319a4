/*
 * Double-column rule with the same checks as the Decimal rule. Any number or empty cell passes,
 * and every other cell throws a message that names the Double Number type.
 */
namespace Morph.DataDrivers.PowerBi
{
	using Morph.CSContracts;
	using Morph.DataServices;
	using Morph.FSContracts;
	using System;

	public sealed class DoubleColumnValidator : ColumnValidator
	{
		public DoubleColumnValidator(PowerBiColumnType powerBiColumnType, Field field) : base(powerBiColumnType, field)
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
			return base.Fail(string.Concat("It's a Double Number column, but the ", this.WriteFoundMistake(cell, null), " ", this.SuggestTryToConvert(base.PowerBiColumnType)));
		}
	}
}
