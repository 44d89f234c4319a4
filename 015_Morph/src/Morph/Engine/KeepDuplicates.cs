/*
 * Keeps only the rows whose compared columns share their values with at least one other row. Rows
 * are grouped by value on one column, or bucketed by hash over several columns, and groups of
 * fewer than two rows are dropped. The remaining row positions are flattened and used to build a
 * dataset over all of the input's fields. Each filter step checks the context's cancellation
 * token.
 */
using System.Linq;
using System.Threading;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.CSContracts;
using KeepDuplicatesAction = Morph.CSContracts.Actions.KeepDuplicatesAction;
using Morph.CSContracts.Actions;

namespace Morph.Engine {
     static class KeepDuplicates {
        /// <summary>
        /// Groups are flattened back to back, so the output lists duplicate rows group by group.
        /// </summary>
        internal static Field[] SelectDuplicateRows(EvaluationContext context, KeepDuplicatesAction action) {
            var properties = action.Properties;
            var table1 = properties.Item1;
            var allFields = table1.Fields;
            // CompareAllColumns ignores ColumnNames. Otherwise only the named columns that
            // TrySelectFields resolves take part in the comparison.
            var fields = action.CompareAllColumns ? allFields : DatasetModule.TrySelectFields(action.ColumnNames, allFields);
            var compressedFields = Field.selectCompressedColumns(fields);
            var count = compressedFields.Length;
            var token = context.CancellationToken;
            switch (count) { 
                case 0:
                    var length1 = DatasetModule.length(fields);
                    // With no compressed columns, there is nothing to group on. The selected
                    // fields are returned as they are, or passed through DatasetModule.trim when
                    // their length is exactly 1.
                    return length1 != 1 ? fields : DatasetModule.trim(fields);
                case 1: // Group single field.
                    // The built rows keep every column of the input, not only the compared ones.
                    return DatasetModule.Build(
                        token,
                        RowGrouping.groupOneColumn(token, compressedFields[0])
                        .Where(x => { token.ThrowIfCancellationRequested(); return x.Count > 1; })
                        .SelectMany(x => x).ToArray(),
                        table1.Fields);
                default: // Hash rows.
                    CancellationToken c1 = context.CancellationToken, c2 = context.CancellationToken;
                    var cf = compressedFields;
                    // Hash buckets with a single row cannot hold duplicates, so they are skipped
                    // before groupHashes sees them.
                    var hashRows = RowGrouping.getHashGroups(context.CancellationToken, compressedFields);
                    var groupsOfRows = RowGrouping.groupHashes(c1, cf,
                        hashRows.Where(x => { c2.ThrowIfCancellationRequested(); return x.Value.Count > 1; }));
                    return DatasetModule.Build(
                        token,
                        groupsOfRows.Where(x => { token.ThrowIfCancellationRequested(); return x.Length > 1; })
                        .SelectMany(x => x).ToArray(),                    
                        table1.Fields);
            }                
        }

    }
}
