namespace Morph.DataDrivers.PowerBi
{
	using Morph.CSContracts;
	using Morph.DataServices;
	using Morph.FSContracts;
	using System;

	/// <summary>
	/// Accepts empty cells and numbers with at most 4 decimal places.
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
			Cell.Number item = cell as Cell.Number;
			if (item is Cell.Number)
			{
				// Rounding to 4 places leaves 1.2345 unchanged and accepted, but turns 0.95555
				// into 0.9556, so it fails.
				if (Math.Round(item.Item, 4) == item.Item)
				{
					return true;
				}
				return base.Fail(string.Concat("It's a Decimal number column, but the ", this.WriteFoundMistake(cell, "has a fractional part with more than 4 decimal places. For example, 0.95555 cannot be represented"), " ", this.SuggestTryToConvert(base.PowerBiColumnType)));
			}
			return base.Fail(string.Concat("It's a Decimal number column, but the ", this.WriteFoundMistake(cell, null), " ", this.SuggestTryToConvert(base.PowerBiColumnType)));
		}
	}
}
