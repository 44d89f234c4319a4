/*
 * Filters facet vocabulary indices in parallel chunks, keeping those whose cell text contains the
 * filter, ignoring case. Both public entry points lead to one internal routine: one narrows an
 * existing index vector, the other starts from every used vocabulary index. Each chunk writes its
 * matches into its own region of a scratch array and records a count. The regions are then joined
 * in chunk order, so the output keeps the input order.
 */
#nullable enable
using Morph.DataServices.Profiling;
using System;
using System.Linq;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Threading;
using Morph.FSContracts;
using Morph.FSContracts.Profiling;
using Morph.CSContracts.Util;

namespace Morph.CSContracts.Facets;

public static class FacetTextFiltering
{
    public static int[] FilterVectorIgnoreCase(CancellationToken token, string filter, int[] vector, IFacetVocabularyProxy fld)
    {
        // An empty filter returns the same array instance, not a copy.
        if (string.IsNullOrEmpty(filter))
        {
            return vector;
        }
        return FilterVectorIgnoreCaseInternal(token, fld, filter, vector, vector.Length);
    }

    public static int[] InitFilterVectorIgnoreCase(CancellationToken token, string filter, IFacetVocabularyProxy fld)
    {
        var vocabl = fld.UsedVocabularySize;
        if (string.IsNullOrEmpty(filter))
        {
            // With no filter, every index from 0 to size-1 is kept.
            return Enumerable.Range(0, vocabl).ToArray();
        }
        return FilterVectorIgnoreCaseInternal(token, fld, filter, null, vocabl);
    }

    [MethodImpl(MethodImplOptions.AggressiveOptimization)]
    private static int[] FilterVectorIgnoreCaseInternal(CancellationToken cancelToken, IFacetVocabularyProxy fld, string filter, 
        int[]? vector, int entireCnt)
    {
        if (entireCnt == 0) return Array.Empty<int>();

        var format = fld.ReferencedField.MetaColumn.Format;
        // Chunks hold at least 24K items; with 8 processors and 10M items, 10M/64 gives 156250 per
        // chunk.
        var chunkSize = Math.Max(24 * 1024, entireCnt / (Environment.ProcessorCount * 8));

        int totalResCnt = 0, cp;
        // Ceiling division: 50000 items at 24576 per chunk give 49999/24576 + 1 = 3 chunks.
        var arraysCnt = (entireCnt - 1) / chunkSize + 1;

        var resArray = GC.AllocateUninitializedArray<int>(entireCnt);
        var chunkResCnt = new int[arraysCnt];

        Parallel.ForEach(Partitioner.Create(0, entireCnt, chunkSize),
             new ParallelOptions()
             {
                 CancellationToken = cancelToken
             },
            item =>
            {
                // Partition ranges start at multiples of chunkSize, so this gives the chunk number
                // and the chunk's own write region in resArray.
                var chidx = item.Item1 / chunkSize;
                // Each worker call allocates its own number-formatting buffer, so threads do not
                // share it.
                var bufferSpan = new Span<char>(new char[64]);
                var result = chidx * chunkSize;
                if (vector != null)
                {
                    for (int z = item.Item1; z < item.Item2; z++)
                    {
                    var vocidx = vector[z];
                    if (FilterVocIDXIgnoreCase(fld.UsedVocabCellByIdx(vocidx), filter, format, bufferSpan))
                    {
                        resArray[result] = vocidx;
                        result++;
                    }

                        cancelToken.ThrowIfCancellationRequested();
                    }
                }
                else
                {
                    for (int z = item.Item1; z < item.Item2; z++)
                    {
                        if (FilterVocIDXIgnoreCase(fld.UsedVocabCellByIdx(z), filter, format, bufferSpan))
                        {
                            resArray[result] = z;
                            result++;
                        }
                        cancelToken.ThrowIfCancellationRequested();
                    }
                }
                // Number of matches in this chunk, counted from the chunk's start offset.
                chunkResCnt[chidx] = result - chidx * chunkSize;
            });

        totalResCnt = 0;
        foreach (var cnt in chunkResCnt)
        {
            totalResCnt += cnt;
        }

        // If every item matched, the scratch array is already dense and is returned as is.
        if (totalResCnt == entireCnt)
        {
            return resArray;
        }

        var finalResArray = GC.AllocateUninitializedArray<int>(totalResCnt);
        cp = 0;
        for (int z = 0; z < arraysCnt; z++)
        {
            var cnt = chunkResCnt[z];
            // Copies each chunk's matched prefix in chunk order and skips the unfilled tail.
            MemoryExtensions.AsSpan(resArray, z * chunkSize, cnt).CopyTo(MemoryExtensions.AsSpan(finalResArray, cp));
            cp += cnt;
        }

        return finalResArray;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static bool FilterVocIDXIgnoreCase(Cell cell, string filter, ColumnFormat format, Span<char> tmp)
    {
        if (cell is Cell.Number number)
        {
            // Number cells are matched against their formatted text under invariant culture.
            return ContractsUtil.FormatNumber(number.Item, format, tmp, System.Globalization.CultureInfo.InvariantCulture)
                .Contains(filter.AsSpan(), StringComparison.OrdinalIgnoreCase);
        }
        return cell.Content.Contains(filter, StringComparison.OrdinalIgnoreCase);
    }
}
