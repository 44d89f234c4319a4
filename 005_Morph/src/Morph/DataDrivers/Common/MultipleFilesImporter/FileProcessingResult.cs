namespace Morph.DataDrivers.Common.MultipleFilesImporter
{
    using System;
    using System.Runtime.ExceptionServices;

    /// <summary>
    /// What importing one file of a multi-file import came to: Success with the number of
    /// datasets the file gave and the warnings met, or Error with the captured exception (so a
    /// handler can rethrow it with its original stack). Both carry the file name.
    /// </summary>
    public abstract class FileProcessingResult
    {
        private FileProcessingResult(string fileName)
        {
            FileName = fileName ?? throw new ArgumentNullException(nameof(fileName));
        }

        public string FileName { get; }

        public bool IsSuccess => this is Success;

        public bool IsError => this is Error;

        public static FileProcessingResult NewSuccess(string fileName, int datasetsImported, string[] importWarnings) =>
            new Success(fileName, datasetsImported, importWarnings);

        public static FileProcessingResult NewError(string fileName, ExceptionDispatchInfo importException) =>
            new Error(fileName, importException);

        public sealed class Success : FileProcessingResult
        {
            internal Success(string fileName, int datasetsImported, string[] importWarnings)
                : base(fileName)
            {
                DatasetsImported = datasetsImported;
                ImportWarnings = importWarnings ?? Array.Empty<string>();
            }

            public int DatasetsImported { get; }

            public string[] ImportWarnings { get; }

            public bool HasWarnings => ImportWarnings.Length > 0;
        }

        public sealed class Error : FileProcessingResult
        {
            internal Error(string fileName, ExceptionDispatchInfo importException)
                : base(fileName)
            {
                ImportException = importException ?? throw new ArgumentNullException(nameof(importException));
            }

            public ExceptionDispatchInfo ImportException { get; }
        }
    }
}
