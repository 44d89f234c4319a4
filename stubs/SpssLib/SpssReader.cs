// Stand-in for the part of the SpssLib package (not served by NuGet) that the first commit doesn't carry: the reader
// the SPSS import driver calls and its Variable. It reads SPSS .sav system files through the project's own
// SavFileParser (005 SpssLib/FileParser) and hands out the project's SpssLib.SpssDataset.Record. Only the members
// the import driver calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SpssLib.FileParser;
using SpssLib.FileParser.Records;
using SpssLib.SpssDataset;

namespace SpssLib.DataReader
{
    public class SpssReader
    {
        private readonly SavFileParser parser;
        private readonly List<Variable> variables = new List<Variable>();

        public SpssReader(Stream stream)
        {
            parser = new SavFileParser(stream ?? throw new ArgumentNullException(nameof(stream)));
            parser.ParseMetaData();
            BuildVariables(parser.MetaData);
        }

        public ICollection<Variable> Variables => variables;

        /// <summary>The cases, one value per variable: a double or null (system missing), or the text without its padding.</summary>
        public IEnumerable<Record> Records =>
            parser.Parse().Select(record => new Record(parser.ReadRecordValues(record).Select(v => v is string text ? text.TrimEnd(' ', '\0') : v).ToArray()));

        /// <summary>
        /// One variable per value the parser gives for a case: continuation records and the later segments of a
        /// very long string belong to the variable before them.
        /// </summary>
        private void BuildVariables(MetaData metaData)
        {
            var records = metaData.VariableRecords;
            var laterSegments = 0;
            foreach (var record in records)
            {
                if (record.Type < 0)
                {
                    continue;
                }
                if (laterSegments > 0)
                {
                    laterSegments--;
                    continue;
                }
                var width = record.Type;
                if (record.Type > 0 && metaData.VeryLongStringsDictionary.TryGetValue(record.Name, out var veryLongWidth))
                {
                    width = veryLongWidth;
                    laterSegments = VariableRecord.GetSegmentCount(veryLongWidth) - 1;
                }
                var variable = new Variable
                {
                    Index = variables.Count,
                    Name = metaData.LongVariableNames.TryGetValue(record.Name, out var longName) ? longName : record.Name,
                    Label = record.Label,
                    TextWidth = width,
                    PrintFormatType = (int)record.PrintFormat.FormatType
                };
                foreach (var label in record.ValueLabels)
                {
                    var key = label.Key is double number ? Tuple.Create(number, (string)null) : Tuple.Create(0.0, (string)label.Key);
                    variable.ValueLabels[key] = label.Value;
                }
                variables.Add(variable);
            }
        }
    }
}
