namespace Morph.DataDrivers.PowerBi
{
	using Morph.CSContracts;
	using Morph.CSContracts.Util;
	using Morph.DataServices;
	using Morph.FSContracts;

	/// <summary>
	/// Accepts empty cells and cells that ContractsUtil.IsCellOADate accepts; anything else fails.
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
			if (ContractsUtil.IsCellOADate(cell))
			{
				return true;
			}
			return base.Fail(string.Concat("It's a Date column, but the ", this.WriteFoundMistake(cell, null), " ", this.SuggestTryToConvert(base.PowerBiColumnType)));
		}
	}
}
