/*
 * Indexes rows of columnar fields by hash, adding each row index under its computed hash, and
 * compares two rows across datasets column by column.
 */
using System.Linq;
using System.Threading;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using static Microsoft.FSharp.Core.LanguagePrimitives;

namespace Morph.DataServices
{
    public static class RowHashModule
    {
        public static bool equalityFn(Field[] otherDataset, int otherRowIndex, Field[] hashDataset,
            int hashRowIndex)
        {
            var otherDatasetLength = otherDataset.Length;
            var columnIdx = 0;
            // Stops at the first differing column; columns pair by position, so hashDataset needs
            // at least as many columns.
            for (; columnIdx < otherDatasetLength && otherDataset[columnIdx][otherRowIndex]
                     .Equals(hashDataset[columnIdx][hashRowIndex], GenericEqualityComparer); ++columnIdx)
            {
            }

            // True only when every column matched; an empty otherDataset yields true.
            return columnIdx == otherDatasetLength;
        }

        public static RowHash init(CancellationToken token, Field[] fields)
        {
            if (fields.Length == 0)
            {
                return new RowHash();
            }

            var keyColumns = FieldModule.selectCompressedColumns(fields);
            // With compressed columns, RowHash receives their largest vocabulary length.
            var rowhash = Microsoft.FSharp.Collections.ArrayModule.IsEmpty(keyColumns)
                ? new RowHash()
                : new RowHash(FSharpOption<int>.Some(keyColumns.Max(column => column.Vocabulary.Length)));

            // Row count comes from the first field; cancellation is checked before each row.
            var datasetRowCount = fields[0].Length;
            for (var rowIndex = 0; rowIndex < datasetRowCount; rowIndex++)
            {
                token.ThrowIfCancellationRequested();
                rowhash.Add(DatasetModule.GetRowHash(rowIndex, fields), rowIndex);
            }

            return rowhash;
        }
    }
}
