/*
 * Base for the per-type column validators. A subclass implements EachCellRule, which returns true
 * for an acceptable cell and otherwise calls Fail, which throws instead of returning.
 * WriteFoundMistake and SuggestTryToConvert build the two halves of that error message. The field
 * given at construction is used only to decide whether a number should be shown as a date.
 */
namespace Morph.DataDrivers.PowerBi
{
	using Morph.CSContracts;
	using Morph.CSContracts.Util;
	using Morph.DataServices;
	using Morph.FSContracts;
	using System;
	using System.Linq;

	public abstract class ColumnValidator
	{
		private readonly Field field;

		private readonly PowerBiColumnType powerBiColumnType;

		public abstract bool EachCellRule(Cell cell);

		protected ColumnValidator(PowerBiColumnType powerBiColumnType, Field field) : base()
		{
			this.field = field;
			this.powerBiColumnType = powerBiColumnType;
		}

		protected PowerBiColumnType PowerBiColumnType
		{
			get
			{
				return this.powerBiColumnType;
			}
		}

		/// <summary>
		/// This method never returns. Its bool return type lets a rule write "return Fail(...)" in
		/// a method that must return bool.
		/// </summary>
		protected bool Fail(string errorMessage)
		{
			throw new Exception(errorMessage);
		}

		protected string WriteFoundMistake(Cell cell, string posttext = null)
		{
			string strs = string.Empty;
			if (cell is Cell.Text text)
			{
				strs = string.Concat("a text '", text.Item, "'");
			}
			else if (cell is Cell.Boolean boolean)
			{
				strs = $"a bool '{boolean.Item}'";
			}
			else if (cell is Cell.Error error)
			{
				strs = string.Concat("an error '", error.Item, "'");
			}
			else if (cell is Cell.Number number)
			{
				// A number is shown as a short date only when the column format is a date format
				// and the value passes the OA-date check; otherwise the raw number is printed.
				if (ContractsUtil.IsDateColumnFormat(this.field.MetaColumn.Format) && ContractsUtil.IsOADate(number.Item))
				{
					strs = string.Concat("a date '", DateTime.FromOADate((double)number.Item).ToShortDateString(), "'");
				}
				else
				{
					strs = $"number '{number.Item}'";
				}
			}
			else if (cell.IsNothing)
			{
				strs = "an empty value";
			}
			else
			{
				// Any cell kind not handled above throws NotSupportedException instead of
				// producing a message.
				throw new NotSupportedException();
			}
			// With posttext "is too big" and a number cell holding 5, the result is "found number
			// '5' is too big.". Without posttext it is "found number '5'.".
			posttext = (posttext != null ? string.Concat(" ", posttext) : null);
			return string.Concat("found ", strs, posttext, ".");
		}

		protected string SuggestTryToConvert(PowerBiColumnType columnType)
		{
			string enumDescription = EnumUtil.GetEnumDescription(columnType);
			return string.Concat("Try to convert the column to Power BI type '", enumDescription, "'");
		}
	}
}
