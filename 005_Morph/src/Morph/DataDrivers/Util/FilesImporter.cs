/*
 * Imports a list of files through a caller-supplied delegate and joins their datasets with
 * DatasetModule.appendMany. Each file raises FileStarted, then FileProcessed on success or
 * failure. It can prepend a constant column holding the file path, and it stops reading further
 * files once one reports that the line limit was reached. Files are imported lazily, only as
 * appendMany enumerates the sequence.
 */
using Morph.FSContracts;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DatasetModule = Morph.DataServices.DatasetModule;

namespace Morph.DataDrivers.Util
{
    // Receives the running total of rows imported from earlier files and returns the file's
    // datasets along with whether the line limit was reached.
    public delegate (Field[][] dataset, bool maxLinesReached) FileImporter(string filePath, int rowsAlreadyImported);

    public class FilesImporter
    {
        public event EventHandler<string> FileStarted;
        public event EventHandler<FileProcessingResult> FileProcessed;

        private readonly bool includeFilePaths;
        private readonly bool ignoreExceptions;

        public FilesImporter(bool includeFilePaths, bool ignoreExceptions)
        {
            this.includeFilePaths = includeFilePaths;
            this.ignoreExceptions = ignoreExceptions;
        }

        /// <summary>
        /// Adds this file's row count to totalRowsImported only on success, and does so after
        /// FileProcessed fires, so a handler still sees the previous total.
        /// </summary>
        private (Field[][] dataset, bool maxLinesReached) Import(string file, FileImporter importFunc, ref int totalRowsImported)
        {
            OnFileStarted(file);
            try
            {
                var (dataset, maxLinesReached) = importFunc(file, totalRowsImported);
                if (includeFilePaths) AddFilePathToFirstField(file, dataset);

                FileProcessingResult res = FileProcessingResult.CreateOnSuccess(file, (dataset, maxLinesReached));
                OnFileProcessed(res);
                totalRowsImported += res.RowsImported;
                return (dataset, maxLinesReached);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                OnFileProcessed(FileProcessingResult.CreateOnFail(file, ex));
                // When exceptions are ignored, a failed file contributes no datasets and the run
                // moves on to the next file.
                if (ignoreExceptions)
                    return (Array.Empty<Field[]>(), false);

                throw;
            }
        }

        public Field[] RunImport(ICollection<string> inputFiles, FileImporter importFunc, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            if (inputFiles.Count == 0)
                return new Field[0];

            int totalRowsImported = 0;
            bool maxLinesReachedInFile = false;

            // TakeWhile checks the flag before each file, so the file that hits the limit is still
            // included and later files are never opened. The ref counter and the flag change only
            // while appendMany is enumerating.
            IEnumerable<(Field[][] dataset, bool maxLinesReached)> importResult = inputFiles
                .TakeWhile(_ => !maxLinesReachedInFile)
                .Select(file =>
                {
                    var result = Import(file, importFunc, ref totalRowsImported);
                    if (result.maxLinesReached) maxLinesReachedInFile = true;
                    return result;
                });

            return DatasetModule.appendMany(cancellationToken, importResult.SelectMany(t => t.dataset));
        }

        protected virtual void OnFileStarted(string fileName)
        {
            FileStarted?.Invoke(this, fileName);
        }

        protected virtual void OnFileProcessed(FileProcessingResult result)
        {
            FileProcessed?.Invoke(this, result);
        }

        private static void AddFilePathToFirstField(string filePath, Field[][] dataset)
        {
            for (int i = 0; i < dataset.Length; i++)
            {
                Field[] field = dataset[i];
                // The path is repeated once for each row of the field and prepended, so it becomes
                // the first field of every dataset from this file.
                ConstantColumn column = new ConstantColumn(DatasetModule.length(field), Cell.ToText(filePath));
                Field filePathField = new Field(R.detectingEncoding, column);
                dataset[i] = DatasetModule.PrependField(field, filePathField);
            }
        }
    }
}
