/*
 * Builds a RowHash for a dataset of fields and supplies the cell-by-cell comparison used to
 * confirm hash matches. init hashes every row with DatasetModule.GetRowHash and adds it to the
 * index. equalityFn then tells whether a row in another dataset exactly matches a stored row.
 */
using Microsoft.FSharp.Core;
using System;
using static Microsoft.FSharp.Core.ByRefKinds;
using static Microsoft.FSharp.Core.LanguagePrimitives;
using static Microsoft.FSharp.Core.Operators;
using static Microsoft.FSharp.Core.OptimizedClosures;
using static Microsoft.FSharp.Core.ExtraTopLevelOperators;
using static Microsoft.FSharp.Core.Unit;
using System.Threading;
using Microsoft.FSharp.Collections;
using static Microsoft.FSharp.Collections.ListModule;
using static Microsoft.FSharp.Collections.SeqModule;


namespace Morph.FSContracts
{
    [global::Microsoft.FSharp.Core.CompilationMappingAttribute(global::Microsoft.FSharp.Core.SourceConstructFlags.Module)]
    public static class RowHashModule
    {
        /// <summary>
        /// Compares the cells at otherRowIndex and hashRowIndex field by field with F# generic
        /// equality, stopping at the first difference. The field count comes from otherDataset, so
        /// hashDataset needs at least as many fields. With no fields the two rows count as equal.
        /// </summary>
        [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] { 1, 1, 1, 1 })]
        public static bool equalityFn(Field[] otherDataset, int otherRowIndex, Field[] hashDataset, int hashRowIndex)
        {
            int index = 0;
            int length = otherDataset.Length;
            while (true)
            {
                bool equal;
                if (index < length)
                {
                    Cell other;
                    other = otherDataset[index].column.GetItem(otherRowIndex);
                    Cell other_29 = hashDataset[index].column.GetItem(hashRowIndex);
                    equal = other.Equals(other_29, LanguagePrimitives.GenericEqualityComparer);
                }
                else
                {
                    equal = false;
                }
                if (equal)
                {
                    index = index + 1;
                }
                else
                {
                    break;
                }
            }
            return index == length;
        }
        
        [global::Microsoft.FSharp.Core.CompilationArgumentCountsAttribute(new int[] { 1, 1 })]
        public static RowHash init(CancellationToken token, Field[] fields)
        {
            // No fields means there are no rows to hash, so an empty index is returned.
            if (fields.Length == 0)
            {
                return new RowHash();
            }
            else
            {
                int i;
                CompressedColumn[] columns = Field.selectCompressedColumns(fields);
                RowHash hash;
                // The capacity hint comes from the longest vocabulary among the compressed
                // columns; with no compressed column the index is created without a size.
                if (global::Microsoft.FSharp.Collections.ArrayModule.IsEmpty<CompressedColumn>(columns))
                {
                    hash = new RowHash();
                }
                else
                {
                    CompressedColumn longest = columns[0];
                    var res = longest.Vocabulary.Length;
                    for (i = 1; i < columns.Length; i++)
                    {
                        var num = columns[i].Vocabulary.Length;
                        if (num > res)
                        {
                            res = num;
                            longest = columns[i];
                        }
                    }
                    hash = new RowHash(FSharpOption<int>.Some(longest.Vocabulary.Length));
                }
                var fields_12 = fields;
                // The row count comes from the first field, and every field, not only the
                // compressed ones, takes part in each row hash.
                var len = fields_12[0].column.Length;           
                for (i = 0; i < len; i++)
                {
                    // Cancellation is checked before each row is hashed and added.
                    token.ThrowIfCancellationRequested();
                    var rowHash = global::Morph.DataServices.DatasetModule.GetRowHash(i, fields);
                    var res = hash;
                    res.Add(rowHash, i);
                }
                return hash;
            }
        }
    }
}
