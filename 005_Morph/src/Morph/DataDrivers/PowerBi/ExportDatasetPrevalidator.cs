/*
 * Checks a dataset before export to Power BI. First the column count must be between 1 and 75.
 * Then each column whose type is in a fixed list is run cell by cell through the validator that
 * the factory creates for that type. A rule failure throws; the catch rewraps it with the column's
 * format string, and the rethrow ends the whole check. Cancellation is checked once before the
 * type loop and again before each column.
 */
namespace Morph.DataDrivers.PowerBi
{
	using Morph.CSContracts;
	using Morph.DataServices;
	using Morph.FSContracts;
	using System;
	using System.Linq;
	using System.Runtime.CompilerServices;
	using System.Threading;

	public static class ExportDatasetPrevalidator
	{
		public const int MAX_STRING_LENGTH = 4000;

		internal static void ValidateDataset(DatasetDescriptor dataset, CancellationToken cancellationToken)
		{
			// Columns whose type is not in this list are never validated. The order of this list
			// sets the order in which columns are checked, grouped by type.
			PowerBiColumnType[] powerBiColumnTypeArray = new PowerBiColumnType[] { PowerBiColumnType.Text, PowerBiColumnType.Null, PowerBiColumnType.Decimal, PowerBiColumnType.Double, PowerBiColumnType.Int64, PowerBiColumnType.DateTime };
			if (dataset.GetColumns().Length > 75)
			{
				throw new Exception(string.Concat("Power BI allows only up to 75 columns per dataset, but this dataset has ", dataset.GetColumns().Length, " columns. Consider combining some columns into a multi-column pivot table to the dataset."));
			}
			if (dataset.GetColumns().Length == 0)
			{
				throw new Exception("Power BI allows only datasets with at least one column, but this dataset has no columns.");
			}
			cancellationToken.ThrowIfCancellationRequested();
			PowerBiColumnType[] powerBiColumn = powerBiColumnTypeArray;
			for (int i = 0; i < (int)powerBiColumn.Length; i++)
			{	
				PowerBiColumnType powerBiColumnType = powerBiColumn[i];
				ColumnMetadata[] columnArray = (
					from a in dataset.GetColumns()
					where a.GetColumnType() == powerBiColumnType
					select a).ToArray<ColumnMetadata>();
				if ((int)columnArray.Length != 0)
				{
					ColumnMetadata[] columnArray1 = columnArray;
					for (int j = 0; j < (int)columnArray1.Length; j++)
					{
						ColumnMetadata column = columnArray1[j];
						cancellationToken.ThrowIfCancellationRequested();
						ColumnValidator columnValidator = ColumnValidatorFactory.Create(powerBiColumnType, column.GetColumn());
						try
						{
							// Each failing rule throws rather than returning false, so the catch
							// below is where a bad cell is reported.
							FieldModule.ForAll(new Func<Cell, bool>(columnValidator.EachCellRule), column.GetColumn());
						}
						catch (Exception exception)
						{
							// The inner message already names the expected type, so the final text
							// reads like "...mapped: It's a Date column, but the found a text 'x'.
							// Try to convert...".
							throw new Exception(string.Concat("A problem was detected with the column '", column.GetFormat(), "' that you have mapped: ", exception.Message));
						}
					}
				}
			}
		}
	}
}
