using Morph.CSContracts.Actions;

namespace Morph.DataDrivers.Parquet
{
	public partial class ParquetImportOptions
	{
		public static ParquetImportOptions FromAction(ImportApacheParquetAction action) => new ParquetImportOptions
		{
			ImportMode = action.Mode,
			Int96Handling = action.Int96Handling,
			SkipRows = action.UseSkipRows ? action.SkipRows.GetIntValue(action) ?? 0 : 0,
			MaxLines = action.UseTopRows ? action.TopRows.GetIntValue(action) : null,
		};
	}
}
