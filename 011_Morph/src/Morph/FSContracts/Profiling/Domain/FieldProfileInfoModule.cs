/*
 * Builds per-field profiles from a column: how often each vocabulary value occurs, whether every
 * row holds a distinct value, and optional row bitmaps for a chosen subset of the vocabulary.
 * Compressed columns store one bit-packed vocabulary index per row, and that index is read either
 * in batches for full counts or one row at a time through ReadValue. Constant columns are handled
 * as a one-entry vocabulary repeated over every row. `create` reads the column profile and then
 * `applyViewSelectionVector` replaces the view counts with counts limited to a list of row
 * indices, while the full counts stay as they are.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.FSharp.Core;
using Morph.DataServices.Aux.Utils;

namespace Morph.FSContracts.Profiling.Domain
{
  public static partial class FieldProfileInfoModule
  {
    /// <summary>
    /// Counts one more row for vocabulary index n and keeps allMatch true only while no index has
    /// been seen before, so it ends true exactly when every row holds a different value.
    /// </summary>
    internal static void MarkFirstOccurrence(CancellationToken token, int[] vocabOccurrence, ref bool allMatch, int n)
    {
      token.ThrowIfCancellationRequested();
      // Reading the old count before the increment is what lets a second row with index n clear
      // allMatch.
      int oldOccurCount = vocabOccurrence[n];
      allMatch = allMatch && oldOccurCount == 0;
      vocabOccurrence[n] = oldOccurCount + 1;
    }

    // Remembers each vocabulary index on its first occurrence; a repeated index clears the match flag.
    internal static void CollectFirstOccurrences(CancellationToken token, int[] vocabOccurrence, List<int> emptyVocabOccurrence, ref bool allMatch, int n)
    {
      token.ThrowIfCancellationRequested();
      int oldOccurCount = vocabOccurrence[n];
      if (oldOccurCount == 0)
      {
        // Because only a count of zero adds the index, the list holds each used index once, in
        // order of first appearance.
        emptyVocabOccurrence.Add(n);
      }
      else
      {
        allMatch = false;
      }
      vocabOccurrence[n] = oldOccurCount + 1;
    }

    /// <summary>
    /// Returns vocabulary, optional first-appearance list, the all-distinct flag and per-vocabulary
    /// counts; the counts array has one slot per vocabulary entry, so every packed index must be
    /// below Vocabulary.Length.
    /// </summary>
    internal static Tuple<Cell[], FSharpOption<int[]>, bool, int[]> ReadColumnProfile(CancellationToken token, Field field)
    {
      ColumnBase column = field.Column;
      if (column is CompressedColumn cColumn)
      {
        int[] vocabOccurrence = new int[cColumn.Vocabulary.Length];
        bool allMatch = true;
        CompressedBitArray cBitArray = cColumn.Vector;
        // With an exact vocabulary and HasNothing set, the counts are enough and the
        // first-appearance list comes back as None; otherwise the second pass below also records
        // that list.
        if (cColumn.IsVocabularyExact && column.HasNothing)
        {
          var cBitReader = new BatchCompressedIntReader(cBitArray.Array, cBitArray.BitWidth, cBitArray.Length);
          int[] batch = cBitReader.Buffer;
          while (cBitReader.CanRead())
          {
            int readCount = cBitReader.ReadBatch();
            for (int i = 0; i < readCount; i++)
            {
              MarkFirstOccurrence(token, vocabOccurrence, ref allMatch, batch[i]);
            }
          }
          return new Tuple<Cell[], FSharpOption<int[]>, bool, int[]>(cColumn.Vocabulary, null, allMatch, vocabOccurrence);
        }

        var emptyVocabOccurrence = new List<int>();
        var reader = new BatchCompressedIntReader(cBitArray.Array, cBitArray.BitWidth, cBitArray.Length);
        int[] buffer = reader.Buffer;
        while (reader.CanRead())
        {
          int readCount = reader.ReadBatch();
          for (int i = 0; i < readCount; i++)
          {
            CollectFirstOccurrences(token, vocabOccurrence, emptyVocabOccurrence, ref allMatch, buffer[i]);
          }
        }
        return new Tuple<Cell[], FSharpOption<int[]>, bool, int[]>(cColumn.Vocabulary, FSharpOption<int[]>.Some(emptyVocabOccurrence.ToArray()), allMatch, vocabOccurrence);
      }
      if (column is ConstantColumn constantColumn)
      {
        // A constant column is a one-entry vocabulary whose count is the row count; it is
        // all-distinct only with a single row, e.g. Length 5 gives ([c], None, false, [5]).
        return new Tuple<Cell[], FSharpOption<int[]>, bool, int[]>(new Cell[] { constantColumn.Constant }, null, column.Length == 1, new int[] { column.Length });
      }
      return Helper.systemfail<Tuple<Cell[], FSharpOption<int[]>, bool, int[]>>("unexpected");
    }

    internal static Tuple<Cell[], FSharpOption<int[]>, bool, int[]> ReadColumnProfileOrEmpty(CancellationToken token, Field field)
    {
      // An empty field skips column inspection and counts as all-distinct with an empty
      // vocabulary.
      if (field.Length == 0)
      {
        return new Tuple<Cell[], FSharpOption<int[]>, bool, int[]>(Array.Empty<Cell>(), null, true, Array.Empty<int>());
      }
      return ReadColumnProfile(token, field);
    }

    /// <summary>
    /// Reads the index-th packed value; e.g. width 5, index 12 gives bitOffset 60, so 4 bits come
    /// from word 0 and the fifth from word 1, while index 13 (offset 65, shift 1) fits in word 1.
    /// </summary>
    private static int ReadValue(CompressedBitArray bits, int index)
    {
      ulong position = (ulong)index;
      // Rejects positions past the stored count before any word access, so an out-of-range row
      // throws instead of reading stray bits.
      if (position >= bits.CountUL)
      {
        throw new IndexOutOfRangeException();
      }
      ulong bitOffset = position * bits.BitWidthUL;
      int shift = (int)(bitOffset & 63ul);
      int wordIndex = (int)(bitOffset >> 6);
      ulong[] words = bits.Array;
      int bitWidth = bits.BitWidth;
      int available = 64 - shift;
      ulong value;
      if (bitWidth > available)
      {
        ulong low = words[wordIndex] >> shift;
        ulong high = words[wordIndex + 1] & ((1ul << (bitWidth - available)) - 1ul);
        value = low | (high << available);
      }
      else
      {
        value = (words[wordIndex] >> shift) & bits.Mask;
      }
      return (int)value;
    }

    private static void CopySelectionBit(uint[] target, int word, int bit, BitArrayInline vocabularySelection, int vocabIndex)
    {
      // Tests bit vocabIndex of the vocabulary bitmap (word vocabIndex >> 5, bit vocabIndex & 31),
      // then sets or clears the row bit to match.
      if ((vocabularySelection.Array[vocabIndex >> 5] & (1u << (vocabIndex & 31))) != 0u)
      {
        target[word] = target[word] | (1u << bit);
      }
      else
      {
        target[word] = target[word] & ~(1u << bit);
      }
    }

    /// <summary>
    /// Turns a selection over vocabulary entries into a selection over rows: row k is set when the
    /// vocabulary index stored at row k is selected.
    /// </summary>
    internal static BitArrayInline ExpandSelectionBits(CancellationToken token, Field field, BitArrayInline vocabularySelection, ColumnBase column)
    {
      var cColumn = (CompressedColumn)column;
      int length = field.Length;
      // One 32-bit word per started group of rows; e.g. 70 rows give 3 words and 0 rows give none.
      int wordCount = length > 0 ? ((length - 1) >> 5) + 1 : 0;
      var actBitFull = new BitArrayInline(new uint[wordCount], length);
      int k = 0;
      // Fills every word except the last with a full 32 rows; with 70 rows that covers rows 0 to
      // 63 and leaves k at 64.
      for (int j = 0; j <= actBitFull.Array.Length - 2; j++)
      {
        token.ThrowIfCancellationRequested();
        for (int i = 0; i < 32; i++)
        {
          int vocabIndex = ReadValue(cColumn.Vector, k);
          CopySelectionBit(actBitFull.Array, j, i, vocabularySelection, vocabIndex);
          k++;
        }
      }
      // The tail covers rows k through Vector.Length - 1, e.g. 70 - 1 - 64 = 5 gives six bits;
      // with 64 rows it gives a full 32 bits in the last word.
      int remaining = cColumn.Vector.Length - 1 - k;
      int last = actBitFull.Array.Length - 1;
      for (int i = 0; i <= remaining; i++)
      {
        int vocabIndex = ReadValue(cColumn.Vector, k);
        CopySelectionBit(actBitFull.Array, last, i, vocabularySelection, vocabIndex);
        k++;
      }
      return actBitFull;
    }

    // None when the whole vocabulary is selected; otherwise a row bit vector marking the rows holding a selected value.
    public static FSharpOption<BitArrayInline> calculateVectorSelection(CancellationToken token, VocabularySelection vocabularySelection, Field field)
    {
      if (vocabularySelection is VocabularySelection.AllCase)
      {
        return null;
      }
      BitArrayInline item = ((VocabularySelection.Partial)vocabularySelection).item;
      ColumnBase column = field.Column;
      BitArrayInline vectorSelection;
      if (column is CompressedColumn)
      {
        vectorSelection = ExpandSelectionBits(token, field, item, column);
      }
      else if (column is ConstantColumn)
      {
        // The constant is vocabulary entry 0, so every row is selected only if the selection has
        // length 1 with bit 0 set; otherwise all words stay zero.
        bool constantSelected = item.Length == 1 && (item.Array[0] & 1u) != 0u;
        int length = field.Length;
        int bits = length > 0 ? ((length - 1) >> 5) + 1 : 0;
        uint[] words = new uint[bits];
        if (constantSelected)
        {
          for (int i = 0; i < words.Length; i++)
          {
            words[i] = uint.MaxValue;
          }
        }
        vectorSelection = new BitArrayInline(words, length);
      }
      else
      {
        vectorSelection = Helper.systemfail<BitArrayInline>("unexpected");
      }
      return FSharpOption<BitArrayInline>.Some(vectorSelection);
    }

    /// <summary>
    /// Treats each entry of occur as a row index and adds one to the count of the vocabulary index
    /// stored at that row.
    /// </summary>
    internal static void CountCompressedValues(CancellationToken token, int[] occur, int[] list, ColumnBase column)
    {
      var cColumn = (CompressedColumn)column;
      for (int i = 0; i < occur.Length; i++)
      {
        token.ThrowIfCancellationRequested();
        int vocabIndex = ReadValue(cColumn.Vector, occur[i]);
        list[vocabIndex] = list[vocabIndex] + 1;
      }
    }

    /// <summary>
    /// Recounts vocabulary occurrences over only the given rows, keeping the same number of slots
    /// as the full counts.
    /// </summary>
    internal static int[] CountSelectedValues(CancellationToken token, int[] viewSelectionVector, int[] vocabOccurrence, Field field)
    {
      int[] childrenVocabOccurrence = new int[vocabOccurrence.Length];
      ColumnBase column = field.Column;
      if (column is CompressedColumn)
      {
        CountCompressedValues(token, viewSelectionVector, childrenVocabOccurrence, column);
      }
      else if (column is ConstantColumn)
      {
        if (childrenVocabOccurrence.Length > 0)
        {
          // Every listed row of a constant column holds entry 0, so its count is just the number
          // of listed rows; an empty count array stays empty.
          childrenVocabOccurrence[0] = viewSelectionVector.Length;
        }
      }
      else
      {
        Helper.systemfail<Unit>("unexpected");
      }
      return childrenVocabOccurrence;
    }

    public static FieldProfileInfo applyViewSelectionVector(CancellationToken token, FSharpOption<int[]> viewSelectionVector, FieldProfileInfo fieldProfileInfo)
    {
      Field viewMask = fieldProfileInfo.profiledField;
      FSharpOption<BitArrayInline> vocabularyBitMask = fieldProfileInfo.vectorSelection;
      FSharpOption<int[]> vocabularyOccurrenceCount =
        viewSelectionVector != null
          ? FSharpOption<int[]>.Some(CountSelectedValues(token, viewSelectionVector.Value, fieldProfileInfo.totalCounts, fieldProfileInfo.profiledField))
          : null;
      // Without a view vector the view counts are the total counts array itself, not a recount.
      int[] viewVocabOccurrence = vocabularyOccurrenceCount != null ? vocabularyOccurrenceCount.Value : fieldProfileInfo.totalCounts;
      return new FieldProfileInfo(
        viewMask,
        vocabularyBitMask,
        viewVocabOccurrence,
        fieldProfileInfo.totalCounts,
        fieldProfileInfo.vocabulary,
        fieldProfileInfo.vocabularyVector,
        fieldProfileInfo.isOriginalUnique);
    }

    public static FieldProfileInfo create(CancellationToken token, FSharpOption<int[]> viewSelectionVector, Field field)
    {
      Tuple<Cell[], FSharpOption<int[]>, bool, int[]> profile = ReadColumnProfileOrEmpty(token, field);
      FSharpOption<int[]> emptyVocabOccurrence = profile.Item2;
      Cell[] vocabulary = profile.Item1;
      int[] vocabOccurrence = profile.Item4;
      bool vocabIsWellDefined = profile.Item3;
      // Starts with no row selection and passes the same array as both view and total counts, so
      // an absent view leaves them identical.
      return applyViewSelectionVector(token, viewSelectionVector, new FieldProfileInfo(field, null, vocabOccurrence, vocabOccurrence, vocabulary, emptyVocabOccurrence, vocabIsWellDefined));
    }
  }
}
