using System;
using System.Collections.Generic;
using Morph.CSContracts;
using Morph.DataServices.Aux.DateTimeFormat;
using Morph.FSContracts;

namespace Morph.Engine
{
    /// <summary>
    /// Module for the Convert data type action as the desktop sets it up.
    /// </summary>
    public static class ConvertDataTypes
    {
        /// <summary>
        /// Up to this many non-empty cells of each column are read as samples.
        /// </summary>
        private const int SampleRowCount = 100;

        /// <summary>
        /// Detects the one date/time format that reads the text cells of the named columns (columns
        /// the dataset has not are skipped). Item1 tells whether such a format was found and Item2
        /// holds it; with no text, or with no format or more than one reading them, Item1 is false
        /// and Item2 empty.
        /// </summary>
        public static Tuple<bool, string> detectFormats(Dataset dataset, IEnumerable<string> columnNames, DataTypeConversion conversion)
        {
            var samples = new List<string>();
            foreach (string columnName in columnNames)
            {
                var field = dataset.FindField(columnName);
                if (OptionExt.IsNone(field))
                {
                    continue;
                }

                foreach (Cell cell in field.Value.Sample(SampleRowCount, false))
                {
                    if (cell is Cell.Text text && !string.IsNullOrWhiteSpace(text.Item))
                    {
                        samples.Add(text.Item);
                    }
                }
            }

            return DateTimeFormatDetector.DetectFormat(samples.ToArray(), true, out string format) == FormatDetectionResult.Success
                ? Tuple.Create(true, format)
                : Tuple.Create(false, string.Empty);
        }
    }
}
