/*
 * Holds the immutable outcome of importing one file: on success it holds row and dataset counts
 * and whether the line limit was hit, and on failure it holds the caught exception with every
 * count zeroed. The private constructor means instances come only from the two factory methods.
 */
using Morph.FSContracts;
using System;

namespace Morph.DataDrivers.Util
{
    public class FileProcessingResult
    {
        public string FileName { get; private set; }
        public int RowsImported { get; private set; }
        public int DatasetsImported { get; private set; }
        public bool MaxLinesReached { get; private set; }
        public Exception ImportException { get; private set; }
        /// <summary>
        /// Success depends only on whether an exception is stored, so a result built by
        /// CreateOnFail with a null exception would also report success.
        /// </summary>
        public bool IsSuccessful => ImportException == null;

        private FileProcessingResult() { }

        public static FileProcessingResult CreateOnSuccess(string fileName,
            (Field[][] dataset, bool maxLinesReached) importResult)
        {
            // Rows are counted from the first field of each dataset, and a dataset with no fields
            // adds nothing. For example, two datasets whose first fields have lengths 5 and 3 give
            // 8 rows.
            int rows = 0;
            for (int i = 0; i < importResult.dataset.Length; i++)
            {
                Field[] field = importResult.dataset[i];
                if (field.Length > 0)
                    rows += field[0].Length;
            }

            return new FileProcessingResult
            {
                FileName = fileName,
                RowsImported = rows,
                DatasetsImported = importResult.dataset.Length,
                MaxLinesReached = importResult.maxLinesReached,
                ImportException = null
            };
        }

        public static FileProcessingResult CreateOnFail(string fileName, Exception ex) =>
            new FileProcessingResult
            {
                FileName = fileName,
                RowsImported = 0,
                DatasetsImported = 0,
                MaxLinesReached = false,
                ImportException = ex
            };
    }
}
