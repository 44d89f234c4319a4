namespace Morph.DataDrivers.PowerBi
{
	using Morph.CSContracts;
	using Morph.CSContracts.Util;
	using Morph.DataServices;
	using Morph.FSContracts;
	using System;

	/// <summary>
	/// Accepts empty cells and whole numbers that lie inside the long range.
	/// </summary>
	public sealed class Int64ColumnValidator : ColumnValidator
	{
		public Int64ColumnValidator(PowerBiColumnType powerBiColumnType, Field field) : base(powerBiColumnType, field)
		{
		}

		private static readonly decimal minValue = new decimal(long.MinValue);

		private static readonly decimal maxValue = new decimal(long.MaxValue);

		public override bool EachCellRule(Cell cell)
		{
			if (cell.IsNothing)
			{
				return true;
			}
			if (!cell.IsNumber)
			{
				return base.Fail(string.Concat("It's an Integer Number (Int64), but the ", this.WriteFoundMistake(cell, null), " ", this.SuggestTryToConvert(base.PowerBiColumnType)));
			}
			decimal item = (cell as Cell.Number).Item;
			// The bounds are inclusive, so exactly long.MinValue and long.MaxValue are accepted as
			// well.
			if (item < Int64ColumnValidator.minValue || item > Int64ColumnValidator.maxValue)
			{
				return base.Fail(string.Concat("It's an Integer Number (Int64), but the ", this.WriteFoundMistake(cell, "is beyond the range that can be represented. Int64 allows values between -9,223,372,036,854,775,808 to 9,223,372,036,854,775,807"), " ", this.SuggestTryToConvert(base.PowerBiColumnType)));
			}
			// A value that differs from its truncation has a fractional part; a whole value such as
			// 5.0 (scale 1) passes.
			if (!NumberUtil.IsWholeNumber(item))
			{
				string strs = this.WriteFoundMistake(cell, "has a decimal part and cannot be represented as integer");
				return base.Fail(string.Concat("It's an Integer Number (Int64), but the ", strs, " ", this.SuggestTryToConvert(base.PowerBiColumnType), "."));
			}
			// A cell that reaches here holds a whole value, so this result decides acceptance without
			// throwing.
			return NumberUtil.IsWholeNumber(item);
		}
	}
}
