// The body of the "Subfield" action that the file beside calls but the tree never had: the named
// column's text is split at the separator (quotes respected unless IgnoreQuoting), each part
// becomes a row of its own, and every other column repeats its value on the rows of its source
// row (subfieldField).
using System.Collections.Generic;
using System.Threading;
using Microsoft.FSharp.Core;
using Morph.DataDrivers.Text.DelimitedTextParser;
using Morph.DataServices;
using Morph.FSContracts;

namespace Morph.Engine
{
    static partial class Subfield {

        /// <summary>
        /// Splits the column options.Name of the dataset row by row. A row whose text is blank
        /// keeps one row with its cell as it is; an empty part becomes an empty cell. The fields
        /// keep their order, and each goes through subfieldedOldField.
        /// </summary>
        internal static Field[] subfield(CancellationToken token, Dataset metaDs, Options options, FSharpFunc<Field, Field> subfieldedOldField) {
            var fields = metaDs.Fields;
            var sourceField = DatasetModule.SelectField(options.Name, fields);
            var parser = new DelimitedStringParser(false, options.Separator.ToChars(), options.IgnoreQuoting, token);

            var rowCount = metaDs.Length;
            var indexes = new List<int>(rowCount);
            var parts = new List<Cell>(rowCount);
            for (int i = 0; i < rowCount; i++) {
                token.ThrowIfCancellationRequested();
                var cell = sourceField[i];
                var text = cell.Content;
                if (string.IsNullOrWhiteSpace(text)) {
                    indexes.Add(i);
                    parts.Add(cell);
                    continue;
                }
                foreach (var part in parser.ParseLine(text)) {
                    indexes.Add(i);
                    parts.Add(string.IsNullOrEmpty(part) ? Cell.Nothing : Cell.NewText(part));
                }
            }

            var indexArr = indexes.ToArray();
            var newLength = indexArr.Length;
            var splitColumn = Compression.compressCells(token, parts.ToArray());
            var result = new Field[fields.Length];
            for (int j = 0; j < fields.Length; j++) {
                var field = ReferenceEquals(fields[j], sourceField)
                    ? new Field(sourceField.Name, splitColumn, sourceField.MetaColumn)
                    : subfieldField(token, indexArr, newLength, fields[j]);
                result[j] = subfieldedOldField.Invoke(field);
            }
            return result;
        }
    }
}
