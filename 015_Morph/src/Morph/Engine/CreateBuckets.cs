/*
 * Splits a numeric column into labelled buckets: Number cells fall into ceil((top - bottom) /
 * width) equal middle buckets or into open bottom and top buckets. The result is a compressed
 * label column, optionally with lower and upper bound columns. TryCreateBucketInfo validates the
 * action, then RunBucketingFunc runs either the Bucketize path, which keeps only the buckets that
 * occur, or the BucketizeWithEmptyBuckets path, which appends one row per empty bucket and pads
 * the input columns with Nothing. Both paths use GetBucket's index scheme and keep vocabulary slot
 * 0 for non-number cells. Nested function objects serve as per-row callbacks and share
 * dictionaries, counters and flags through FSharpRef cells.
 */
namespace Morph.Engine
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Runtime.CompilerServices;
  using System.Threading;
  using Microsoft.FSharp.Core;
  using Microsoft.FSharp.Collections;
  using Morph.FSContracts;

  /// <summary>
  /// Module of bucketing functions. Run and runPure are the public entry points; everything else is
  /// an internal helper or one of the types those helpers pass around.
  /// </summary>
  [CompilationMapping(SourceConstructFlags.Module)]
  public static class CreateBuckets
  {
    /// <summary>
    /// Maps a CreateBucketError to its message text. The threshold case gets one text, and every
    /// other case gets the other; with two cases that other case is NonPositiveWidth. Run reaches
    /// this through ErrorMessageFunc.
    /// </summary>
    internal static string ErrorMessage(CreateBuckets.CreateBucketError error) => error.IsBottomThresholdIsBiggerThanTop ? fp.cja(-1604461630) : fp.cja(-1604461689);

    /// <summary>
    /// A value belongs to the open bottom bucket when it lies below bottomThreshold. In
    /// BottomExclusiveTopInclusive mode the threshold itself also goes there, because middle
    /// buckets exclude their lower edge in that mode. With bottom 0, the value 0 goes to the bottom
    /// bucket in that mode but to middle bucket 0 in BottomInclusiveTopExclusive mode.
    /// </summary>
    internal static bool IsInBottomBucket<T>(CreateBuckets.InclusiveMode mode, T bottomThreshold, T value) => mode.IsBottomExclusiveTopInclusive ? LanguagePrimitives.HashCompare.GenericLessOrEqualIntrinsic<T>(value, bottomThreshold) : LanguagePrimitives.HashCompare.GenericLessThanIntrinsic<T>(value, bottomThreshold);

    /// <summary>
    /// Mirror of IsInBottomBucket. A value above topThreshold always counts, and the threshold
    /// itself counts only in BottomInclusiveTopExclusive mode, where middle buckets exclude their
    /// upper edge. With top 10, the value 10 lands in the top bucket in that mode but stays in the
    /// last middle bucket in BottomExclusiveTopInclusive mode.
    /// </summary>
    internal static bool IsInTopBucket<T>(CreateBuckets.InclusiveMode mode, T topThreshold, T value) => mode.IsBottomExclusiveTopInclusive ? LanguagePrimitives.HashCompare.GenericGreaterThanIntrinsic<T>(value, topThreshold) : LanguagePrimitives.HashCompare.GenericGreaterOrEqualIntrinsic<T>(value, topThreshold);

    internal static T Identity<T>(T value) => value;

    internal static int Increment(int value) => value + 1;

    /// <summary>
    /// Number of middle buckets: the span between the thresholds divided by the width, rounded up
    /// so a final partial bucket still counts. Example: bottom 0, top 10, width 3 gives 10 / 3 =
    /// 3.33, ceiling 4. The last bucket is then [9, 10] after GetBucket clamps it. Vocabularies in
    /// the empty-buckets path add three slots to this count.
    /// </summary>
    internal static int BucketsCount(CreateBuckets.CreateBucketInfo info)
    {
      return (int)Math.Ceiling((info._topThreshold - info._bottomThreshold) / info._bucketWidth);
    }

    /// <summary>
    /// Turns a bucket index into bounds. Index bucketsCount is the bottom bucket and bucketsCount +
    /// 1 is the top bucket. Indexes 0 to bucketsCount - 1 are middle buckets from bottom + index *
    /// width to bottom + (index + 1) * width, with the upper edge clamped to topThreshold by
    /// Math.Min. Example with bottom 0, top 10, width 3, count 4: index 3 gives [9, 10], not [9,
    /// 12]. Index 4 gives the bottom bucket at 0, and index 5 gives the top bucket at 10.
    /// </summary>
    internal static CreateBuckets.Bucket GetBucket(CreateBuckets.CreateBucketInfo info, int bucketsCount, int index) => index == bucketsCount ? CreateBuckets.Bucket.NewBottomBucket(info._bottomThreshold) : index == bucketsCount + 1 ? CreateBuckets.Bucket.NewTopBucket(info._topThreshold) : CreateBuckets.Bucket.NewMiddleBucket(info._bottomThreshold + Convert.ToDecimal(index) * info._bucketWidth, Math.Min(info._bottomThreshold + Convert.ToDecimal(index + 1) * info._bucketWidth, info._topThreshold));

    /// <summary>
    /// Returns the GetBucket index for a cell, or None when the cell is not a Number. Callers turn
    /// None into vocabulary slot 0 or into a Nothing cell.
    /// </summary>
    internal static FSharpOption<int> TryGetBucketIndex(CreateBuckets.CreateBucketInfo info, int bucketsCount, Morph.FSContracts.Cell cell)
    {
      if (cell is Morph.FSContracts.Cell.Number number)
      {
        decimal value = number.Item;
        // The checks run in the order bottom, top, middle, so a value sitting on a threshold is
        // settled by the inclusive mode before any division. For middle values the offset from
        // bottom is divided by the width. In BottomInclusiveTopExclusive mode the quotient is
        // truncated, which equals floor because the offset is not negative here. In the other
        // mode, ceiling minus one moves exact edges down one bucket. Example, bottom 0, width 3:
        // value 3 gives bucket 1 when truncated but ceil(1) - 1 = 0 in the exclusive mode, while
        // 3.1 gives 1 in both.
        return FSharpOption<int>.Some(IsInBottomBucket<decimal>(info._inclusiveMode, info._bottomThreshold, value) ? bucketsCount : IsInTopBucket<decimal>(info._inclusiveMode, info._topThreshold, value) ? bucketsCount + 1 : info._inclusiveMode.IsBottomExclusiveTopInclusive ? (int)Math.Ceiling((value - info._bottomThreshold) / info._bucketWidth) - 1 : (int)((value - info._bottomThreshold) / info._bucketWidth));
      }
      // Every cell that is not the Number case ends here; null is how the None option is
      // represented.
      return null;
    }

    /// <summary>
    /// Fills the pattern that matches the bucket's case. The middle pattern receives the lower edge
    /// as format argument 0 and the upper edge as argument 1. The top pattern receives topThreshold
    /// and the bottom pattern receives bottomThreshold, each as argument 0. Every number is
    /// formatted with ColumnFormat.Number through ContractsUtil.FormatNumber. A bucket that is
    /// neither middle nor top is treated as the bottom case.
    /// </summary>
    internal static string FormatBucketLabel(CreateBuckets.BucketLabelPattern pattern, CreateBuckets.Bucket bucket)
    {
      if (bucket.IsMiddleBucket)
      {
        return string.Format(pattern._middleBucket, Morph.CSContracts.Util.ContractsUtil.FormatNumber(bucket._range, Morph.FSContracts.ColumnFormat.Number, null), Morph.CSContracts.Util.ContractsUtil.FormatNumber(bucket.item2, Morph.FSContracts.ColumnFormat.Number, null));
      }
      if (bucket.IsTopBucket)
      {
        return string.Format(pattern._topBucket, Morph.CSContracts.Util.ContractsUtil.FormatNumber(bucket._bottomBound, Morph.FSContracts.ColumnFormat.Number, null));
      }
      return string.Format(pattern._bottomBucket, Morph.CSContracts.Util.ContractsUtil.FormatNumber(bucket._topBound, Morph.FSContracts.ColumnFormat.Number, null));
    }

    /// <summary>
    /// Wraps a pattern in a FormatLabelFunc so callers get a Bucket-to-Text-cell function. A new
    /// wrapper is built on every call, including once per vocabulary write inside the per-row and
    /// per-entry callbacks.
    /// </summary>
    internal static FSharpFunc<CreateBuckets.Bucket, Morph.FSContracts.Cell> LabelFormatter(CreateBuckets.BucketLabelPattern pattern) => new CreateBuckets.FormatLabelFunc(pattern);

    /// <summary>
    /// Lower edge of a bucket as a cell: a middle bucket's lower edge, topThreshold for the top
    /// bucket, and Nothing for the bottom bucket, which has no lower edge.
    /// </summary>
    internal static Morph.FSContracts.Cell BottomBoundCell(CreateBuckets.Bucket bucket)
    {
      if (bucket.IsMiddleBucket)
      {
        return Morph.FSContracts.Cell.NewNumber(bucket._range);
      }
      if (bucket.IsTopBucket)
      {
        return Morph.FSContracts.Cell.NewNumber(bucket._bottomBound);
      }
      return Morph.FSContracts.Cell.Nothing;
    }

    /// <summary>
    /// Upper edge of a bucket as a cell: a middle bucket's upper edge (already clamped to
    /// topThreshold), Nothing for the open top bucket, and bottomThreshold for the bottom bucket.
    /// </summary>
    internal static Morph.FSContracts.Cell TopBoundCell(CreateBuckets.Bucket bucket)
    {
      if (bucket.IsMiddleBucket)
      {
        return Morph.FSContracts.Cell.NewNumber(bucket.item2);
      }
      if (bucket.IsTopBucket)
      {
        return Morph.FSContracts.Cell.Nothing;
      }
      return Morph.FSContracts.Cell.NewNumber(bucket._topBound);
    }

    /// <summary>
    /// Shifts the bucket index up by one so slot 0 stays free for Nothing. Non-number cells give 0,
    /// middle bucket i gives i + 1, the bottom bucket gives bucketsCount + 1 and the top bucket
    /// gives bucketsCount + 2. That is why the empty-buckets vocabulary has bucketsCount + 3 slots.
    /// </summary>
    internal static int GetVocabularyIndex(CreateBuckets.CreateBucketInfo info, int bucketsCount, Morph.FSContracts.Cell cell) => OptionModule.DefaultWith<int>(CreateBuckets.ZeroFunc.Instance, OptionModule.Map<int, int>(CreateBuckets.IncrementFunc.Instance, TryGetBucketIndex(info, bucketsCount, cell)));

    /// <summary>
    /// Records what a vocabulary slot holds once a row has been assigned to it. The label is
    /// rewritten each time a row hits the same slot, always with the same text. A slot that has
    /// been written is no longer null, which is how FillEmptyBucketFunc later tells used buckets
    /// from empty ones.
    /// </summary>
    internal static void FillVocabulary(CreateBuckets.CreateBucketInfo info, int bucketsCount, Morph.FSContracts.Cell[] vocabulary, FSharpRef<bool> hasNothing, int index)
    {
      switch (index)
      {
        case 0:
          {
            // Only the shared flag changes here, because the builder already put Nothing into slot
            // 0.
            hasNothing.contents = true;
            return;
          }
        default:
          {
            // Subtracting one undoes the shift from GetVocabularyIndex. With bucketsCount 4, slot
            // 5 is bucket 4, the bottom bucket, and slot 6 is the top bucket.
            CreateBuckets.Bucket bucket = GetBucket(info, bucketsCount, index - 1);
            vocabulary[index] = LabelFormatter(info._bucketLabelPattern).Invoke(bucket);
            return;
          }
      }
    }

    /// <summary>
    /// Builds the label column for the FillWithEmptyLine option, where every bucket, including the
    /// bottom and top ones, owns a fixed vocabulary slot. Rows are mapped to slots, then each slot
    /// still null gets its label and one appended row. The column is therefore longer than the
    /// source by the number of empty buckets, and RunBucketingFunc pads the other columns to make
    /// up that difference.
    /// </summary>
    internal static Morph.FSContracts.CompressedColumn BuildBucketColumnWithEmptyBuckets(CancellationToken token, CreateBuckets.CreateBucketInfo info)
    {
      int bucketsCount = BucketsCount(info);
      // Slot layout: 0 for Nothing, 1 to bucketsCount for middle buckets, then the bottom and top
      // buckets. With a count of 4 this gives 7 slots.
      Morph.FSContracts.Cell[] vocabulary = ArrayModule.ZeroCreate<Morph.FSContracts.Cell>(bucketsCount + 3);
      // Slot 0 is set before the empty-slot pass, which acts only on null slots, so it is not
      // handed a label like a bucket slot.
      vocabulary[0] = Morph.FSContracts.Cell.Nothing;
      int index;
      FSharpRef<bool> hasNothing = new FSharpRef<bool>(false);
      Morph.FSContracts.ColumnBase column = info._field.Column;
      Morph.DataServices.Aux.IntCompressor builder;
      // With no source rows no slot gets filled during mapping, so the pass at the end adds one
      // row for every bucket, bottom and top included.
      if (column.Length == 0)
      {
        index = vocabulary.Length;
        builder = new Morph.DataServices.Aux.IntCompressor(index, vocabulary.Length - 1);
      }
      else if (column is Morph.FSContracts.ConstantColumn constant)
      {
        // A constant column has one value for all rows, so its slot is computed and filled once
        // and the builder repeats it for the column's length.
        index = GetVocabularyIndex(info, bucketsCount, constant.Constant);
        FillVocabulary(info, bucketsCount, vocabulary, hasNothing, index);
        builder = Morph.FSContracts.ColumnVectorBuilder.create(constant.Length, index);
      }
      else
      {
        // General case: VocabularyIndexFunc is called per row and, besides returning the slot,
        // fills the shared vocabulary and sets hasNothing. Those are inspected for empty slots
        // only after this call.
        builder = Morph.FSContracts.ColumnVectorBuilder.init(vocabulary.Length - 1, column.Length, new CreateBuckets.VocabularyIndexFunc(token, info, bucketsCount, vocabulary, hasNothing, column));
      }
      // Walks the vocabulary in slot order. A null slot means no row reached that bucket, so
      // FillEmptyBucketFunc writes its label and appends a row pointing at it. Example: with 7
      // slots and rows reaching only slots 2 and 5, slots 1, 3, 4 and 6 each get one extra row.
      ArrayModule.IterateIndexed<Morph.FSContracts.Cell>(new CreateBuckets.FillEmptyBucketFunc(token, info, bucketsCount, vocabulary, builder), vocabulary);
      // hasNothing reflects only source rows that were not numbers; rows appended for empty
      // buckets point at bucket slots, never at slot 0.
      return new Morph.FSContracts.CompressedColumn(vocabulary, builder.ToColumnVector(), hasNothing.contents, true);
    }

    /// <summary>
    /// Adds lower and upper bound columns to the empty-buckets label column. Both bound
    /// vocabularies are indexed exactly like the label vocabulary, with slot i describing bucket i
    /// - 1. That lets them share its row vector, including the rows appended for empty buckets.
    /// </summary>
    internal static CreateBuckets.BucketColumnWithBounds BuildBucketColumnWithBoundsAndEmptyBuckets(CancellationToken token, CreateBuckets.CreateBucketInfo info)
    {
      int index;
      // Built first, because its vocabulary length fixes the size of the two bound arrays.
      Morph.FSContracts.CompressedColumn bucketColumn = BuildBucketColumnWithEmptyBuckets(token, info);
      Morph.FSContracts.Cell[] topBounds, bottomBounds;
      int lastIndex;
      CreateBuckets.Bucket bucket;
      // Recomputed from the same info as inside BuildBucketColumnWithEmptyBuckets, so the slot
      // layout agrees with the label vocabulary.
      int bucketsCount = BucketsCount(info);
      topBounds = ArrayModule.ZeroCreate<Morph.FSContracts.Cell>(bucketColumn.Vocabulary.Length);
      // Slot 0 is the slot for rows that were not numbers, so its bounds are Nothing as well.
      topBounds[0] = Morph.FSContracts.Cell.Nothing;
      bottomBounds = ArrayModule.ZeroCreate<Morph.FSContracts.Cell>(bucketColumn.Vocabulary.Length);
      bottomBounds[0] = Morph.FSContracts.Cell.Nothing;
      index = 1;
      lastIndex = bucketColumn.Vocabulary.Length - 1;
      // The loop fills slots 1 through the last slot. With bucketsCount 4 that is slots 1 to 6:
      // slot 5 is the bottom bucket (upper bound bottomThreshold, lower bound Nothing) and slot 6
      // is the top bucket (lower bound topThreshold, upper bound Nothing).
      if (lastIndex >= index)
      {
        do
        {
          // Slot index minus one is the bucket index, matching the label vocabulary.
          bucket = GetBucket(info, bucketsCount, index - 1);
          topBounds[index] = TopBoundCell(bucket);
          bottomBounds[index] = BottomBoundCell(bucket);
          index = index + 1;
        }
        while (index != lastIndex + 1);
      }
      // The bound arrays repeat Nothing: in slot 0 and again as the bottom bucket's lower bound or
      // the top bucket's upper bound. They therefore go through DeduplicateVocabulary together
      // with the label column's vector instead of being wrapped directly. hasNothing is passed as
      // true because slot 0 holds Nothing in both arrays.
      return new CreateBuckets.BucketColumnWithBounds(bucketColumn, Morph.FSContracts.CompressedColumn.DeduplicateVocabulary(bottomBounds, bucketColumn.Vector, true, true), Morph.FSContracts.CompressedColumn.DeduplicateVocabulary(topBounds, bucketColumn.Vector, true, true));
    }

    /// <summary>
    /// Chooses the empty-buckets builder by the boundary-column setting and wraps its output in the
    /// matching BucketingResult case.
    /// </summary>
    internal static CreateBuckets.BucketingResult BucketizeWithEmptyBuckets(CancellationToken token, CreateBuckets.CreateBucketInfo info) => info._addUpperLowerBoundaryColumn ? CreateBuckets.BucketingResult.NewBucketColumnWithBounds(BuildBucketColumnWithBoundsAndEmptyBuckets(token, info)) : CreateBuckets.BucketingResult.NewBucketColumn(BuildBucketColumnWithEmptyBuckets(token, info));

    /// <summary>
    /// Builds the label column for the Skip option, where only buckets that occur get a vocabulary
    /// entry. Slots are handed out in order of first appearance, starting at 1, through a
    /// dictionary from bucket index to slot. Labels are written only after every row has been
    /// mapped.
    /// </summary>
    internal static Morph.FSContracts.ColumnBase BuildBucketColumn(CancellationToken token, CreateBuckets.CreateBucketInfo info)
    {
      int bucketsCount = BucketsCount(info);
      Dictionary<int, int> dict;
      Morph.FSContracts.ColumnBase source = info._field.Column;
      Morph.FSContracts.ConstantColumn constantSource = source as Morph.FSContracts.ConstantColumn;
      Morph.FSContracts.ColumnBase column;
      FSharpRef<bool> hasNothing;
      Morph.FSContracts.Cell[] vocabulary;
      // A constant source stays constant: its single value is bucketed once, and the result is a
      // ConstantColumn holding that label, or Nothing when the value is not a number.
      if (constantSource != null)
      {
        CreateBuckets.NothingCellFunc nothing = CreateBuckets.NothingCellFunc.Instance;
        FSharpOption<int> bucketIndex = TryGetBucketIndex(info, bucketsCount, constantSource.Constant);
        FSharpFunc<CreateBuckets.Bucket, Morph.FSContracts.Cell> formatLabel = LabelFormatter(info._bucketLabelPattern);
        // Map runs only when TryGetBucketIndex returned an index; otherwise DefaultWith calls
        // NothingCellFunc. ConstantLabelFunc takes the raw bucket index with no +1 shift, because
        // a ConstantColumn has no vocabulary slots.
        Morph.FSContracts.Cell label = OptionModule.DefaultWith<Morph.FSContracts.Cell>(nothing, OptionModule.Map<int, Morph.FSContracts.Cell>(new CreateBuckets.ConstantLabelFunc(info, bucketsCount, formatLabel), bucketIndex));
        return new Morph.FSContracts.ConstantColumn(constantSource.Length, label);
      }
      column = source;
      dict = new Dictionary<int, int>();
      // Next free slot. It starts at 1 because 0 is kept for non-number cells. DictionaryIndexFunc
      // shares this counter, the dictionary and hasNothing by reference.
      FSharpRef<int> currentVocabularyIndex = new FSharpRef<int>(1);
      hasNothing = new FSharpRef<bool>(false);
      // Each row call assigns or reuses a slot. Example, bottom 0, top 10, width 3,
      // BottomInclusiveTopExclusive: rows 12, 1, 12 and a text cell give bucket indexes 5, 0, 5
      // and none, and therefore slots 1, 2, 1 and 0.
      Morph.FSContracts.CompressedBitArray vector = Morph.FSContracts.ColumnVector.init(false, bucketsCount, column.Length, new CreateBuckets.DictionaryIndexFunc(token, info, bucketsCount, column, dict, currentVocabularyIndex, hasNothing));
      // Sized from the dictionary after every row has been mapped; slot 0 keeps Nothing and the
      // other slots are overwritten below. For the example above this gives 3 slots: Nothing, the
      // top bucket's label and middle bucket 0's label.
      vocabulary = ArrayModule.Create<Morph.FSContracts.Cell>(dict.Count + 1, Morph.FSContracts.Cell.Nothing);
      // Each dictionary entry writes the label of bucket Key into slot Value. The values are
      // distinct and run from 1 to dict.Count, so every slot except 0 is written.
      SeqModule.Iterate<KeyValuePair<int, int>>(new CreateBuckets.FillLabelVocabularyFunc(info, bucketsCount, vocabulary), dict);
      return new Morph.FSContracts.CompressedColumn(vocabulary, vector, hasNothing.contents, true);
    }

    /// <summary>
    /// Skip-option counterpart of BuildBucketColumnWithBoundsAndEmptyBuckets. The label column is
    /// built as in BuildBucketColumn. Two more vocabularies of the same size hold each occurring
    /// bucket's lower and upper edge at the same slots, so all three columns share one row vector.
    /// </summary>
    internal static CreateBuckets.BucketColumnWithBounds BuildBucketColumnWithBounds(CancellationToken token, CreateBuckets.CreateBucketInfo info)
    {
      int bucketsCount = BucketsCount(info);
      Dictionary<int, int> dict;
      FSharpRef<bool> hasNothing;
      Tuple<Morph.FSContracts.Cell, Morph.FSContracts.Cell, Morph.FSContracts.Cell> cells;
      Morph.FSContracts.CompressedBitArray vector;
      Morph.FSContracts.ColumnBase source = info._field.Column;
      Morph.FSContracts.ConstantColumn constantSource = source as Morph.FSContracts.ConstantColumn;
      Morph.FSContracts.ColumnBase column;
      Morph.FSContracts.Cell[] labelVocabulary, topBoundVocabulary;
      FSharpRef<bool> topBoundHasNothing;
      Morph.FSContracts.Cell[] bottomBoundVocabulary;
      FSharpRef<bool> bottomBoundHasNothing;
      if (constantSource != null)
      {
        // Constant source: for a number, ConstantBoundsFunc returns the label, lower bound and
        // upper bound in that order; NothingCellsFunc gives three Nothing cells otherwise. Each of
        // the three becomes a ConstantColumn of the source length.
        cells = OptionModule.DefaultWith<Tuple<Morph.FSContracts.Cell, Morph.FSContracts.Cell, Morph.FSContracts.Cell>>(CreateBuckets.NothingCellsFunc.Instance, OptionModule.Map<int, Tuple<Morph.FSContracts.Cell, Morph.FSContracts.Cell, Morph.FSContracts.Cell>>(new CreateBuckets.ConstantBoundsFunc(info, bucketsCount), TryGetBucketIndex(info, bucketsCount, constantSource.Constant)));
        // Item1 is the label, Item2 the lower bound and Item3 the upper bound; keep that order in
        // step with ConstantBoundsFunc and NothingCellsFunc.
        Morph.FSContracts.Cell topBound = cells.Item3, label = cells.Item1, bottomBound = cells.Item2;
        int length = constantSource.Length;
        return new CreateBuckets.BucketColumnWithBounds(new Morph.FSContracts.ConstantColumn(length, label), new Morph.FSContracts.ConstantColumn(length, bottomBound), new Morph.FSContracts.ConstantColumn(length, topBound));
      }
      column = source;
      dict = new Dictionary<int, int>();
      FSharpRef<int> currentVocabularyIndex = new FSharpRef<int>(1);
      hasNothing = new FSharpRef<bool>(false);
      // Same first-appearance slot assignment as BuildBucketColumn, done by
      // BoundsDictionaryIndexFunc with its own dictionary, counter and hasNothing flag.
      vector = Morph.FSContracts.ColumnVector.init(false, bucketsCount, column.Length, new CreateBuckets.BoundsDictionaryIndexFunc(token, info, bucketsCount, column, dict, currentVocabularyIndex, hasNothing));
      // All three vocabularies share one size and slot layout, so the single vector indexes each
      // of them correctly.
      labelVocabulary = ArrayModule.Create<Morph.FSContracts.Cell>(dict.Count + 1, Morph.FSContracts.Cell.Nothing);
      topBoundVocabulary = ArrayModule.Create<Morph.FSContracts.Cell>(dict.Count + 1, Morph.FSContracts.Cell.Nothing);
      topBoundHasNothing = new FSharpRef<bool>(false);
      bottomBoundVocabulary = ArrayModule.Create<Morph.FSContracts.Cell>(dict.Count + 1, Morph.FSContracts.Cell.Nothing);
      bottomBoundHasNothing = new FSharpRef<bool>(false);
      // Fills the label and both bound slots for every bucket that occurred, and raises a flag
      // when some bound is Nothing: the bottom bucket has no lower edge and the top bucket has no
      // upper edge.
      SeqModule.Iterate<KeyValuePair<int, int>>(new CreateBuckets.FillBoundsVocabularyFunc(info, bucketsCount, labelVocabulary, topBoundVocabulary, topBoundHasNothing, bottomBoundVocabulary, bottomBoundHasNothing), dict);
      // The label column's hasNothing comes only from rows that were not numbers, since every
      // bucket label is a Text cell.
      Morph.FSContracts.CompressedColumn labelColumn = new Morph.FSContracts.CompressedColumn(labelVocabulary, vector, hasNothing.contents, true);
      bool bottomHasNothing;
      // A bound column contains Nothing either through rows mapped to slot 0, which is Nothing in
      // every vocabulary, or through an open edge of an overflow bucket. Either source sets the
      // flag passed to DeduplicateVocabulary.
      if (hasNothing.contents)
      {
        bottomHasNothing = true;
      }
      else
      {
        bottomHasNothing = bottomBoundHasNothing.contents;
      }
      // Only the bound vocabularies are deduplicated, because they can hold Nothing both in slot 0
      // and in an overflow bucket's slot.
      Morph.FSContracts.CompressedColumn bottomColumn = Morph.FSContracts.CompressedColumn.DeduplicateVocabulary(bottomBoundVocabulary, vector, bottomHasNothing, true);
      bool topHasNothing;
      if (hasNothing.contents)
      {
        topHasNothing = true;
      }
      else
      {
        topHasNothing = topBoundHasNothing.contents;
      }
      return new CreateBuckets.BucketColumnWithBounds(labelColumn, bottomColumn, Morph.FSContracts.CompressedColumn.DeduplicateVocabulary(topBoundVocabulary, vector, topHasNothing, true));
    }

    /// <summary>
    /// Skip-option counterpart of BucketizeWithEmptyBuckets; it chooses a builder by the same
    /// boundary-column setting.
    /// </summary>
    internal static CreateBuckets.BucketingResult Bucketize(CancellationToken token, CreateBuckets.CreateBucketInfo info) => info._addUpperLowerBoundaryColumn ? CreateBuckets.BucketingResult.NewBucketColumnWithBounds(BuildBucketColumnWithBounds(token, info)) : CreateBuckets.BucketingResult.NewBucketColumn(BuildBucketColumn(token, info));

    /// <summary>
    /// Picks the three format strings for a label style, in bottom, middle, top order. Signs and
    /// Dots pass identical bottom and top strings and differ only in the middle one. Any other
    /// style value fails through Helper.systemfail.
    /// </summary>
    internal static CreateBuckets.BucketLabelPattern LabelPattern(Morph.CSContracts.CreateBucketsLabelStyle style)
    {
      switch (style)
      {
        case Morph.CSContracts.CreateBucketsLabelStyle.Signs:
          return new CreateBuckets.BucketLabelPattern(fp.cja(-1604459447), fp.cja(-1604459428), fp.cja(-1604459416));
        case Morph.CSContracts.CreateBucketsLabelStyle.Words:
          return new CreateBuckets.BucketLabelPattern(fp.cja(-1604459393), fp.cja(-1604459509), fp.cja(-1604459496));
        case Morph.CSContracts.CreateBucketsLabelStyle.Dots:
          return new CreateBuckets.BucketLabelPattern(fp.cja(-1604459447), fp.cja(-1604459469), fp.cja(-1604459416));
        default:
          return Morph.FSContracts.Helper.systemfail<CreateBuckets.BucketLabelPattern>(fp.cja(-1604461664));
      }
    }

    /// <summary>
    /// Validates the action into a CreateBucketInfo. The width is checked first, so an action with
    /// both a zero width and reversed thresholds reports NonPositiveWidth.
    /// </summary>
    internal static FSharpResult<CreateBuckets.CreateBucketInfo, CreateBuckets.CreateBucketError> TryCreateBucketInfo(Model model, Morph.CSContracts.Actions.CreateBucketsAction action)
    {
      Morph.CSContracts.MetaDataset firstInput = (action).FirstInput;
      // The three settings are resolved against the model's parameters and the first input, and
      // any of them can come back without a value; the checks below handle that.
      System.Nullable<decimal> width = action.BucketWidth.GetDecimalValue(model.Parameters, firstInput);
      System.Nullable<decimal> bottom = action.BottomThreshold.GetDecimalValue(model.Parameters, firstInput);
      System.Nullable<decimal> top = action.UpperThreshold.GetDecimalValue(model.Parameters, firstInput);
      // Rejects a missing or non-positive width; the decimal built here is zero. The width is a
      // divisor in BucketsCount and TryGetBucketIndex, so zero must not get past this point.
      if (!width.HasValue || width.Value <= new decimal(0, 0, 0, false, 0))
      {
        return FSharpResult<CreateBuckets.CreateBucketInfo, CreateBuckets.CreateBucketError>.NewError(CreateBuckets.CreateBucketError.NonPositiveWidth);
      }
      else if (bottom.HasValue && top.HasValue && bottom.Value < top.Value)
      {
        // The column to bucket is found by name among the first input's fields, the same field
        // list that is stored as the input dataset below.
        Morph.FSContracts.Field field = Morph.DataServices.DatasetModule.TrySelectField(action.ColumnName, firstInput.Dataset.Fields);
        decimal bottomThreshold = bottom.Value;
        decimal bucketWidth = width.Value;
        decimal topThreshold = top.Value;
        CreateBuckets.InclusiveMode inclusiveMode;
        // The action's two modes map one-to-one onto InclusiveMode; any other value fails through
        // Helper.systemfail.
        switch (action.Mode)
        {
          case Morph.CSContracts.CreateBucketsMode.LowerInclusiveUpperExclusive:
            inclusiveMode = CreateBuckets.InclusiveMode.BottomInclusiveTopExclusive;
            break;
          case Morph.CSContracts.CreateBucketsMode.LowerExclusiveUpperInclusive:
            inclusiveMode = CreateBuckets.InclusiveMode.BottomExclusiveTopInclusive;
            break;
          default:
            inclusiveMode = Morph.FSContracts.Helper.systemfail<CreateBuckets.InclusiveMode>(fp.cja(-1604459328));
            break;
        }
        CreateBuckets.EmptyBuckets emptyBuckets;
        // GenerateEmptyRowsForEmptyBuckets selects FillWithEmptyLine. That later routes
        // RunBucketingFunc to the builders that append rows for empty buckets.
        if (action.GenerateEmptyRowsForEmptyBuckets)
        {
          emptyBuckets = CreateBuckets.EmptyBuckets.FillWithEmptyLine;
        }
        else
        {
          emptyBuckets = CreateBuckets.EmptyBuckets.Skip;
        }
        // Everything the builders need is captured here, including all input fields, so later
        // steps read only this record and the evaluation context.
        return FSharpResult<CreateBuckets.CreateBucketInfo, CreateBuckets.CreateBucketError>.NewOk(new CreateBuckets.CreateBucketInfo(field, bottomThreshold, bucketWidth, topThreshold, inclusiveMode, emptyBuckets, LabelPattern(action.LabelStyle), firstInput.Dataset.Fields, action.BucketColumnName, action.AddColumnsWithLowerUpperBoundaries));
      }
      else
      {
        return FSharpResult<CreateBuckets.CreateBucketInfo, CreateBuckets.CreateBucketError>.NewError(CreateBuckets.CreateBucketError.BottomThresholdIsBiggerThanTop);
      }
    }

    /// <summary>
    /// Appends the shared padding column after a field's existing rows via
    /// ColumnCombinator.addColumns and builds a new Field from the old one and the longer column.
    /// RunBucketingFunc uses it so input columns line up with a bucket column that gained rows at
    /// its end.
    /// </summary>
    internal static Morph.FSContracts.Field PadField(CancellationToken token, Morph.FSContracts.ConstantColumn padding, Morph.FSContracts.Field field)
    {
      Morph.FSContracts.ColumnBase column = Morph.DataServices.ColumnCombinator.addColumns(token, field.Column, padding);
      return new Morph.FSContracts.Field(field, column);
    }

    /// <summary>
    /// Validates the action and runs RunBucketingFunc only on success. The error case comes back as
    /// a value rather than being raised, so callers can inspect the CreateBucketError.
    /// </summary>
    public static FSharpResult<Morph.FSContracts.Field[], CreateBuckets.CreateBucketError> runPure(EvaluationContext context, Morph.CSContracts.Actions.CreateBucketsAction action) => ResultModule.Map<CreateBuckets.CreateBucketInfo, Morph.FSContracts.Field[], CreateBuckets.CreateBucketError>(new CreateBuckets.RunBucketingFunc(context, action), TryCreateBucketInfo(context.Model, action));

    /// <summary>
    /// Same as runPure, but passes the result through Result.failError with ErrorMessage as the
    /// source of the text, so callers receive the field array directly on success.
    /// </summary>
    public static Morph.FSContracts.Field[] Run(EvaluationContext context, Morph.CSContracts.Actions.CreateBucketsAction action) => Morph.FSContracts.Result.failError<CreateBuckets.CreateBucketError, Morph.FSContracts.Field[]>(CreateBuckets.ErrorMessageFunc.Instance, runPure(context, action));

    /// <summary>
    /// Value-type union of the three bucket shapes, told apart by _tag: 0 bottom, 1 middle, 2 top.
    /// Each case sets only its own fields and leaves the others at zero. Comparison, equality and
    /// hashing read only the fields of the case at hand.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public struct Bucket : IEquatable<CreateBuckets.Bucket>, System.Collections.IStructuralEquatable, System.IComparable<CreateBuckets.Bucket>, System.IComparable, System.Collections.IStructuralComparable
    {
      /// <summary>
      /// Bottom case only: the bucket's upper edge, which GetBucket sets to bottomThreshold.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal decimal _topBound;

      /// <summary>
      /// Middle case only: the bucket's lower edge.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal decimal _range;

      /// <summary>
      /// Middle case only: the bucket's upper edge, already clamped to topThreshold.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal decimal item2;

      /// <summary>
      /// Top case only: the bucket's lower edge, which GetBucket sets to topThreshold.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal decimal _bottomBound;

      /// <summary>
      /// Case tag read by the Is properties, CompareTo, Equals and the hash.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal int _tag;

      /// <summary>
      /// The three constructors differ only in the type of their last parameter (bool, byte,
      /// sbyte). Its value is ignored; it only separates the bottom and top overloads, which would
      /// otherwise share a signature.
      /// </summary>
      [DebuggerNonUserCode]
      internal Bucket(decimal topBound, int tag, bool bottomCase) : this()
      {
        this._topBound = topBound;
        this._tag = tag;
      }

      [DebuggerNonUserCode]
      internal Bucket(decimal range, decimal upper, int tag, byte middleCase) : this()
      {
        this._range = range;
        this.item2 = upper;
        this._tag = tag;
      }

      [DebuggerNonUserCode]
      internal Bucket(decimal bottomBound, int tag, sbyte topCase) : this()
      {
        this._bottomBound = bottomBound;
        this._tag = tag;
      }

      /// <summary>
      /// Bottom case, tag 0; the argument is the bucket's upper edge.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
      public static CreateBuckets.Bucket NewBottomBucket(decimal _topBound) => new CreateBuckets.Bucket(_topBound, 0, false);

      [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
      public bool IsBottomBucket => this.Tag == 0;

      /// <summary>
      /// Middle case, tag 1; the arguments are the lower edge, then the upper edge.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
      public static CreateBuckets.Bucket NewMiddleBucket(decimal _range, decimal item2) => new CreateBuckets.Bucket(_range, item2, 1, 0);

      [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
      public bool IsMiddleBucket => this.Tag == 1;

      /// <summary>
      /// Top case, tag 2; the argument is the bucket's lower edge.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.UnionCase, 2)]
      public static CreateBuckets.Bucket NewTopBucket(decimal _bottomBound) => new CreateBuckets.Bucket(_bottomBound, 2, 0);

      [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
      public bool IsTopBucket => this.Tag == 2;

      /// <summary>
      /// Read-only accessors for the case fields. Each is meaningful only for its own case and
      /// reads zero for the others.
      /// </summary>
      [CompilationMapping(SourceConstructFlags.Field, 0, 0), DebuggerNonUserCode]
      public decimal topBound => this._topBound;

      [CompilationMapping(SourceConstructFlags.Field, 1, 0), DebuggerNonUserCode]
      public decimal range => this._range;

      [CompilationMapping(SourceConstructFlags.Field, 1, 1), DebuggerNonUserCode]
      public decimal Item2 => this.item2;

      [CompilationMapping(SourceConstructFlags.Field, 2, 0), DebuggerNonUserCode]
      public decimal bottomBound => this._bottomBound;

      /// Get the tag associated with the union.
      [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
      public int Tag => this._tag;

      /// <summary>
      /// Debugger display text, formatted through a printf-style format obtained from fp.cja.
      /// </summary>
      [SpecialName, DebuggerNonUserCode]
      internal object __DebugDisplay() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<CreateBuckets.Bucket, string>>(new PrintfFormat<FSharpFunc<CreateBuckets.Bucket, string>, Unit, string, string, string>(fp.cja(-1604461813))).Invoke(this);

      public override string ToString() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<CreateBuckets.Bucket, string>>(new PrintfFormat<FSharpFunc<CreateBuckets.Bucket, string>, Unit, string, string, CreateBuckets.Bucket>(fp.cja(-1604462969))).Invoke(this);

      /// <summary>
      /// Orders buckets first by tag, so every bottom bucket sorts before every middle bucket and
      /// every middle bucket before every top bucket, which matches value order. Within a case,
      /// middle buckets compare by lower edge and then upper edge, and the others compare by their
      /// single edge. The tag difference is returned as it is, so a bottom against a top gives -2
      /// rather than -1.
      /// </summary>
      public int CompareTo(CreateBuckets.Bucket obj)
      {
        int thisTag = this._tag;
        int otherTag = obj._tag;
        if (thisTag != otherTag)
        {
          return thisTag - otherTag;
        }
        if (this.IsMiddleBucket)
        {
          int result = decimal.Compare(this._range, obj._range);
          if (result < 0)
          {
            return result;
          }
          if (result > 0)
          {
            return result;
          }
          return decimal.Compare(this.item2, obj.item2);
        }
        if (this.IsTopBucket)
        {
          return decimal.Compare(this._bottomBound, obj._bottomBound);
        }
        return decimal.Compare(this._topBound, obj._topBound);
      }

      /// <summary>
      /// Unboxes without a type check: a non-Bucket argument throws InvalidCastException and null
      /// throws NullReferenceException.
      /// </summary>
      public int CompareTo(object obj) => this.CompareTo((CreateBuckets.Bucket)obj);

      /// <summary>
      /// The comparer argument is ignored; the typed CompareTo decides.
      /// </summary>
      public int CompareTo(object obj, System.Collections.IComparer comp) => this.CompareTo((CreateBuckets.Bucket)obj);

      /// <summary>
      /// Seeds with the tag and folds in the case's fields with the step hash = -1640531527 +
      /// (fieldHash + (hash &lt;&lt; 6) + (hash &gt;&gt; 2)). Equal buckets therefore hash alike,
      /// and cases with equal edges start from different seeds. Middle buckets fold the upper edge
      /// before the lower one.
      /// </summary>
      public int GetHashCode(System.Collections.IEqualityComparer comp)
      {
        int hash;
        if (this.IsMiddleBucket)
        {
          hash = 1;
          hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<decimal>(comp, this.item2) + ((hash << 6) + (hash >> 2)));
          hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<decimal>(comp, this._range) + ((hash << 6) + (hash >> 2)));
          return hash;
        }
        if (this.IsTopBucket)
        {
          hash = 2;
          hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<decimal>(comp, this._bottomBound) + ((hash << 6) + (hash >> 2)));
          return hash;
        }
        hash = 0;
        hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<decimal>(comp, this._topBound) + ((hash << 6) + (hash >> 2)));
        return hash;
      }

      public override int GetHashCode() => this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);

      /// <summary>
      /// The comparer argument is ignored; equality is the field-by-field check of the typed
      /// overload.
      /// </summary>
      public bool Equals(object obj, System.Collections.IEqualityComparer comp) => obj is CreateBuckets.Bucket other ? this.Equals(other) : false;

      /// <summary>
      /// Equal only when the tags match and that case's fields match under decimal equality, so
      /// edges 1.0 and 1.00 count as the same.
      /// </summary>
      public bool Equals(CreateBuckets.Bucket obj)
      {
        if (this._tag != obj._tag)
        {
          return false;
        }
        if (this.IsMiddleBucket)
        {
          if (this._range == obj._range)
          {
            return this.item2 == obj.item2;
          }
          return false;
        }
        if (this.IsTopBucket)
        {
          return this._bottomBound == obj._bottomBound;
        }
        return this._topBound == obj._topBound;
      }

      public override bool Equals(object obj) => obj is CreateBuckets.Bucket other ? this.Equals(other) : false;
    }

    /// <summary>
    /// Record holding the label column and its lower and upper bound columns. Every builder here
    /// makes the three columns the same length, either as constant columns of the source length or
    /// through one shared row vector.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class BucketColumnWithBounds: IEquatable<CreateBuckets.BucketColumnWithBounds>, System.Collections.IStructuralEquatable
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly Morph.FSContracts.ColumnBase _bucketColumn;

      /// <summary>
      /// Lower-edge column: Nothing where the bucket has no lower edge or where the row was not a
      /// number.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly Morph.FSContracts.ColumnBase _bottomBound;

      /// <summary>
      /// Upper-edge column: Nothing where the bucket has no upper edge or where the row was not a
      /// number.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly Morph.FSContracts.ColumnBase _topBound;

      public BucketColumnWithBounds(Morph.FSContracts.ColumnBase bucketColumn, Morph.FSContracts.ColumnBase bottomBound, Morph.FSContracts.ColumnBase topBound)
      {
        this._bucketColumn = bucketColumn;
        this._bottomBound = bottomBound;
        this._topBound = topBound;
      }

      /// <summary>Get the property 'BucketColumn'.</summary>
      [CompilationMapping(SourceConstructFlags.Field, 0)]
      public Morph.FSContracts.ColumnBase BucketColumn => this._bucketColumn;

      /// <summary>Get the property 'BottomBound'.</summary>
      [CompilationMapping(SourceConstructFlags.Field, 1)]
      public Morph.FSContracts.ColumnBase BottomBound => this._bottomBound;

      /// <summary>Get the property 'TopBound'.</summary>
      [CompilationMapping(SourceConstructFlags.Field, 2)]
      public Morph.FSContracts.ColumnBase TopBound => this._topBound;

      public override string ToString() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<CreateBuckets.BucketColumnWithBounds, string>>(new PrintfFormat<FSharpFunc<CreateBuckets.BucketColumnWithBounds, string>, Unit, string, string, CreateBuckets.BucketColumnWithBounds>(fp.cja(-1604462969))).Invoke(this);
      /// <summary>
      /// Folds the three columns, last field first, with the shift-and-add step used throughout
      /// this file, and passes the comparer on to each column's hash.
      /// </summary>
      public int GetHashCode(System.Collections.IEqualityComparer comp)
      {
        if (this == null)
        {
          return 0;
        }
        else
        {
          int hash = 0;
          hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Morph.FSContracts.ColumnBase>(comp, this._topBound) + ((hash << 6) + (hash >> 2)));
          hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Morph.FSContracts.ColumnBase>(comp, this._bottomBound) + ((hash << 6) + (hash >> 2)));
          hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Morph.FSContracts.ColumnBase>(comp, this._bucketColumn) + ((hash << 6) + (hash >> 2)));
          return hash;
        }
      }
      public sealed override int GetHashCode() => this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      /// <summary>
      /// Structural equality: the three columns are compared in declaration order with the given
      /// comparer, stopping at the first mismatch.
      /// </summary>
      public bool Equals(object obj, System.Collections.IEqualityComparer comp)
      {
        if (this == null)
        {
          return obj == null;
        }
        else
        {
          CreateBuckets.BucketColumnWithBounds other;
          if (!(obj is CreateBuckets.BucketColumnWithBounds))
          {
            return false;
          }
          else
          {
            other = (CreateBuckets.BucketColumnWithBounds)obj;
            if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Morph.FSContracts.ColumnBase>(comp, this._bucketColumn, other._bucketColumn))
            {
              return false;
            }
            else
            {
              if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Morph.FSContracts.ColumnBase>(comp, this._bottomBound, other._bottomBound))
              {
                return false;
              }
              else
              {
                return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Morph.FSContracts.ColumnBase>(comp, this._topBound, other._topBound);
              }
            }
          }
        }
      }
      /// <summary>
      /// Same checks as the comparer overload, done through GenericEqualityERIntrinsic instead of a
      /// supplied comparer.
      /// </summary>
      public bool Equals(CreateBuckets.BucketColumnWithBounds obj)
      {
        if (this == null)
        {
          return obj == null;
        }
        else
        {
          if (obj == null)
          {
            return false;
          }
          else
          {
            if (!LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Morph.FSContracts.ColumnBase>(this._bucketColumn, obj._bucketColumn))
            {
              return false;
            }
            else
            {
              if (!LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Morph.FSContracts.ColumnBase>(this._bottomBound, obj._bottomBound))
              {
                return false;
              }
              else
              {
                return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Morph.FSContracts.ColumnBase>(this._topBound, obj._topBound);
              }
            }
          }
        }
      }
      public sealed override bool Equals(object obj) => obj is CreateBuckets.BucketColumnWithBounds other ? this.Equals(other) : false;
    }

    /// <summary>
    /// Three composite format strings used by FormatBucketLabel. The bottom string receives the
    /// bottom threshold as argument 0, the middle string receives the lower and upper edge as
    /// arguments 0 and 1, and the top string receives the top threshold as argument 0.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class BucketLabelPattern: System.IComparable<CreateBuckets.BucketLabelPattern>, IEquatable<CreateBuckets.BucketLabelPattern>, System.IComparable, System.Collections.IStructuralComparable, System.Collections.IStructuralEquatable
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly string _bottomBucket;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly string _middleBucket;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly string _topBucket;

      public BucketLabelPattern(string bottomBucket, string middleBucket, string topBucket)
      {
        this._bottomBucket = bottomBucket;
        this._middleBucket = middleBucket;
        this._topBucket = topBucket;
      }

      /// <summary>Get the property 'BottomBucket'.</summary>
      [CompilationMapping(SourceConstructFlags.Field, 0)]
      public string BottomBucket => this._bottomBucket;

      /// <summary>Get the property 'MiddleBucket'.</summary>
      [CompilationMapping(SourceConstructFlags.Field, 1)]
      public string MiddleBucket => this._middleBucket;

      /// <summary>Get the property 'TopBucket'.</summary>
      [CompilationMapping(SourceConstructFlags.Field, 2)]
      public string TopBucket => this._topBucket;

      public override string ToString() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<CreateBuckets.BucketLabelPattern, string>>(new PrintfFormat<FSharpFunc<CreateBuckets.BucketLabelPattern, string>, Unit, string, string, CreateBuckets.BucketLabelPattern>(fp.cja(-1604462969))).Invoke(this);
      /// <summary>
      /// Ordinal comparison of the bottom, middle and top strings in that order; the first
      /// difference decides.
      /// </summary>
      public int CompareTo(CreateBuckets.BucketLabelPattern obj)
      {
        int result;
        if (this == null)
        {
          return obj == null ? 0 : -1;
        }
        else
        {
          if (obj == null)
          {
            return 1;
          }
          else
          {
            result = string.CompareOrdinal(this._bottomBucket, obj._bottomBucket);
            if (result < 0)
            {
              return result;
            }
            else
            {
              if (result > 0)
              {
                return result;
              }
              else
              {
                result = string.CompareOrdinal(this._middleBucket, obj._middleBucket);
                if (result < 0)
                {
                  return result;
                }
                else
                {
                  if (result > 0)
                  {
                    return result;
                  }
                  else
                  {
                    return string.CompareOrdinal(this._topBucket, obj._topBucket);
                  }
                }
              }
            }
          }
        }
      }

      public int CompareTo(object obj) => this.CompareTo((CreateBuckets.BucketLabelPattern)obj);
      public int CompareTo(object obj, System.Collections.IComparer comp) => this.CompareTo((CreateBuckets.BucketLabelPattern)obj);
      /// <summary>
      /// Hashes the strings from top to bottom, counting a null string as 0; the comparer argument
      /// is not used for them.
      /// </summary>
      public int GetHashCode(System.Collections.IEqualityComparer comp)
      {
        if (this == null)
        {
          return 0;
        }
        else
        {
          int hash = 0;
          string text = this._topBucket;
          hash = -1640531527 + ((text != null ? text.GetHashCode() : 0) + ((hash << 6) + (hash >> 2)));
          text = this._middleBucket;
          hash = -1640531527 + ((text != null ? text.GetHashCode() : 0) + ((hash << 6) + (hash >> 2)));
          text = this._bottomBucket;
          hash = -1640531527 + ((text != null ? text.GetHashCode() : 0) + ((hash << 6) + (hash >> 2)));
          return hash;
        }
      }
      public sealed override int GetHashCode() => this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      /// <summary>
      /// Compares the three strings with ordinal string.Equals in declaration order; the comparer
      /// argument is not used.
      /// </summary>
      public bool Equals(object obj, System.Collections.IEqualityComparer comp)
      {
        if (this == null)
        {
          return obj == null;
        }
        else
        {
          CreateBuckets.BucketLabelPattern other;
          if (!(obj is CreateBuckets.BucketLabelPattern))
          {
            return false;
          }
          else
          {
            other = (CreateBuckets.BucketLabelPattern)obj;
            if (!string.Equals(this._bottomBucket, other._bottomBucket))
            {
              return false;
            }
            else
            {
              if (!string.Equals(this._middleBucket, other._middleBucket))
              {
                return false;
              }
              else
              {
                return string.Equals(this._topBucket, other._topBucket);
              }
            }
          }
        }
      }
      public bool Equals(CreateBuckets.BucketLabelPattern obj)
      {
        if (this == null)
        {
          return obj == null;
        }
        else
        {
          if (obj == null)
          {
            return false;
          }
          else
          {
            if (!string.Equals(this._bottomBucket, obj._bottomBucket))
            {
              return false;
            }
            else
            {
              if (!string.Equals(this._middleBucket, obj._middleBucket))
              {
                return false;
              }
              else
              {
                return string.Equals(this._topBucket, obj._topBucket);
              }
            }
          }
        }
      }
      public sealed override bool Equals(object obj) => obj is CreateBuckets.BucketLabelPattern other ? this.Equals(other) : false;
    }

    /// <summary>
    /// Union of what a bucketing builder returns: a label column on its own (tag 0) or a label
    /// column with bound columns (tag 1). RunBucketingFunc tells the two apart by type test and
    /// adds one or three columns accordingly.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public abstract class BucketingResult: IEquatable<CreateBuckets.BucketingResult>, System.Collections.IStructuralEquatable
    {
      [DebuggerNonUserCode]
      internal BucketingResult()
      {
      }

      [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
      public static CreateBuckets.BucketingResult NewBucketColumn(Morph.FSContracts.ColumnBase item) => new CreateBuckets.BucketingResult.BucketColumn(item);

      [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
      public bool IsBucketColumn => this is CreateBuckets.BucketingResult.BucketColumn;
      [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
      public static CreateBuckets.BucketingResult NewBucketColumnWithBounds(CreateBuckets.BucketColumnWithBounds item) => new CreateBuckets.BucketingResult.BucketColumnWithBounds(item);
      [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
      public bool IsBucketColumnWithBounds => this is CreateBuckets.BucketingResult.BucketColumnWithBounds;
      /// <summary>
      /// The tag comes from the runtime subclass, not from a stored field.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
      public int Tag => this is CreateBuckets.BucketingResult.BucketColumnWithBounds ? 1 : 0;
      [SpecialName, DebuggerNonUserCode]
      internal object __DebugDisplay() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<CreateBuckets.BucketingResult, string>>(new PrintfFormat<FSharpFunc<CreateBuckets.BucketingResult, string>, Unit, string, string, string>(fp.cja(-1604461813))).Invoke(this);
      public override string ToString() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<CreateBuckets.BucketingResult, string>>(new PrintfFormat<FSharpFunc<CreateBuckets.BucketingResult, string>, Unit, string, string, CreateBuckets.BucketingResult>(fp.cja(-1604462969))).Invoke(this);
      /// <summary>
      /// Seeds with 0 or 1 by case, then folds in the hash of the value the case carries.
      /// </summary>
      public int GetHashCode(System.Collections.IEqualityComparer comp)
      {
        if (this == null)
        {
          return 0;
        }
        else
        {
          int hash = 0;
          if (this is CreateBuckets.BucketingResult.BucketColumn column)
          {
            hash = 0;
            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Morph.FSContracts.ColumnBase>(comp, column.item) + ((hash << 6) + (hash >> 2)));
            return hash;
          }
          else
          {
            CreateBuckets.BucketingResult.BucketColumnWithBounds withBounds = (CreateBuckets.BucketingResult.BucketColumnWithBounds)this;
            hash = 1;
            hash = -1640531527 + (withBounds.item.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
            return hash;
          }
        }
      }
      public sealed override int GetHashCode() => this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      /// <summary>
      /// The cases must match before payloads are compared, so a BucketColumn never equals a
      /// BucketColumnWithBounds, even when both wrap the same label column.
      /// </summary>
      public bool Equals(object obj, System.Collections.IEqualityComparer comp)
      {
        if (this == null)
        {
          return obj == null;
        }
        else
        {
          CreateBuckets.BucketingResult other;
          if (!(obj is CreateBuckets.BucketingResult))
          {
            return false;
          }
          else
          {
            other = (CreateBuckets.BucketingResult)obj;
            int thisTag = this is CreateBuckets.BucketingResult.BucketColumnWithBounds ? 1 : 0;
            int otherTag = other is CreateBuckets.BucketingResult.BucketColumnWithBounds ? 1 : 0;
            if (thisTag == otherTag)
            {
              if (this is CreateBuckets.BucketingResult.BucketColumn thisColumn)
              {
                CreateBuckets.BucketingResult.BucketColumn otherColumn = (CreateBuckets.BucketingResult.BucketColumn)other;
                return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Morph.FSContracts.ColumnBase>(comp, thisColumn.item, otherColumn.item);
              }
              else
              {
                CreateBuckets.BucketingResult.BucketColumnWithBounds thisBounds = (CreateBuckets.BucketingResult.BucketColumnWithBounds)this;
                CreateBuckets.BucketingResult.BucketColumnWithBounds otherBounds = (CreateBuckets.BucketingResult.BucketColumnWithBounds)other;
                CreateBuckets.BucketColumnWithBounds thisItem = thisBounds.item, otherItem = otherBounds.item;
                return thisItem.Equals(otherItem, comp);
              }
            }
            else
            {
              return false;
            }
          }
        }
      }
      public bool Equals(CreateBuckets.BucketingResult obj)
      {
        if (this == null)
        {
          return obj == null;
        }
        else
        {
          if (obj == null)
          {
            return false;
          }
          else
          {
            int thisTag = this is CreateBuckets.BucketingResult.BucketColumnWithBounds ? 1 : 0;
            int otherTag = obj is CreateBuckets.BucketingResult.BucketColumnWithBounds ? 1 : 0;
            if (thisTag == otherTag)
            {
              if (this is CreateBuckets.BucketingResult.BucketColumn thisColumn)
              {
                CreateBuckets.BucketingResult.BucketColumn otherColumn = (CreateBuckets.BucketingResult.BucketColumn)obj;
                return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Morph.FSContracts.ColumnBase>(thisColumn.item, otherColumn.item);
              }
              else
              {
                CreateBuckets.BucketingResult.BucketColumnWithBounds thisBounds = (CreateBuckets.BucketingResult.BucketColumnWithBounds)this, otherBounds = (CreateBuckets.BucketingResult.BucketColumnWithBounds)obj;
                return thisBounds.item.Equals(otherBounds.item);
              }
            }
            else
            {
              return false;
            }
          }
        }
      }
      public sealed override bool Equals(object obj) => obj is CreateBuckets.BucketingResult other ? this.Equals(other) : false;
      /// <summary>
      /// Case 0: carries the label column alone.
      /// </summary>
      [DebuggerTypeProxy(typeof(CreateBuckets.BucketingResult.BucketColumnDebugView)), SpecialName, Serializable, DebuggerDisplay("{__DebugDisplay(),nq}")]
      public class BucketColumn: CreateBuckets.BucketingResult
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly Morph.FSContracts.ColumnBase item;

        [DebuggerNonUserCode]
        internal BucketColumn(Morph.FSContracts.ColumnBase item)
        {
          this.item = item;
        }

        /// <summary>Get the data carried by the case.</summary>
        [CompilationMapping(SourceConstructFlags.Field, 0, 0), DebuggerNonUserCode]
        public Morph.FSContracts.ColumnBase Item => this.item;
      }
      /// <summary>
      /// Case 1: carries a CreateBuckets.BucketColumnWithBounds record; despite the shared simple
      /// name, this case class and that record are different types.
      /// </summary>
      [DebuggerTypeProxy(typeof(CreateBuckets.BucketingResult.BucketColumnWithBoundsDebugView)), SpecialName, Serializable, DebuggerDisplay("{__DebugDisplay(),nq}")]
      public class BucketColumnWithBounds: CreateBuckets.BucketingResult
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly CreateBuckets.BucketColumnWithBounds item;

        [DebuggerNonUserCode]
        internal BucketColumnWithBounds(CreateBuckets.BucketColumnWithBounds item)
        {
          this.item = item;
        }

        /// <summary>Get the data carried by the case.</summary>
        [CompilationMapping(SourceConstructFlags.Field, 1, 0), DebuggerNonUserCode]
        public CreateBuckets.BucketColumnWithBounds Item => this.item;
      }
      /// <summary>
      /// Debugger proxy for the BucketColumn case, named by its DebuggerTypeProxy attribute; it
      /// only holds the case instance.
      /// </summary>
      [SpecialName]
      internal sealed class BucketColumnDebugView
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly CreateBuckets.BucketingResult.BucketColumn _item;

        [DebuggerNonUserCode]
        public BucketColumnDebugView(CreateBuckets.BucketingResult.BucketColumn item)
        {
          this._item = item;
        }
      }
      /// <summary>
      /// Debugger proxy for the BucketColumnWithBounds case; it only holds the case instance.
      /// </summary>
      [SpecialName]
      internal sealed class BucketColumnWithBoundsDebugView
      {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal readonly CreateBuckets.BucketingResult.BucketColumnWithBounds _item;

        [DebuggerNonUserCode]
        public BucketColumnWithBoundsDebugView(CreateBuckets.BucketingResult.BucketColumnWithBounds item)
        {
          this._item = item;
        }
      }
    }

    /// <summary>
    /// Validation errors from TryCreateBucketInfo. NonPositiveWidth (tag 0) covers a missing or
    /// non-positive width. BottomThresholdIsBiggerThanTop (tag 1) also covers equal or missing
    /// thresholds.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public sealed class CreateBucketError: IEquatable<CreateBuckets.CreateBucketError>, System.Collections.IStructuralEquatable, System.IComparable<CreateBuckets.CreateBucketError>, System.IComparable, System.Collections.IStructuralComparable
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly int _tag;

      /// <summary>
      /// Shared instances returned by the static case properties; equality still compares tags, not
      /// references.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal static readonly CreateBuckets.CreateBucketError _nonPositiveWidth = new CreateBuckets.CreateBucketError(0);

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal static readonly CreateBuckets.CreateBucketError _bottomThresholdIsBiggerThanTop = new CreateBuckets.CreateBucketError(1);

      [DebuggerNonUserCode]
      internal CreateBucketError(int tag)
      {
        this._tag = tag;
      }

      /// Gets the 'NonPositiveWidth' case.
      [CompilationMapping(SourceConstructFlags.UnionCase, 0), DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
      public static CreateBuckets.CreateBucketError NonPositiveWidth => CreateBuckets.CreateBucketError._nonPositiveWidth;

      /// Tests if this is the 'NonPositiveWidth' case.
      [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
      public bool IsNonPositiveWidth => this.Tag == 0;

      /// Gets the 'BottomThresholdIsBiggerThanTop' case.
      [CompilationMapping(SourceConstructFlags.UnionCase, 1), DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
      public static CreateBuckets.CreateBucketError BottomThresholdIsBiggerThanTop => CreateBuckets.CreateBucketError._bottomThresholdIsBiggerThanTop;

      /// Tests if this is the 'BottomThresholdIsBiggerThanTop' case.
      [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
      public bool IsBottomThresholdIsBiggerThanTop => this.Tag == 1;

      /// Get the tag associated with the union.
      [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
      public int Tag => this._tag;
      [SpecialName, DebuggerNonUserCode]
      internal object __DebugDisplay() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<CreateBuckets.CreateBucketError, string>>(new PrintfFormat<FSharpFunc<CreateBuckets.CreateBucketError, string>, Unit, string, string, string>(fp.cja(-1604461813))).Invoke(this);
      public override string ToString() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<CreateBuckets.CreateBucketError, string>>(new PrintfFormat<FSharpFunc<CreateBuckets.CreateBucketError, string>, Unit, string, string, CreateBuckets.CreateBucketError>(fp.cja(-1604462969))).Invoke(this);
      /// <summary>
      /// Orders by tag, with null sorting before any instance.
      /// </summary>
      public int CompareTo(CreateBuckets.CreateBucketError obj)
      {
        int thisTag, otherTag;
        if (this == null)
        {
          return obj == null ? 0 : -1;
        }
        else
        {
          if (obj == null)
          {
            return 1;
          }
          else
          {
            if ((thisTag = this._tag) == (otherTag = obj._tag))
            {
              return 0;
            }
            else
            {
              return thisTag - otherTag;
            }
          }
        }
      }

      public int CompareTo(object obj) => this.CompareTo((CreateBuckets.CreateBucketError)obj);
      public int CompareTo(object obj, System.Collections.IComparer comp) => this.CompareTo((CreateBuckets.CreateBucketError)obj);
      /// <summary>
      /// The tag itself serves as the hash.
      /// </summary>
      public int GetHashCode(System.Collections.IEqualityComparer comp)
      {
        if (this == null)
        {
          return 0;
        }
        else
        {
          return this._tag;
        }
      }
      public sealed override int GetHashCode() => this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      public bool Equals(object obj, System.Collections.IEqualityComparer comp)
      {
        if (this == null)
        {
          return obj == null;
        }
        else
        {
          CreateBuckets.CreateBucketError other;
          if (!(obj is CreateBuckets.CreateBucketError))
          {
            return false;
          }
          else
          {
            other = (CreateBuckets.CreateBucketError)obj;
            return this._tag == other._tag;
          }
        }
      }
      public bool Equals(CreateBuckets.CreateBucketError obj)
      {
        if (this == null)
        {
          return obj == null;
        }
        else
        {
          if (obj == null)
          {
            return false;
          }
          else
          {
            return this._tag == obj._tag;
          }
        }
      }
      public sealed override bool Equals(object obj) => obj is CreateBuckets.CreateBucketError other ? this.Equals(other) : false;
    }

    /// <summary>
    /// Validated settings for one bucketing run. In this file it is built only by
    /// TryCreateBucketInfo and is read by every builder and by RunBucketingFunc.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class CreateBucketInfo: IEquatable<CreateBuckets.CreateBucketInfo>, System.Collections.IStructuralEquatable
    {
      /// <summary>
      /// The field whose column is bucketed and which is reported to the action as involved.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly Morph.FSContracts.Field _field;

      /// <summary>
      /// Lower threshold; strictly below _topThreshold when built by TryCreateBucketInfo.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly decimal _bottomThreshold;

      /// <summary>
      /// Bucket width, positive when built by TryCreateBucketInfo. It divides the span in
      /// BucketsCount and the offset in TryGetBucketIndex.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly decimal _bucketWidth;

      /// <summary>
      /// Upper threshold; it also clamps the last middle bucket's upper edge in GetBucket.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly decimal _topThreshold;

      /// <summary>
      /// Decides which bucket owns a value that sits exactly on an edge.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly CreateBuckets.InclusiveMode _inclusiveMode;

      /// <summary>
      /// FillWithEmptyLine adds rows for empty buckets; Skip leaves them out and keeps the input
      /// row count.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly CreateBuckets.EmptyBuckets _emptyBuckets;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly CreateBuckets.BucketLabelPattern _bucketLabelPattern;

      /// <summary>
      /// All fields of the first input. They are returned, padded if needed, ahead of the new
      /// columns.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly Morph.FSContracts.Field[] _inputDataset;

      /// <summary>
      /// Requested name for the label column, made unique against the output fields in
      /// RunBucketingFunc.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly string _bucketColumnName;

      /// <summary>
      /// When true, lower and upper bound columns are produced alongside the label column.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly bool _addUpperLowerBoundaryColumn;

      public CreateBucketInfo(Morph.FSContracts.Field field, decimal bottomThreshold, decimal bucketWidth, decimal topThreshold, CreateBuckets.InclusiveMode inclusiveMode, CreateBuckets.EmptyBuckets emptyBuckets, CreateBuckets.BucketLabelPattern bucketLabelPattern, Morph.FSContracts.Field[] inputDataset, string bucketColumnName, bool addUpperLowerBoundaryColumn)
      {
        this._field = field;
        this._bottomThreshold = bottomThreshold;
        this._bucketWidth = bucketWidth;
        this._topThreshold = topThreshold;
        this._inclusiveMode = inclusiveMode;
        this._emptyBuckets = emptyBuckets;
        this._bucketLabelPattern = bucketLabelPattern;
        this._inputDataset = inputDataset;
        this._bucketColumnName = bucketColumnName;
        this._addUpperLowerBoundaryColumn = addUpperLowerBoundaryColumn;
      }

      /// <summary>Get the property 'Field'.</summary>
      [CompilationMapping(SourceConstructFlags.Field, 0)]
      public Morph.FSContracts.Field Field => this._field;

      /// <summary>Get the property 'BottomThreshold'.</summary>
      [CompilationMapping(SourceConstructFlags.Field, 1)]
      public decimal BottomThreshold => this._bottomThreshold;

      /// <summary>Get the property 'BucketWidth'.</summary>
      [CompilationMapping(SourceConstructFlags.Field, 2)]
      public decimal BucketWidth => this._bucketWidth;

      /// <summary>Get the property 'TopThreshold'.</summary>
      [CompilationMapping(SourceConstructFlags.Field, 3)]
      public decimal TopThreshold => this._topThreshold;

      /// <summary>Get the property 'InclusiveMode'.</summary>
      [CompilationMapping(SourceConstructFlags.Field, 4)]
      public CreateBuckets.InclusiveMode InclusiveMode => this._inclusiveMode;

      /// <summary>Get the property 'EmptyBuckets'.</summary>
      [CompilationMapping(SourceConstructFlags.Field, 5)]
      public CreateBuckets.EmptyBuckets EmptyBuckets => this._emptyBuckets;

      /// <summary>Get the property 'BucketLabelPattern'.</summary>
      [CompilationMapping(SourceConstructFlags.Field, 6)]
      public CreateBuckets.BucketLabelPattern BucketLabelPattern => this._bucketLabelPattern;

      /// <summary>Get the property 'InputDataset'.</summary>
      [CompilationMapping(SourceConstructFlags.Field, 7)]
      public Morph.FSContracts.Field[] InputDataset => this._inputDataset;

      /// <summary>Get the property 'BucketColumnName'.</summary>
      [CompilationMapping(SourceConstructFlags.Field, 8)]
      public string BucketColumnName => this._bucketColumnName;

      /// <summary>Get the property 'AddUpperLowerBoundaryColumn'.</summary>
      [CompilationMapping(SourceConstructFlags.Field, 9)]
      public bool AddUpperLowerBoundaryColumn => this._addUpperLowerBoundaryColumn;

      public override string ToString() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<CreateBuckets.CreateBucketInfo, string>>(new PrintfFormat<FSharpFunc<CreateBuckets.CreateBucketInfo, string>, Unit, string, string, CreateBuckets.CreateBucketInfo>(fp.cja(-1604462969))).Invoke(this);
      /// <summary>
      /// Folds all ten fields, last to first, with the shared shift-and-add step; booleans enter as
      /// 0 or 1 and a null name as 0.
      /// </summary>
      public int GetHashCode(System.Collections.IEqualityComparer comp)
      {
        if (this == null)
        {
          return 0;
        }
        else
        {
          int hash = 0;
          hash = -1640531527 + ((this._addUpperLowerBoundaryColumn ? 1 : 0) + ((hash << 6) + (hash >> 2)));
          string name = this._bucketColumnName;
          hash = -1640531527 + ((name != null ? name.GetHashCode() : 0) + ((hash << 6) + (hash >> 2)));
          hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Morph.FSContracts.Field[]>(comp, this._inputDataset) + ((hash << 6) + (hash >> 2)));
          hash = -1640531527 + (this._bucketLabelPattern.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
          hash = -1640531527 + (this._emptyBuckets.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
          hash = -1640531527 + (this._inclusiveMode.GetHashCode(comp) + ((hash << 6) + (hash >> 2)));
          hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<decimal>(comp, this._topThreshold) + ((hash << 6) + (hash >> 2)));
          hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<decimal>(comp, this._bucketWidth) + ((hash << 6) + (hash >> 2)));
          hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<decimal>(comp, this._bottomThreshold) + ((hash << 6) + (hash >> 2)));
          hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Morph.FSContracts.Field>(comp, this._field) + ((hash << 6) + (hash >> 2)));
          return hash;
        }
      }
      public sealed override int GetHashCode() => this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      /// <summary>
      /// Compares the fields in declaration order and stops at the first mismatch. Thresholds and
      /// width use decimal equality; the union and record fields use their own comparer-taking
      /// Equals.
      /// </summary>
      public bool Equals(object obj, System.Collections.IEqualityComparer comp)
      {
        if (this == null)
        {
          return obj == null;
        }
        else
        {
          CreateBuckets.CreateBucketInfo other;
          if (!(obj is CreateBuckets.CreateBucketInfo))
          {
            return false;
          }
          else
          {
            other = (CreateBuckets.CreateBucketInfo)obj;
            if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Morph.FSContracts.Field>(comp, this._field, other._field))
            {
              return false;
            }
            else
            {
              if (!(this._bottomThreshold == other._bottomThreshold))
              {
                return false;
              }
              else
              {
                if (!(this._bucketWidth == other._bucketWidth))
                {
                  return false;
                }
                else
                {
                  if (!(this._topThreshold == other._topThreshold))
                  {
                    return false;
                  }
                  else
                  {
                    if (!this._inclusiveMode.Equals(other._inclusiveMode, comp))
                    {
                      return false;
                    }
                    else
                    {
                      if (!this._emptyBuckets.Equals(other._emptyBuckets, comp))
                      {
                        return false;
                      }
                      else
                      {
                        if (!this._bucketLabelPattern.Equals(other._bucketLabelPattern, comp))
                        {
                          return false;
                        }
                        else
                        {
                          if (!LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Morph.FSContracts.Field[]>(comp, this._inputDataset, other._inputDataset))
                          {
                            return false;
                          }
                          else
                          {
                            if (!string.Equals(this._bucketColumnName, other._bucketColumnName))
                            {
                              return false;
                            }
                            else
                            {
                              return this._addUpperLowerBoundaryColumn == other._addUpperLowerBoundaryColumn;
                            }
                          }
                        }
                      }
                    }
                  }
                }
              }
            }
          }
        }
      }
      public bool Equals(CreateBuckets.CreateBucketInfo obj)
      {
        if (this == null)
        {
          return obj == null;
        }
        else
        {
          if (obj == null)
          {
            return false;
          }
          else
          {
            if (!LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Morph.FSContracts.Field>(this._field, obj._field))
            {
              return false;
            }
            else
            {
              if (!(this._bottomThreshold == obj._bottomThreshold))
              {
                return false;
              }
              else
              {
                if (!(this._bucketWidth == obj._bucketWidth))
                {
                  return false;
                }
                else
                {
                  if (!(this._topThreshold == obj._topThreshold))
                  {
                    return false;
                  }
                  else
                  {
                    if (!this._inclusiveMode.Equals(obj._inclusiveMode))
                    {
                      return false;
                    }
                    else
                    {
                      if (!this._emptyBuckets.Equals(obj._emptyBuckets))
                      {
                        return false;
                      }
                      else
                      {
                        if (!this._bucketLabelPattern.Equals(obj._bucketLabelPattern))
                        {
                          return false;
                        }
                        else
                        {
                          if (!LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic<Morph.FSContracts.Field[]>(this._inputDataset, obj._inputDataset))
                          {
                            return false;
                          }
                          else
                          {
                            if (!string.Equals(this._bucketColumnName, obj._bucketColumnName))
                            {
                              return false;
                            }
                            else
                            {
                              return this._addUpperLowerBoundaryColumn == obj._addUpperLowerBoundaryColumn;
                            }
                          }
                        }
                      }
                    }
                  }
                }
              }
            }
          }
        }
      }
      public sealed override bool Equals(object obj) => obj is CreateBuckets.CreateBucketInfo other ? this.Equals(other) : false;
    }

    /// <summary>
    /// Two-case switch held as shared instances: FillWithEmptyLine (tag 0) and Skip (tag 1).
    /// Comparison, equality and hashing use only the tag.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public sealed class EmptyBuckets: IEquatable<CreateBuckets.EmptyBuckets>, System.Collections.IStructuralEquatable, System.IComparable<CreateBuckets.EmptyBuckets>, System.IComparable, System.Collections.IStructuralComparable
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly int _tag;

      /// <summary>
      /// Shared instances; TryCreateBucketInfo picks one of these two and never creates new ones.
      /// </summary>
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal static readonly CreateBuckets.EmptyBuckets _fillWithEmptyLine = new CreateBuckets.EmptyBuckets(0);

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal static readonly CreateBuckets.EmptyBuckets _skip = new CreateBuckets.EmptyBuckets(1);

      [DebuggerNonUserCode]
      internal EmptyBuckets(int tag)
      {
        this._tag = tag;
      }

      /// Gets the 'FillWithEmptyLine' case.
      [CompilationMapping(SourceConstructFlags.UnionCase, 0), DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
      public static CreateBuckets.EmptyBuckets FillWithEmptyLine => CreateBuckets.EmptyBuckets._fillWithEmptyLine;

      /// Tests if this is the 'FillWithEmptyLine' case.
      [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
      public bool IsFillWithEmptyLine => this.Tag == 0;

      /// Gets the 'Skip' case.
      [CompilationMapping(SourceConstructFlags.UnionCase, 1), DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
      public static CreateBuckets.EmptyBuckets Skip => CreateBuckets.EmptyBuckets._skip;

      /// Tests if this is the 'Skip' case.
      [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
      public bool IsSkip => this.Tag == 1;

      /// Get the tag associated with the union.
      [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
      public int Tag => this._tag;
      [SpecialName, DebuggerNonUserCode]
      internal object __DebugDisplay() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<CreateBuckets.EmptyBuckets, string>>(new PrintfFormat<FSharpFunc<CreateBuckets.EmptyBuckets, string>, Unit, string, string, string>(fp.cja(-1604461813))).Invoke(this);
      public override string ToString() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<CreateBuckets.EmptyBuckets, string>>(new PrintfFormat<FSharpFunc<CreateBuckets.EmptyBuckets, string>, Unit, string, string, CreateBuckets.EmptyBuckets>(fp.cja(-1604462969))).Invoke(this);
      public int CompareTo(CreateBuckets.EmptyBuckets obj)
      {
        int thisTag, otherTag;
        if (this == null)
        {
          return obj == null ? 0 : -1;
        }
        else
        {
          if (obj == null)
          {
            return 1;
          }
          else
          {
            if ((thisTag = this._tag) == (otherTag = obj._tag))
            {
              return 0;
            }
            else
            {
              return thisTag - otherTag;
            }
          }
        }
      }

      public int CompareTo(object obj) => this.CompareTo((CreateBuckets.EmptyBuckets)obj);
      public int CompareTo(object obj, System.Collections.IComparer comp) => this.CompareTo((CreateBuckets.EmptyBuckets)obj);
      public int GetHashCode(System.Collections.IEqualityComparer comp)
      {
        if (this == null)
        {
          return 0;
        }
        else
        {
          return this._tag;
        }
      }
      public sealed override int GetHashCode() => this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      public bool Equals(object obj, System.Collections.IEqualityComparer comp)
      {
        if (this == null)
        {
          return obj == null;
        }
        else
        {
          CreateBuckets.EmptyBuckets other;
          if (!(obj is CreateBuckets.EmptyBuckets))
          {
            return false;
          }
          else
          {
            other = (CreateBuckets.EmptyBuckets)obj;
            return this._tag == other._tag;
          }
        }
      }
      public bool Equals(CreateBuckets.EmptyBuckets obj)
      {
        if (this == null)
        {
          return obj == null;
        }
        else
        {
          if (obj == null)
          {
            return false;
          }
          else
          {
            return this._tag == obj._tag;
          }
        }
      }
      public sealed override bool Equals(object obj) => obj is CreateBuckets.EmptyBuckets other ? this.Equals(other) : false;
    }

    /// <summary>
    /// Edge rule for bucketing. BottomExclusiveTopInclusive (tag 0) gives middle buckets the form
    /// (low, high], and BottomInclusiveTopExclusive (tag 1) gives [low, high). IsInBottomBucket,
    /// IsInTopBucket and TryGetBucketIndex branch on it.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.SumType)]
    [DebuggerDisplay("{__DebugDisplay(),nq}")]
    public sealed class InclusiveMode: IEquatable<CreateBuckets.InclusiveMode>, System.Collections.IStructuralEquatable, System.IComparable<CreateBuckets.InclusiveMode>, System.IComparable, System.Collections.IStructuralComparable
    {
      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal readonly int _tag;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal static readonly CreateBuckets.InclusiveMode _bottomExclusiveTopInclusive = new CreateBuckets.InclusiveMode(0);

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      internal static readonly CreateBuckets.InclusiveMode _bottomInclusiveTopExclusive = new CreateBuckets.InclusiveMode(1);

      [DebuggerNonUserCode]
      internal InclusiveMode(int tag)
      {
        this._tag = tag;
      }

      /// Gets the 'BottomExclusiveTopInclusive' case.
      [CompilationMapping(SourceConstructFlags.UnionCase, 0), DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
      public static CreateBuckets.InclusiveMode BottomExclusiveTopInclusive => CreateBuckets.InclusiveMode._bottomExclusiveTopInclusive;

      /// Tests if this is the 'BottomExclusiveTopInclusive' case.
      [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
      public bool IsBottomExclusiveTopInclusive => this.Tag == 0;

      /// Gets the 'BottomInclusiveTopExclusive' case.
      [CompilationMapping(SourceConstructFlags.UnionCase, 1), DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
      public static CreateBuckets.InclusiveMode BottomInclusiveTopExclusive => CreateBuckets.InclusiveMode._bottomInclusiveTopExclusive;

      /// Tests if this is the 'BottomInclusiveTopExclusive' case.
      [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
      public bool IsBottomInclusiveTopExclusive => this.Tag == 1;

      /// Get the tag associated with the union.
      [DebuggerBrowsable(DebuggerBrowsableState.Never), DebuggerNonUserCode]
      public int Tag => this._tag;
      [SpecialName, DebuggerNonUserCode]
      internal object __DebugDisplay() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<CreateBuckets.InclusiveMode, string>>(new PrintfFormat<FSharpFunc<CreateBuckets.InclusiveMode, string>, Unit, string, string, string>(fp.cja(-1604461813))).Invoke(this);
      public override string ToString() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<CreateBuckets.InclusiveMode, string>>(new PrintfFormat<FSharpFunc<CreateBuckets.InclusiveMode, string>, Unit, string, string, CreateBuckets.InclusiveMode>(fp.cja(-1604462969))).Invoke(this);
      public int CompareTo(CreateBuckets.InclusiveMode obj)
      {
        int thisTag, otherTag;
        if (this == null)
        {
          return obj == null ? 0 : -1;
        }
        else
        {
          if (obj == null)
          {
            return 1;
          }
          else
          {
            if ((thisTag = this._tag) == (otherTag = obj._tag))
            {
              return 0;
            }
            else
            {
              return thisTag - otherTag;
            }
          }
        }
      }

      public int CompareTo(object obj) => this.CompareTo((CreateBuckets.InclusiveMode)obj);
      public int CompareTo(object obj, System.Collections.IComparer comp) => this.CompareTo((CreateBuckets.InclusiveMode)obj);
      public int GetHashCode(System.Collections.IEqualityComparer comp)
      {
        if (this == null)
        {
          return 0;
        }
        else
        {
          return this._tag;
        }
      }
      public sealed override int GetHashCode() => this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
      public bool Equals(object obj, System.Collections.IEqualityComparer comp)
      {
        if (this == null)
        {
          return obj == null;
        }
        else
        {
          CreateBuckets.InclusiveMode other;
          if (!(obj is CreateBuckets.InclusiveMode))
          {
            return false;
          }
          else
          {
            other = (CreateBuckets.InclusiveMode)obj;
            return this._tag == other._tag;
          }
        }
      }
      public bool Equals(CreateBuckets.InclusiveMode obj)
      {
        if (this == null)
        {
          return obj == null;
        }
        else
        {
          if (obj == null)
          {
            return false;
          }
          else
          {
            return this._tag == obj._tag;
          }
        }
      }
      public sealed override bool Equals(object obj) => obj is CreateBuckets.InclusiveMode other ? this.Equals(other) : false;
    }

    /// <summary>
    /// Function object over ErrorMessage, kept as one shared instance for Run.
    /// </summary>
    [Serializable]
    internal sealed class ErrorMessageFunc: FSharpFunc<CreateBuckets.CreateBucketError, string>
    {
      [DebuggerNonUserCode]
      internal ErrorMessageFunc()
      {
      }

      internal static readonly CreateBuckets.ErrorMessageFunc Instance = new CreateBuckets.ErrorMessageFunc();
      public override string Invoke(CreateBuckets.CreateBucketError error) => CreateBuckets.ErrorMessage(error);
    }

    /// <summary>
    /// Maps a bucket index to its label cell. It is used only for a constant source in
    /// BuildBucketColumn, where no vocabulary slot shift applies.
    /// </summary>
    [Serializable]
    internal sealed class ConstantLabelFunc: FSharpFunc<int, Morph.FSContracts.Cell>
    {
      public CreateBuckets.CreateBucketInfo bucketInfo;

      public int bucketsCount;

      [DebuggerBrowsable(DebuggerBrowsableState.Never)]
      public FSharpFunc<CreateBuckets.Bucket, Morph.FSContracts.Cell> formatLabel;

      [DebuggerNonUserCode]
      internal ConstantLabelFunc(CreateBuckets.CreateBucketInfo bucketInfo, int bucketsCount, FSharpFunc<CreateBuckets.Bucket, Morph.FSContracts.Cell> formatLabel)
      {
        this.bucketInfo = bucketInfo;
        this.bucketsCount = bucketsCount;
        this.formatLabel = formatLabel;
      }
      /// <summary>
      /// The index comes straight from TryGetBucketIndex, so it is a bucket index, not a vocabulary
      /// slot.
      /// </summary>
      public override Morph.FSContracts.Cell Invoke(int index) => this.formatLabel.Invoke(CreateBuckets.GetBucket(this.bucketInfo, this.bucketsCount, index));
    }

    /// <summary>
    /// Default for a constant source whose value is not a number: yields a Nothing cell.
    /// </summary>
    [Serializable]
    internal sealed class NothingCellFunc: FSharpFunc<Unit, Morph.FSContracts.Cell>
    {
      [DebuggerNonUserCode]
      internal NothingCellFunc()
      {
      }

      internal static readonly CreateBuckets.NothingCellFunc Instance = new CreateBuckets.NothingCellFunc();
      public override Morph.FSContracts.Cell Invoke(Unit unit) => Morph.FSContracts.Cell.Nothing;
    }

    /// <summary>
    /// Per-row callback for the general empty-buckets path. It computes each row's slot with
    /// GetVocabularyIndex and fills that slot through FillVocabulary. The vocabulary array and
    /// hasNothing are shared with BuildBucketColumnWithEmptyBuckets, which reads them only after
    /// every row is done.
    /// </summary>
    [Serializable]
    internal sealed class VocabularyIndexFunc: FSharpFunc<int, int>
    {
      public CancellationToken token;

      public CreateBuckets.CreateBucketInfo bucketInfo;

      public int bucketsCount;

      public Morph.FSContracts.Cell[] vocabulary;

      public FSharpRef<bool> hasNothing;

      public Morph.FSContracts.ColumnBase col;

      [DebuggerNonUserCode]
      internal VocabularyIndexFunc(CancellationToken token, CreateBuckets.CreateBucketInfo bucketInfo, int bucketsCount, Morph.FSContracts.Cell[] vocabulary, FSharpRef<bool> hasNothing, Morph.FSContracts.ColumnBase col)
      {
        this.token = token;
        this.bucketInfo = bucketInfo;
        this.bucketsCount = bucketsCount;
        this.vocabulary = vocabulary;
        this.hasNothing = hasNothing;
        this.col = col;
      }

      public override int Invoke(int row)
      {
        // Cancellation is checked once per row, so a long column stops at the next row with
        // OperationCanceledException.
        this.token.ThrowIfCancellationRequested();
        Morph.FSContracts.Cell cell = this.col.GetItem(row);
        int index = CreateBuckets.GetVocabularyIndex(this.bucketInfo, this.bucketsCount, cell);
        // The slot is filled before the index is returned, so the vocabulary entry exists for
        // every slot the builder receives.
        CreateBuckets.FillVocabulary(this.bucketInfo, this.bucketsCount, this.vocabulary, this.hasNothing, index);
        return index;
      }
    }

    /// <summary>
    /// Per-slot pass over the vocabulary after row mapping. A slot is null only if no row reached
    /// it, so it receives the label of bucket index - 1 and the builder gets one row pointing at
    /// it. Slots that are already filled are left alone.
    /// </summary>
    [Serializable]
    internal sealed class FillEmptyBucketFunc: OptimizedClosures.FSharpFunc<int, Morph.FSContracts.Cell, Unit>
    {
      public CancellationToken token;

      public CreateBuckets.CreateBucketInfo bucketInfo;

      public int bucketsCount;

      public Morph.FSContracts.Cell[] vocabulary;

      public Morph.DataServices.Aux.IntCompressor builder;

      [DebuggerNonUserCode]
      internal FillEmptyBucketFunc(CancellationToken token, CreateBuckets.CreateBucketInfo bucketInfo, int bucketsCount, Morph.FSContracts.Cell[] vocabulary, Morph.DataServices.Aux.IntCompressor builder)
      {
        this.token = token;
        this.bucketInfo = bucketInfo;
        this.bucketsCount = bucketsCount;
        this.vocabulary = vocabulary;
        this.builder = builder;
      }

      public override Unit Invoke(int index, Morph.FSContracts.Cell cell)
      {
        this.token.ThrowIfCancellationRequested();
        // Reference test for null; a filled slot, whether written by FillVocabulary or set up
        // front, is skipped.
        if (ReferenceEquals(cell, null))
        {
          // Slot index minus one is the bucket index, as in FillVocabulary.
          CreateBuckets.Bucket bucket = CreateBuckets.GetBucket(this.bucketInfo, this.bucketsCount, index - 1);
          this.vocabulary[index] = CreateBuckets.LabelFormatter(this.bucketInfo._bucketLabelPattern).Invoke(bucket);
          // Each empty slot adds exactly one row, so the final column length is the source length
          // plus the number of empty slots.
          this.builder.Add(index);
          return null;
        }
        else
        {
          return null;
        }
      }
    }

    /// <summary>
    /// For a constant source with bounds: from a bucket index, builds the label, lower edge and
    /// upper edge, returned as a tuple in that order.
    /// </summary>
    [Serializable]
    internal sealed class ConstantBoundsFunc: FSharpFunc<int, Tuple<Morph.FSContracts.Cell, Morph.FSContracts.Cell, Morph.FSContracts.Cell>>
    {
      public CreateBuckets.CreateBucketInfo bucketInfo;

      public int bucketsCount;

      [DebuggerNonUserCode]
      internal ConstantBoundsFunc(CreateBuckets.CreateBucketInfo bucketInfo, int bucketsCount)
      {
        this.bucketInfo = bucketInfo;
        this.bucketsCount = bucketsCount;
      }

      public override Tuple<Morph.FSContracts.Cell, Morph.FSContracts.Cell, Morph.FSContracts.Cell> Invoke(int index)
      {
        CreateBuckets.Bucket bucket = CreateBuckets.GetBucket(this.bucketInfo, this.bucketsCount, index);
        Morph.FSContracts.Cell label = CreateBuckets.LabelFormatter(this.bucketInfo._bucketLabelPattern).Invoke(bucket);
        Morph.FSContracts.Cell topBound = CreateBuckets.TopBoundCell(bucket);
        return new Tuple<Morph.FSContracts.Cell, Morph.FSContracts.Cell, Morph.FSContracts.Cell>(label, CreateBuckets.BottomBoundCell(bucket), topBound);
      }
    }

    /// <summary>
    /// Three Nothing cells for a constant source whose value is not a number, matching the label,
    /// lower, upper tuple order.
    /// </summary>
    [Serializable]
    internal sealed class NothingCellsFunc: FSharpFunc<Unit, Tuple<Morph.FSContracts.Cell, Morph.FSContracts.Cell, Morph.FSContracts.Cell>>
    {
      [DebuggerNonUserCode]
      internal NothingCellsFunc()
      {
      }

      internal static readonly CreateBuckets.NothingCellsFunc Instance = new CreateBuckets.NothingCellsFunc();
      public override Tuple<Morph.FSContracts.Cell, Morph.FSContracts.Cell, Morph.FSContracts.Cell> Invoke(Unit unit) => new Tuple<Morph.FSContracts.Cell, Morph.FSContracts.Cell, Morph.FSContracts.Cell>(Morph.FSContracts.Cell.Nothing, Morph.FSContracts.Cell.Nothing, Morph.FSContracts.Cell.Nothing);
    }

    /// <summary>
    /// Per-dictionary-entry step in BuildBucketColumnWithBounds. It writes the label, upper edge
    /// and lower edge of bucket Key into slot Value of the three vocabularies and updates two
    /// shared flags.
    /// </summary>
    [Serializable]
    internal sealed class FillBoundsVocabularyFunc: FSharpFunc<KeyValuePair<int, int>, Unit>
    {
      public CreateBuckets.CreateBucketInfo bucketInfo;

      public int bucketsCount;

      public Morph.FSContracts.Cell[] labelVocabulary;

      public Morph.FSContracts.Cell[] topBoundVocabulary;

      public FSharpRef<bool> topBoundHasNothing;

      public Morph.FSContracts.Cell[] bottomBoundVocabulary;

      public FSharpRef<bool> bottomBoundHasNothing;

      [DebuggerNonUserCode]
      internal FillBoundsVocabularyFunc(CreateBuckets.CreateBucketInfo bucketInfo, int bucketsCount, Morph.FSContracts.Cell[] labelVocabulary, Morph.FSContracts.Cell[] topBoundVocabulary, FSharpRef<bool> topBoundHasNothing, Morph.FSContracts.Cell[] bottomBoundVocabulary, FSharpRef<bool> bottomBoundHasNothing)
      {
        this.bucketInfo = bucketInfo;
        this.bucketsCount = bucketsCount;
        this.labelVocabulary = labelVocabulary;
        this.topBoundVocabulary = topBoundVocabulary;
        this.topBoundHasNothing = topBoundHasNothing;
        this.bottomBoundVocabulary = bottomBoundVocabulary;
        this.bottomBoundHasNothing = bottomBoundHasNothing;
      }

      public override Unit Invoke(KeyValuePair<int, int> entry)
      {
        CreateBuckets.Bucket bucket = CreateBuckets.GetBucket(this.bucketInfo, this.bucketsCount, entry.Key);
        this.labelVocabulary[entry.Value] = CreateBuckets.LabelFormatter(this.bucketInfo._bucketLabelPattern).Invoke(bucket);
        Morph.FSContracts.Cell topBound = CreateBuckets.TopBoundCell(bucket);
        bool topHasNothing;
        // The flag is sticky: once any upper edge has been Nothing it stays true. Otherwise it
        // becomes true only when this edge equals Nothing, which happens for the top bucket.
        if (this.topBoundHasNothing.contents)
        {
          topHasNothing = true;
        }
        else
        {
          topHasNothing = topBound.Equals(Morph.FSContracts.Cell.Nothing, LanguagePrimitives.GenericEqualityComparer);
        }

        this.topBoundHasNothing.contents = topHasNothing;
        this.topBoundVocabulary[entry.Value] = topBound;
        Morph.FSContracts.Cell bottomBound = CreateBuckets.BottomBoundCell(bucket);
        bool bottomHasNothing;
        // Same sticky rule for lower edges; only the bottom bucket's lower edge is Nothing.
        if (this.bottomBoundHasNothing.contents)
        {
          bottomHasNothing = true;
        }
        else
        {
          bottomHasNothing = bottomBound.Equals(Morph.FSContracts.Cell.Nothing, LanguagePrimitives.GenericEqualityComparer);
        }

        this.bottomBoundHasNothing.contents = bottomHasNothing;
        this.bottomBoundVocabulary[entry.Value] = bottomBound;
        return null;
      }
    }

    /// <summary>
    /// Per-dictionary-entry step in BuildBucketColumn: writes the label of bucket Key into slot
    /// Value.
    /// </summary>
    [Serializable]
    internal sealed class FillLabelVocabularyFunc: FSharpFunc<KeyValuePair<int, int>, Unit>
    {
      public CreateBuckets.CreateBucketInfo bucketInfo;

      public int bucketsCount;

      public Morph.FSContracts.Cell[] vocabulary;

      [DebuggerNonUserCode]
      internal FillLabelVocabularyFunc(CreateBuckets.CreateBucketInfo bucketInfo, int bucketsCount, Morph.FSContracts.Cell[] vocabulary)
      {
        this.bucketInfo = bucketInfo;
        this.bucketsCount = bucketsCount;
        this.vocabulary = vocabulary;
      }

      public override Unit Invoke(KeyValuePair<int, int> entry)
      {
        CreateBuckets.Bucket bucket = CreateBuckets.GetBucket(this.bucketInfo, this.bucketsCount, entry.Key);
        this.vocabulary[entry.Value] = CreateBuckets.LabelFormatter(this.bucketInfo._bucketLabelPattern).Invoke(bucket);
        return null;
      }
    }

    /// <summary>
    /// Turns a Bucket into a Text cell using the captured pattern; LabelFormatter builds these.
    /// </summary>
    [Serializable]
    internal sealed class FormatLabelFunc: FSharpFunc<CreateBuckets.Bucket, Morph.FSContracts.Cell>
    {
      public CreateBuckets.BucketLabelPattern pattern;

      [DebuggerNonUserCode]
      internal FormatLabelFunc(CreateBuckets.BucketLabelPattern pattern)
      {
        this.pattern = pattern;
      }
      public override Morph.FSContracts.Cell Invoke(CreateBuckets.Bucket bucket) => Morph.FSContracts.Cell.NewText(CreateBuckets.FormatBucketLabel(this.pattern, bucket));
    }

    /// <summary>
    /// Adds one to a bucket index inside GetVocabularyIndex, making room for slot 0.
    /// </summary>
    [Serializable]
    internal sealed class IncrementFunc: FSharpFunc<int, int>
    {
      [DebuggerNonUserCode]
      internal IncrementFunc()
      {
      }

      internal static readonly CreateBuckets.IncrementFunc Instance = new CreateBuckets.IncrementFunc();
      public override int Invoke(int value) => value + 1;
    }

    /// <summary>
    /// Default for GetVocabularyIndex when the cell is not a number: slot 0.
    /// </summary>
    [Serializable]
    internal sealed class ZeroFunc: FSharpFunc<Unit, int>
    {
      [DebuggerNonUserCode]
      internal ZeroFunc()
      {
      }

      internal static readonly CreateBuckets.ZeroFunc Instance = new CreateBuckets.ZeroFunc();
      public override int Invoke(Unit unit) => 0;
    }

    /// <summary>
    /// Runs after validation succeeds. It builds the bucket columns, lines the input columns up
    /// with them, names the new columns and appends them after the input fields.
    /// </summary>
    [Serializable]
    internal sealed class RunBucketingFunc: FSharpFunc<CreateBuckets.CreateBucketInfo, Morph.FSContracts.Field[]>
    {
      public EvaluationContext context;

      public Morph.CSContracts.Actions.CreateBucketsAction action;

      [DebuggerNonUserCode]
      internal RunBucketingFunc(EvaluationContext context, Morph.CSContracts.Actions.CreateBucketsAction action)
      {
        this.context = context;
        this.action = action;
      }

      public override Morph.FSContracts.Field[] Invoke(CreateBuckets.CreateBucketInfo bucketInfo)
      {
        // One token serves every row callback, the empty-slot pass and the padding step.
        CancellationToken token = this.context.CancellationToken;
        Tuple<Morph.FSContracts.Field[], CreateBuckets.BucketingResult> fieldsAndResult;
        // FillWithEmptyLine goes through the builders that append rows for empty buckets, so the
        // input may need padding afterwards.
        if (bucketInfo._emptyBuckets.IsFillWithEmptyLine)
        {
          CreateBuckets.BucketingResult result = CreateBuckets.BucketizeWithEmptyBuckets(token, bucketInfo);
          int resultLength;
          // The length comes from the label column in both cases. In the bounds case the bound
          // columns share its vector, and therefore its length.
          if (result is CreateBuckets.BucketingResult.BucketColumnWithBounds resultWithBounds)
          {
            resultLength = resultWithBounds.item._bucketColumn.Length;
          }
          else
          {
            resultLength = ((CreateBuckets.BucketingResult.BucketColumn)result).item.Length;
          }

          // Rows added for empty buckets: the result length minus the input row count. Example: 5
          // input rows and 6 buckets with 3 of them used give a label column of 8 rows, so 3 extra
          // rows.
          int extraRows = resultLength - Morph.DataServices.DatasetModule.length(bucketInfo._inputDataset);
          // With no empty buckets the input fields are reused as they are.
          if (extraRows == 0)
          {
            fieldsAndResult = new Tuple<Morph.FSContracts.Field[], CreateBuckets.BucketingResult>(bucketInfo._inputDataset, result);
          }
          else
          {
            // One Nothing column of extraRows cells is shared by every padded field, so the input
            // columns hold Nothing on rows that exist only for empty buckets.
            Morph.FSContracts.ConstantColumn padding = new Morph.FSContracts.ConstantColumn(extraRows, Morph.FSContracts.Cell.Nothing);
            Morph.FSContracts.Field[] inputFields = bucketInfo._inputDataset;
            // A null input field array raises ArgumentNullException, with a parameter name from
            // fp.cja, before the loop runs.
            if (inputFields == null)
            {
              throw new System.ArgumentNullException(fp.cja(-1604468466));
            }

            // Every input field is padded with the same extra rows, keeping all columns the same
            // length as the label column.
            Morph.FSContracts.Field[] paddedFields = new Morph.FSContracts.Field[inputFields.Length];
            for (int i = 0; i < paddedFields.Length; i = i + 1)
            {
              paddedFields[i] = CreateBuckets.PadField(token, padding, inputFields[i]);
            }

            fieldsAndResult = new Tuple<Morph.FSContracts.Field[], CreateBuckets.BucketingResult>(paddedFields, result);
          }
        }
        else
        {
          // Bucketize keeps the input row count, so the input fields pass through without padding.
          fieldsAndResult = new Tuple<Morph.FSContracts.Field[], CreateBuckets.BucketingResult>(bucketInfo._inputDataset, CreateBuckets.Bucketize(token, bucketInfo));
        }
        Morph.FSContracts.Field[] fields = fieldsAndResult.Item1;
        CreateBuckets.BucketingResult bucketing = fieldsAndResult.Item2;
        // Reports the bucketed field to the action as involved in the result.
        this.action.InvolvedField(bucketInfo._field);
        // The label column name is made unique against the output fields, whether padded or not.
        string bucketColumnName = Utils.UniqueColumnName(bucketInfo._bucketColumnName, fields);
        Tuple<string, Morph.FSContracts.ColumnBase>[] newColumns;
        if (bucketing is CreateBuckets.BucketingResult.BucketColumnWithBounds withBounds)
        {
          CreateBuckets.BucketColumnWithBounds columns = withBounds.item;
          // With bounds, three columns are added in this order: label, lower bound, upper bound.
          // The two bound names come from fp.cja and are made unique against the same field list.
          newColumns = new Tuple<string, Morph.FSContracts.ColumnBase>[]{new Tuple<string, Morph.FSContracts.ColumnBase>(bucketColumnName, columns._bucketColumn), new Tuple<string, Morph.FSContracts.ColumnBase>(Utils.UniqueColumnName(fp.cja(-1604461796), fields), columns._bottomBound), new Tuple<string, Morph.FSContracts.ColumnBase>(Utils.UniqueColumnName(fp.cja(-1604461783), fields), columns._topBound)};
        }
        else
        {
          Morph.FSContracts.ColumnBase column = ((CreateBuckets.BucketingResult.BucketColumn)bucketing).item;
          newColumns = new Tuple<string, Morph.FSContracts.ColumnBase>[]{new Tuple<string, Morph.FSContracts.ColumnBase>(bucketColumnName, column)};
        }

        Morph.FSContracts.Field[] newFields = new Morph.FSContracts.Field[newColumns.Length];
        System.Nullable<int> noWidth = default;
        System.Nullable<Morph.FSContracts.ColumnFormat> noFormat = default;
        // Each new column becomes a field through action.NewField with no width and no format; the
        // third argument is passed as null.
        for (int i = 0; i < newFields.Length; i = i + 1)
        {
          Tuple<string, Morph.FSContracts.ColumnBase> newColumn = newColumns[i];
          newFields[i] = this.action.NewField(newColumn.Item1, newColumn.Item2, null, noWidth, noFormat);
        }

        // The new fields go after all input fields, keeping the input order.
        return ArrayModule.Append<Morph.FSContracts.Field>(fields, newFields);
      }
    }

    /// <summary>
    /// Per-row callback for BuildBucketColumn. It buckets the row's cell and returns a slot from
    /// AssignVocabularyIndexFunc, or returns 0 and sets hasNothing through MarkNothingFunc when the
    /// cell is not a number.
    /// </summary>
    [Serializable]
    internal sealed class DictionaryIndexFunc: FSharpFunc<int, int>
    {
      public CancellationToken token;

      public CreateBuckets.CreateBucketInfo bucketInfo;

      public int bucketsCount;

      public Morph.FSContracts.ColumnBase col;

      public Dictionary<int, int> dict;

      public FSharpRef<int> currentVocabularyIndex;

      public FSharpRef<bool> hasNothing;

      [DebuggerNonUserCode]
      internal DictionaryIndexFunc(CancellationToken token, CreateBuckets.CreateBucketInfo bucketInfo, int bucketsCount, Morph.FSContracts.ColumnBase col, Dictionary<int, int> dict, FSharpRef<int> currentVocabularyIndex, FSharpRef<bool> hasNothing)
      {
        this.token = token;
        this.bucketInfo = bucketInfo;
        this.bucketsCount = bucketsCount;
        this.col = col;
        this.dict = dict;
        this.currentVocabularyIndex = currentVocabularyIndex;
        this.hasNothing = hasNothing;
      }

      public override int Invoke(int row)
      {
        this.token.ThrowIfCancellationRequested();
        Morph.FSContracts.Cell cell = this.col.GetItem(row);
        // Two small function objects are created on every row, one for each outcome of
        // TryGetBucketIndex; only one of them is invoked.
        return OptionModule.DefaultWith<int>(new CreateBuckets.MarkNothingFunc(this.hasNothing), OptionModule.Map<int, int>(new CreateBuckets.AssignVocabularyIndexFunc(this.dict, this.currentVocabularyIndex), CreateBuckets.TryGetBucketIndex(this.bucketInfo, this.bucketsCount, cell)));
      }
    }

    /// <summary>
    /// Returns the slot already given to a bucket index, or gives it the next free slot and
    /// advances the shared counter. Example: bucket indexes 5, 0, 5 give slots 1, 2, 1 and leave
    /// the counter at 3.
    /// </summary>
    [Serializable]
    internal sealed class AssignVocabularyIndexFunc: FSharpFunc<int, int>
    {
      public Dictionary<int, int> dict;

      public FSharpRef<int> currentVocabularyIndex;

      [DebuggerNonUserCode]
      internal AssignVocabularyIndexFunc(Dictionary<int, int> dict, FSharpRef<int> currentVocabularyIndex)
      {
        this.dict = dict;
        this.currentVocabularyIndex = currentVocabularyIndex;
      }

      public override int Invoke(int bucketIndex)
      {
        int vocabularyIndex;
        if (this.dict.TryGetValue(bucketIndex, out vocabularyIndex))
        {
          return vocabularyIndex;
        }
        else
        {
          int newIndex = this.currentVocabularyIndex.contents;
          this.dict[bucketIndex] = newIndex;
          // The counter moves only for new bucket indexes, so it ends at dict.Count + 1, the size
          // of the vocabulary array the caller allocates.
          this.currentVocabularyIndex.contents = this.currentVocabularyIndex.contents + 1;
          return newIndex;
        }
      }
    }

    /// <summary>
    /// Records that a non-number cell was seen and returns slot 0.
    /// </summary>
    [Serializable]
    internal sealed class MarkNothingFunc: FSharpFunc<Unit, int>
    {
      public FSharpRef<bool> hasNothing;

      [DebuggerNonUserCode]
      internal MarkNothingFunc(FSharpRef<bool> hasNothing)
      {
        this.hasNothing = hasNothing;
      }
      public override int Invoke(Unit unit)
      {
        this.hasNothing.contents = true;
        return 0;
      }
    }

    /// <summary>
    /// Same per-row logic as DictionaryIndexFunc, used by BuildBucketColumnWithBounds with its own
    /// dictionary, counter and flag.
    /// </summary>
    [Serializable]
    internal sealed class BoundsDictionaryIndexFunc: FSharpFunc<int, int>
    {
      public CancellationToken token;

      public CreateBuckets.CreateBucketInfo bucketInfo;

      public int bucketsCount;

      public Morph.FSContracts.ColumnBase col;

      public Dictionary<int, int> dict;

      public FSharpRef<int> currentVocabularyIndex;

      public FSharpRef<bool> hasNothing;

      [DebuggerNonUserCode]
      internal BoundsDictionaryIndexFunc(CancellationToken token, CreateBuckets.CreateBucketInfo bucketInfo, int bucketsCount, Morph.FSContracts.ColumnBase col, Dictionary<int, int> dict, FSharpRef<int> currentVocabularyIndex, FSharpRef<bool> hasNothing)
      {
        this.token = token;
        this.bucketInfo = bucketInfo;
        this.bucketsCount = bucketsCount;
        this.col = col;
        this.dict = dict;
        this.currentVocabularyIndex = currentVocabularyIndex;
        this.hasNothing = hasNothing;
      }

      public override int Invoke(int row)
      {
        this.token.ThrowIfCancellationRequested();
        Morph.FSContracts.Cell cell = this.col.GetItem(row);
        return OptionModule.DefaultWith<int>(new CreateBuckets.MarkBoundsNothingFunc(this.hasNothing), OptionModule.Map<int, int>(new CreateBuckets.AssignBoundsVocabularyIndexFunc(this.dict, this.currentVocabularyIndex), CreateBuckets.TryGetBucketIndex(this.bucketInfo, this.bucketsCount, cell)));
      }
    }

    /// <summary>
    /// Same first-appearance slot assignment as AssignVocabularyIndexFunc. The slots it hands out
    /// index the label vocabulary and both bound vocabularies at once.
    /// </summary>
    [Serializable]
    internal sealed class AssignBoundsVocabularyIndexFunc: FSharpFunc<int, int>
    {
      public Dictionary<int, int> dict;

      public FSharpRef<int> currentVocabularyIndex;

      [DebuggerNonUserCode]
      internal AssignBoundsVocabularyIndexFunc(Dictionary<int, int> dict, FSharpRef<int> currentVocabularyIndex)
      {
        this.dict = dict;
        this.currentVocabularyIndex = currentVocabularyIndex;
      }

      public override int Invoke(int bucketIndex)
      {
        int vocabularyIndex;
        if (this.dict.TryGetValue(bucketIndex, out vocabularyIndex))
        {
          return vocabularyIndex;
        }
        else
        {
          int newIndex = this.currentVocabularyIndex.contents;
          this.dict[bucketIndex] = newIndex;
          this.currentVocabularyIndex.contents = this.currentVocabularyIndex.contents + 1;
          return newIndex;
        }
      }
    }

    /// <summary>
    /// Same as MarkNothingFunc for the bounds path; slot 0 is Nothing in all three vocabularies.
    /// </summary>
    [Serializable]
    internal sealed class MarkBoundsNothingFunc: FSharpFunc<Unit, int>
    {
      public FSharpRef<bool> hasNothing;

      [DebuggerNonUserCode]
      internal MarkBoundsNothingFunc(FSharpRef<bool> hasNothing)
      {
        this.hasNothing = hasNothing;
      }
      public override int Invoke(Unit unit)
      {
        this.hasNothing.contents = true;
        return 0;
      }
    }
  }
}
