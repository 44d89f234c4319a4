/*
 * Assigns each used vocabulary cell of a facet field to a histogram bin and adds that cell's
 * occurrence count to the bin's total. The generic struct constraint lets the classifier be
 * created with new() and called without boxing.
 */
using System.Diagnostics;
using Morph.FSContracts;
using Morph.CSContracts.Facets;

static partial class CellCounter
{
    static void CountCells<Classifier>(IFacetFieldProxy field, decimal[] binBoundaries, byte[] cellBins, int[] binCounts)
        where Classifier : struct, IBinClassifier
    {
        var classifier = new Classifier();
        var vocabularySize = field.UsedVocabularySize;
        var totalCounts = field.TotalCounts;
        for (var k = 0; k < vocabularySize; k++)
        {
            var cell = field.UsedVocabCellByIdx(k);
            var binIndex = 0;
            switch (cell)
            {
                case Cell.Number n:
                    {
                        // The bin found among the boundaries is shifted up by one so that bin 0
                        // keeps every cell that is not a number; a FindBin result of 2 is stored
                        // as 3.
                        binIndex = classifier.FindBin(n.Item, binBoundaries) + 1;
                        if (traceEnabled)
                        {
                            if (n.Item == 13.5m || n.Item == 0.5m)
                            {
                                Trace.WriteLine($"C {n.Item} Q {binIndex} K {k}");
                            }
                        }
                    }
                    break;
            }
            cellBins[k] = (byte)binIndex;
            // The bin gains the cell's total count, not 1, so binCounts holds occurrences rather
            // than distinct cells.
            binCounts[binIndex] += totalCounts[k];
        }
    }
}
