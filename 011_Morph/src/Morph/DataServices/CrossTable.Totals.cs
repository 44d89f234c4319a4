using System.Threading;
using Morph.FSContracts;

namespace Morph.DataServices
{
	public static partial class CrossTable
	{
		internal sealed partial class PivotCellLoader
		{
			/// <summary>
			/// Row total for Sum and Count: the sum of one row across all data columns. Non-number
			/// cells are skipped, and a row with no numbers yields Nothing, as for the Min and Max
			/// totals. Cancellation is checked for every cell.
			/// </summary>
			public override Cell Invoke(int rowIndex)
			{
				decimal? total = null;
				for (int columnIndex = 0; columnIndex < columnCount; columnIndex++)
				{
					token.ThrowIfCancellationRequested();
					Cell cell = pivotFields[columnIndex][rowIndex];
					if (cell.IsNumber)
					{
						total = total.GetValueOrDefault() + ((Cell.Number)cell).Item;
					}
				}

				return total.HasValue ? Cell.NewNumber(total.Value) : Cell.Nothing;
			}
		}

		internal sealed partial class GroupCellLoader
		{
			/// <summary>
			/// Column total for Sum and Count: the sum of one data column over all rows, with the
			/// same rules as the row total.
			/// </summary>
			public override Cell Invoke(int fieldIndex)
			{
				decimal? total = null;
				for (int rowIndex = 0; rowIndex < columnLength; rowIndex++)
				{
					token.ThrowIfCancellationRequested();
					Cell cell = pivotFields[fieldIndex][rowIndex];
					if (cell.IsNumber)
					{
						total = total.GetValueOrDefault() + ((Cell.Number)cell).Item;
					}
				}

				return total.HasValue ? Cell.NewNumber(total.Value) : Cell.Nothing;
			}
		}
	}
}
