namespace Morph.DataDrivers.PowerBi
{
	using Morph.CSContracts;
	using Morph.CSContracts.Util;
	using Morph.FSContracts;

	/// <summary>
	/// Accepts empty cells and booleans.
	/// </summary>
	public sealed class BooleanColumnValidator : ColumnValidator
	{
		public BooleanColumnValidator(PowerBiColumnType powerBiColumnType, Field field) : base(powerBiColumnType, field)
		{
		}

		public override bool EachCellRule(Cell cell)
		{
			if (cell.IsNothing)
			{
				return true;
			}
			if (cell.IsBoolean)
			{
				return true;
			}
			return base.Fail(string.Concat("It's a Boolean column, but the ", this.WriteFoundMistake(cell, null), " ", this.SuggestTryToConvert(base.PowerBiColumnType)));
		}
	}
}
