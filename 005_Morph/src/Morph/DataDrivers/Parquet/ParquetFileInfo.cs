using ParquetSharp;
using System.Collections.Generic;

namespace Morph.DataDrivers.Parquet
{
	public class ParquetFileInfo
	{
		public ParquetFileInfo() { }

        public IReadOnlyDictionary<string, string> KeyValueMeta { get; private set; }

        public int NumColumns { get; private set; }

        public long NumRows { get; private set; }

        public int NumRowGroups { get; private set; }

        public int Size { get; private set; }

        public ParquetVersion Version { get; private set; }

		public static ParquetFileInfo FromFileDescriptor(FileMetaData fileData)
		{
			var result = new ParquetFileInfo();
			result.KeyValueMeta = fileData.KeyValueMetadata;
			result.NumColumns = fileData.NumColumns;
			result.NumRowGroups = fileData.NumRowGroups;
			result.Size = fileData.Size;
			result.Version = fileData.Version;
			result.NumRows = fileData.NumRows;
			return result;
		}
    }
}
