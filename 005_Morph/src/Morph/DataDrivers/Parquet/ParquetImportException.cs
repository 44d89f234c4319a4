using System;

namespace Morph.DataDrivers.Parquet
{
	public class ParquetImportException : System.Exception
	{
		public ParquetImportException(string message) : base(message) { }
        public ParquetImportException(string message, string defaultMessage)
			: base(ExtractExceptionMessage(message, defaultMessage)) { }

        private static string ExtractExceptionMessage(string rawMessage, string defaultMessage)
        {
            if (string.IsNullOrEmpty(rawMessage)) return defaultMessage;

            string startKey = "PARQUET_START";
            string endKey = "PARQUET_END";

            int idxStart = rawMessage.IndexOf(startKey);
            int idxEnd = rawMessage.IndexOf(endKey);

            if (idxStart >= 0 && idxEnd >= 0)
            {
                idxStart += startKey.Length;

                if (idxEnd > idxStart)
                    return rawMessage.Substring(idxStart, idxEnd - idxStart);

                return defaultMessage;
            }

            return defaultMessage;
        }
    }
}
