/*
 * Imports a delimited text file through the shared base-class logic. This class supplies a reader
 * using the configured encoding, the file's size on disk and a RowsProcessed event for progress.
 * It also offers a text preview of the lines after the skipped ones, and the column names read by
 * the base class.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Threading;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Common;
using Morph.DataServices.Aux.Text.DelimitedTextParsing;
using Morph.DataDrivers.Common.MultipleFilesImporter;

namespace Morph.DataDrivers.Text
{
    public sealed class NewDelimitedTextFileImportDriver : NewDelimitedTextImportDriverBase, IDelimitedTextImportDriver
    {
        public event EventHandler<RowsProcessedEventArgs> RowsProcessed;

        private readonly string _fileName;

        /// <summary>
        /// FileSystemUtil.CheckFile runs before the name and options are stored.
        /// </summary>
        public NewDelimitedTextFileImportDriver(string fileName, DelimitedTextImportDriverOptions options, CancellationToken cancellationToken)
        {
            FileSystemUtil.CheckFile(fileName, true);
            _fileName = fileName;
            Options = options;
            CancellationToken = cancellationToken;
        }

        public string FileName
        {
            get { return _fileName; }
        }

        protected override TextSpanReader CreateTextReader()
        {
            return TextSpanReader.CreateFromFile(FileName, Options.Encoding);
        }

        /// <summary>
        /// The preview covers up to 101 lines after SkipLines.
        /// </summary>
        public string LoadPreview()
        {
            return LoadPreview(101, 200000);
        }
        
        private string LoadPreview(int previewLinesNumber, int blockSize)
        {
            if (previewLinesNumber < 0)
            {
                throw new ArgumentException("The expected number of preview lines can't be a negative", nameof(previewLinesNumber));
            }

            var parser = new BufferedDelimitedTextParser(Options.TextSeparator, Options.IgnoreQuoting, blockSize);
            
            var preview = new StringBuilder(4096);
            
            using (var deserializer = new DelimitedTextFileReader(CreateTextReader(), parser))
            {
                // If the skipped lines cannot be read, the preview is empty.
                if (!deserializer.TryReadLines(CancellationToken, Options.SkipLines, blockSize))
                {
                    return string.Empty;
                }
            
                string line = null;
                // Each pass reads one line and appends it. The counter drops only for a real line,
                // and a null line ends the loop after one last AppendLine, which adds a bare line
                // break.
                do
                {
                    line = deserializer.ReadLinesInto(CancellationToken, null, 1073741823);
                    preview.AppendLine(line);
                    previewLinesNumber -= (line != null ? 1 : 0);
                }
                while (previewLinesNumber > 0 && line != null);
            }
            return preview.ToString();
        }

        /// <summary>
        /// Raised with the file name and the row count; with no subscribers nothing happens.
        /// </summary>
        protected override void OnRowsProcessed(int rowsNumber)
        {
            RowsProcessed?.Invoke(this, new RowsProcessedEventArgs(FileName, rowsNumber));
        }

        /// <summary>
        /// Reports the file's length on disk, not the size of the decoded text.
        /// </summary>
        public override long GetSourceSizeInBytes()
        {
            var fileInfo = new FileInfo(FileName);
            return (fileInfo.Length);
        }

        public List<string> GetColumnNames()
        {
            return ReadColumnNames(0);
        }
    }
}
