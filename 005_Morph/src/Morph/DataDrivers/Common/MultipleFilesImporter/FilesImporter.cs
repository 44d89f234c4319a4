namespace Morph.DataDrivers.Common.MultipleFilesImporter
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.ExceptionServices;
    using System.Threading;
    using Morph.FSContracts;
    using DatasetModule = Morph.DataServices.DatasetModule;

    /// <summary>
    /// Imports a list of files one after the other with one file importer and appends what they
    /// give into one dataset. FileProcessed fires once per file, on success or failure, but not on
    /// cancellation. Each file's import context starts at the rows imported from the files before
    /// it; a file that stops at the row limit ends the import.
    /// </summary>
    public class FilesImporter
    {
        public event EventHandler<FileProcessingResult> FileProcessed;

        private readonly bool includeFilePaths;
        private readonly bool ignoreExceptions;

        public FilesImporter(bool includeFilePaths, bool ignoreExceptions)
        {
            this.includeFilePaths = includeFilePaths;
            this.ignoreExceptions = ignoreExceptions;
        }

        public Field[] RunImport(ICollection<string> inputFiles, FileImporter importFunc, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // No files means an empty result, and the importer is never called.
            if (inputFiles.Count == 0)
                return new Field[0];

            var datasets = new List<Field[]>();
            int totalRowsImported = 0;
            foreach (string file in inputFiles)
            {
                cancellationToken.ThrowIfCancellationRequested();
                ImportResult result;
                try
                {
                    result = importFunc(file, new ImportContext(totalRowsImported)).GetAwaiter().GetResult();
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    OnFileProcessed(FileProcessingResult.NewError(file, ExceptionDispatchInfo.Capture(ex)));
                    // The failing file contributes no dataset and the remaining files still run.
                    if (ignoreExceptions)
                        continue;

                    throw;
                }

                Field[] fields = result.SingleDataset();
                // Counted before the path column is added, which has the dataset's own length.
                totalRowsImported += DatasetModule.length(fields);
                if (includeFilePaths)
                    fields = AddFilePathField(file, fields);
                datasets.Add(fields);
                OnFileProcessed(FileProcessingResult.NewSuccess(file, 1, result.WarningsArray));

                if (result.HasMoreRowsInSourceFile)
                    break;
            }

            return DatasetModule.appendMany(cancellationToken, datasets);
        }

        protected virtual void OnFileProcessed(FileProcessingResult result)
        {
            FileProcessed?.Invoke(this, result);
        }

        private static Field[] AddFilePathField(string filePath, Field[] fields)
        {
            // One constant column holding the file path as text on every row, named as the file
            // splitter names its column of file paths.
            ConstantColumn column = new ConstantColumn(DatasetModule.length(fields), Cell.ToText(filePath));
            return DatasetModule.PrependField(fields, new Field("FilePath", column));
        }
    }
}
