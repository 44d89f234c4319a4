using Morph.CSContracts;
using Morph.CSContracts.Actions;

namespace Morph.DataDrivers.Parquet
{
	/// <summary>
	/// What the Parquet import reads: the columns or the file's key-value metadata, how Int96 values are
	/// taken, and which rows (skipped first, then at most MaxLines; null reads to the end).
	/// </summary>
	public partial class ParquetImportOptions
	{
		public ImportApacheParquetMode ImportMode { get; set; } = ImportApacheParquetMode.Columns;

		public ApacheParquetInt96Handling Int96Handling { get; set; } = ApacheParquetInt96Handling.Timestamps;

		public long SkipRows { get; set; }

		public long? MaxLines { get; set; }

		/// <summary>
		/// Columns, Int96 as timestamps, every row.
		/// </summary>
		public static ParquetImportOptions Default => new ParquetImportOptions();
	}
}
