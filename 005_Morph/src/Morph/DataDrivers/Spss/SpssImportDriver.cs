/*
 * Reads an SPSS data file into dataset columns. Column names come from a first pass over the
 * file's variables. LoadDataset then opens the file again and walks every record, adding each
 * value to the column at the same index. Date variables become DateTime values. When
 * ImportValueLabels is set, values that have a defined label are replaced by that label text. The
 * constructor's cancellation token is checked before loading and once per record.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Morph.CSContracts.Util;
using Morph.DataDrivers.Common.ProtoDataset;
using Morph.DataServices;
using Morph.DataServices.Aux.Containers;
using Morph.FSContracts;
using SpssLib.DataReader;

namespace Morph.DataDrivers.Spss
{
    public class SpssImportDriver
    {
        private string _fileName;
        private bool _importValueLabels;
        private CancellationToken _token;

        public SpssImportDriver(string fileName, bool importValueLabels, CancellationToken token)
        {
            // Checks the file up front, so a bad path fails at construction time and not at the
            // first read.
            FileSystemUtil.CheckFile(fileName, true);
            FileName = fileName;
            ImportValueLabels = importValueLabels;
            _token = token;

        }

        public string FileName
        {
            get => _fileName;
            set => _fileName = value;
        }

        public bool ImportValueLabels
        {
            get => _importValueLabels;
            set => _importValueLabels = value;
        }
        
        /// <summary>
        /// Each call opens a new read-only stream that allows shared reads, so LoadDataset reads
        /// the file twice.
        /// </summary>
        private FileStream InitStream() => new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.Read, bufferSize: 20480, FileOptions.SequentialScan);

        public List<string> GetColumnNames()
        {
            IEnumerable<string> columnNames;
            using (var fs = InitStream())
            {
                var file = new SpssReader(fs);
                // A variable's label is used as the column name when it has one, and its name
                // otherwise. The names are then sanitized.
                columnNames = file.Variables.Select(v => String.IsNullOrWhiteSpace(v.Label) ? v.Name : v.Label);
            }
            return new List<string>(Sanitizer.sanitizeColumnNames(columnNames));
        }

        public Field[] LoadDataset()
        {
            _token.ThrowIfCancellationRequested();
            
            // One column per variable, in Variables order, so columns[i] pairs with record[i] and
            // variables[i].
            var columns = GetColumnNames().Select(n => new ProtoColumn(n)).ToArray();
            var expandLabels = ImportValueLabels;

            using var fs = InitStream();
            var file = new SpssReader(fs);
            var variables = file.Variables.ToArray();
            foreach (var record in file.Records)
            {
                _token.ThrowIfCancellationRequested();

                for (int i = 0; i < variables.Length; i++)
                {
                    var column = columns[i];
                    var value = record[i];

                    // Date handling comes before label expansion, so a date variable is never
                    // replaced by its labels.
                    if (variables[i].IsDate() && value != null)
                    {
                        var dateTimeValue = variables[i].AsDate(value);
                        column.AddDateTime(dateTimeValue);
                    }
                    else if (expandLabels && variables[i].ValueLabels.Count > 0 && value != null)
                    {
                        // Label keys are (number, null) for numeric values and (0.0, text) for
                        // string values. For example, 2.0 becomes (2.0, null) and "M" becomes
                        // (0.0, "M"). Values of any other type get no key.
                        var valueLabelKey = value is double ? Tuple.Create((double) value, (string) null) :
                            value is string ? Tuple.Create(0.0, (string) value) :
                            null;
                        
                        if (valueLabelKey != null && variables[i].ValueLabels.ContainsKey(valueLabelKey))
                        {
                            column.Add(variables[i].ValueLabels[valueLabelKey]);
                        }
                        else
                        {
                            // A value with no matching label is kept as its raw value.
                            column.AddObject(value, false);
                        }
                    }
                    else
                    {
                        column.AddObject(value, false);
                    }
                }
            }

            // Builds the dataset fields from the filled columns.
            return DatasetModule.FromProtoColumns(columns);
        }
    }
}
