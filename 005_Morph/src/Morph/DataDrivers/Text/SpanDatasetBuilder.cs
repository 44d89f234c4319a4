/*
 * Turns a stream of parsed delimited-text lines into an array of fields, using the calling thread
 * as producer and background workers as converters. The caller builds the object, calls
 * StartTasks, feeds each line to ConsumeLine, then calls BuildDataset, or Dispose to abort. Each
 * column has a ColumnBlockWriter that packs raw values into TextBlocks taken from a shared
 * BlockPool, and queues a block for that column once the block is full. Queuing a block wakes one
 * Worker in round-robin order. Workers lock a column, drain its queue in order, convert the values
 * to text or numbers in the column's ProtoColumn, and return the blocks to the pool.
 */
using Morph.DataServices.Aux;
using Morph.CSContracts;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Morph.FSContracts;
using Morph.DataServices;
using Morph.CSContracts.Util;
using Morph.CSContracts.Exceptions;
using Morph.DataServices.Aux.DecimalProcessing;
using Morph.DataServices.Aux.Text.DelimitedTextParsing;

namespace Morph.DataDrivers.Text;

/// <summary>Builds table (<see cref="Field"/> array) from arbitrary parsed text data, providing the driver-specific settings like
/// decimal separator and treatment of numbers.
/// </summary>
public class SpanDatasetBuilder :
	IDisposable,
    IDelimitedTextValueConsumer
{
    /// <summary>Number of characters consumed so far.</summary>
    int rowByteSum;

    /// <summary>Count of lines that have been processed.</summary>
    int ProcessedLinesCount;

    /// <summary>Distribution index. Used to round robin wake-ups to the workers.</summary>
    uint distributionIdx = 0;

    /// <summary>One writer per output column.</summary>
    private ColumnBlockWriter[] Columns;

    /// <summary>The $errors column, or null when parsing errors are not shown.</summary>
    ProtoColumn errorsColumn;

    /// <summary>
    /// Null means values go to columns by position. Otherwise entry i holds the index of the parsed
    /// value that column i receives, and the array's length must equal the column count.
    /// </summary>
    int[] valueToColumnMapping;

    /// <summary>Expected number of values per line.</summary>
    int expectedHeaderColumnCount;

    /// <summary>Max lines to process; 0 or less means no limit.</summary>
    int MaxLinesToProcess;

    /// <summary>
    /// The producer reads these options when handling values, and each Worker reads its separators
    /// and numeric treatment from them.
    /// </summary>
    private readonly SpanDatasetBuilderOptions settings;

    /// <summary>Workers converting the queued blocks into column values.</summary>
	List<Worker> parallelBackgroundWorkers;

    /// <summary>Shared pool of blocks used by all columns.</summary>
    private BlockPool SharedSpanBuilder;

    /// <summary>
    /// Incremented for each line whose value count does not match what is expected, and receives
    /// the 1-based number of the current line; see FlagAnyParsingErrors.
    /// </summary>
    public ItemsCounter ErrorCounter = new ItemsCounter();

    /// <summary>Expected source size; -1 if unknown.</summary>
    private long expectedRowGuess = -1;

    /// <summary>
    /// Replaced by the token given to StartTasks. ConsumeLine checks it only while storing wide
    /// lines.
    /// </summary>
    private CancellationToken cancellationToken = CancellationToken.None;

    /// <summary>
    /// Every public constructor ends here. All columns get their writers at once, but no worker
    /// runs until StartTasks.
    /// </summary>
    private SpanDatasetBuilder(IEnumerable<string> columnNames,
        int[] valueToColumnMapping, SpanDatasetBuilderOptions options,
        int headerCnt, int maxLineCount, long fileSize = -1)
    {
        // Create all columns up front
        var names = columnNames.Select(x => new ProtoColumn(x, new MetaColumn(x))).ToArray();

        // Basic field init
        this.expectedRowGuess = fileSize;
        this.valueToColumnMapping = valueToColumnMapping;
        this.settings = options;
        // A non-positive header count falls back to the number of column names. For example, -1
        // with five names expects five values per line.
        this.expectedHeaderColumnCount = headerCnt<=0 ? names.Length : headerCnt; 
        this.MaxLinesToProcess = maxLineCount;

        // When the errors column exists, every line adds exactly one entry to it, so it keeps the
        // same row count as the data columns.
        if (options.ShowParsingErrors)
            this.errorsColumn = new ProtoColumn(StringResolver.Lookup(-1523505884));

        // Below 65534 expected units, including the unknown -1, blocks hold 4000 characters.
        // Otherwise they hold 32,767, the largest length a 15-bit entry header can store.
        var spanSize = (this.expectedRowGuess < 65534L) ? 4000 : 32_767;

        this.SharedSpanBuilder = new BlockPool(spanSize);

        this.Columns = new ColumnBlockWriter[names.Length];

        // Selects TryAppendDeduped, whose header keeps a flag bit. Under this treatment WriteTo
        // keeps flagged values as text.
        bool quickInt = settings.NumericValuesTreatment == NumericValuesTreatmentOption.MakeDataTypeNumericWhenPossible;

        for (int i=0; i < Columns.Length; i++)
        {
            // All writers share the pool and report each block they queue through
            // OnStreamPostAppend.
            this.Columns[i] = new ColumnBlockWriter(this.SharedSpanBuilder, names[i], OnStreamPostAppend, quickInt);
        }
    }

    /// <summary>Constructs an object for building a dataset from the data pulled from a text file.</summary>
    /// <param name="columnNames"><c>IEnumerable</c> over header names used for the columns.</param>
    /// <param name="options">Options for text parsing.</param>
    /// <param name="fileSize">File size in bytes. -1 is unknown, and is used to calculate actually-performed progress.</param>
	public SpanDatasetBuilder(IEnumerable<string> columnNames, int[] valueToColumnMapping,
        DelimitedTextImportDriverOptions options, int headerCnt, int maxLineCount, long fileSize = -1)
        : this(columnNames, valueToColumnMapping, new SpanDatasetBuilderOptions(options), headerCnt, maxLineCount, fileSize: fileSize)
	{ }

    /// <summary>
    /// With no mapping and no header count, values are placed by position, the expected count per
    /// line equals the number of names, and -1 sets no line limit.
    /// </summary>
    public SpanDatasetBuilder(IEnumerable<string> columnNames, DelimitedTextSplitDriverOptions options,
        long expectedSourceSizeInBytes = -1)
        : this(columnNames, valueToColumnMapping: null, new SpanDatasetBuilderOptions(options), -1, -1, fileSize: expectedSourceSizeInBytes)
    { }

    public SpanDatasetBuilder(IEnumerable<string> columnNames, SpanDatasetBuilderOptions options,
	    long expectedSourceSizeInBytes = -1)
	    : this(columnNames, valueToColumnMapping: null, options, -1, -1, fileSize: expectedSourceSizeInBytes)
    { }
    
    /// <summary>Knows the number of bytes processed, and returns the consumed fraction of the expected size, or 0 if
    /// unknown.</summary>
	private float getPercentConsumed() {
		// A non-positive expected size yields 0, which makes OnStreamPostAppend size first blocks
		// generously. For example, 500 consumed out of 2000 gives 0.25.
		if(this.expectedRowGuess <= 0) return 0f;
		else return (float)this.rowByteSum / (float)this.expectedRowGuess;
    }

    /// <summary>True only if a max. number of lines was requested, and it has been reached.</summary>
    public bool MaxLinesReached => MaxLinesToProcess > 0 && MaxLinesToProcess <= ProcessedLinesCount;

    /// <summary>Number of rows of data processed.</summary>
    public int ProcessedRowsCount => ProcessedLinesCount;

    /// <summary>Stores the values of one line using the explicit value-to-column mapping.</summary>
    private void ConsumeNonEmptyLine(ref char[] buffer, ReadOnlySpan<ParsedValueSpan> ranges)
    {
        var sb = this.Columns;

		// Throws when the mapping and the column array differ in length. This also happens once
		// AddColumns has grown the columns.
		if (this.valueToColumnMapping.Length != sb.Length)
            throw new ArgumentException(StringResolver.Lookup(-1523490910), StringResolver.Lookup(-1523490985));

        for (int i = 0; i < sb.Length; i++)
        {
            // A mapping entry past the parsed values gives an empty value. For example, mapping
            // [2, 0] with two parsed values gives column 0 an empty value and column 1 the first
            // value.
            var idx = this.valueToColumnMapping[i];
            ParsedValueSpan range =
                idx < ranges.Length
                    ? ranges[idx]
                    : default(ParsedValueSpan);

            sb[i].Append(buffer, range);
        }
    }

    /// <summary>
    /// Takes one parsed line: validRangeLen adds to the consumed size, and each range locates one
    /// value in buffer. Every column receives exactly one value, possibly empty, per accepted line,
    /// which keeps the columns equally long for BuildDataset.
    /// </summary>
    public void ConsumeLine(ref char[] buffer, int validRangeLen, ReadOnlySpan<ParsedValueSpan> ranges)
    {
        // Columns are grown before any values are stored, so the new writers receive this line's
        // extra values.
        if (settings.LoadAllValues)
            AddColumnsIfNeeded(ranges.Length);

        // Once the limit is reached, further lines are ignored entirely: they are not counted,
        // stored or checked.
        if (MaxLinesToProcess > 0 && MaxLinesReached) return;

        // The line is counted before its values are stored, so the counter and ErrorCounter see
        // its 1-based number.
        this.ProcessedLinesCount++;
        this.rowByteSum += validRangeLen;

        var sb = this.Columns;

        // An empty line still yields one empty value per column, which keeps the rows aligned.
        if (ranges.Length == 0)
        {
            // We mark "empty" all columns.
            for (int i = 0; i < sb.Length; i++)
            {
                sb[i].Append(buffer, default(ParsedValueSpan));
            }
        }
        else
        {
            if (this.valueToColumnMapping == null)
            {
                // Values past the last column are dropped. Missing trailing values are filled with
                // empty ones below.
                int i = 0;

                // Store each value up to the number of columns
                while (i < ranges.Length && i < sb.Length)
                {
                    var range = ranges[i];

                    sb[i].Append(buffer, range);

                    // Cancellation is polled only for values beyond index 100, so only very wide
                    // lines check it.
                    if (i > 100)
                        cancellationToken.ThrowIfCancellationRequested();

                    i++;
                }

                // Mark the remaining columns as empty.
                while (i < sb.Length)
                {
                    sb[i].Append(buffer, default(ParsedValueSpan));
                    i++;
                }
            }
            else
            {
                // Use explicit mapping, when requested.
                ConsumeNonEmptyLine(ref buffer, ranges);
            }
        }

        // Check for irregular argument counts.
        if (this.errorsColumn is not null ||
            ranges.Length != this.expectedHeaderColumnCount)
        {
            // When an errors column exists, this runs for every line so that column gets one entry
            // per row. Otherwise only mismatched lines reach it.
            FlagAnyParsingErrors(ranges.Length);
        }
    }

    /// <param name="stringLen"></param>
    /// <exception cref="MaxStringLengthExceeded">Always thrown.</exception>
    public void NotifyOutOfBounds(int stringLen)
    {
        // Reports an oversized value by throwing. No value is stored for it.
        throw new MaxStringLengthExceeded(stringLen);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private void AddColumnsIfNeeded(int columnCount)
    {
        // Columns only grow, never shrink. With 3 columns and a line of 5 values, two unnamed
        // columns are added.
        if (columnCount > Columns.Length)
            AddColumns(columnCount - Columns.Length);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void FlagAnyParsingErrors(int lenFoundInCurrentRow)
    {
        if (errorsColumn is not null)
        {
            string err = null;

            // With 3 expected, a line of 2 values gets the message for too few, 4 gets the message
            // for too many, and 3 gets none. Each message is built from the found and expected
            // counts.
            if (lenFoundInCurrentRow > 0)
            {
                if (lenFoundInCurrentRow < expectedHeaderColumnCount)
                {
                    err = $"{StringResolver.Lookup(-1523505903)}{lenFoundInCurrentRow}{StringResolver.Lookup(-1523505930)}{expectedHeaderColumnCount}{StringResolver.Lookup(-1523337911)}";
                }
                else if (lenFoundInCurrentRow > expectedHeaderColumnCount)
                {
                    err = $"{StringResolver.Lookup(-1523505903)}{lenFoundInCurrentRow}{StringResolver.Lookup(-1523505978)}{expectedHeaderColumnCount}{StringResolver.Lookup(-1523337911)}";
                }
            }
            else if (lenFoundInCurrentRow == 0 && expectedHeaderColumnCount>1)
            {
                // Zero values flag a line only when more than one value is expected.
                err = StringResolver.Lookup(-1523506027);
            }

            // Either branch adds exactly one entry, so the errors column stays row-aligned. Each
            // message also advances ErrorCounter.
            if (err is not null)
            {
                errorsColumn.AddError(err);
                ErrorCounter.Increment(ProcessedLinesCount);
            }
            else
                errorsColumn.AddNothing();
        }
        else
        {
            // An empty line is not an error when a single column is expected.
            if (lenFoundInCurrentRow != expectedHeaderColumnCount 
                && (lenFoundInCurrentRow != 0 || expectedHeaderColumnCount != 1)
                )
            {
                // Only the count is kept here. For example, 3 expected and 0 found is counted, but
                // 1 expected and 0 found is not.
                ErrorCounter.Increment(ProcessedLinesCount);
            }
        }
    }

    /// <summary>
    /// Runs on the thread that queues a block, just before the enqueue. isFirst marks the column's
    /// first block, and futureChunkCount is that block's value count.
    /// </summary>
    private void OnStreamPostAppend(ColumnBlockWriter col, bool isFirst, int futureChunkCount)
    {
        // if this is going to be a large column, extend the column capacity right away.
        if(isFirst)
        {
            // The consumed fraction is clamped to at most 1 and at least 0.00001, so the estimate
            // below never divides by zero.
            var denomMax = 1f < this.getPercentConsumed() ? 1f : this.getPercentConsumed();

            if (0 >= denomMax) denomMax = .000_01f;

            // an upper limit is needed here to prevent allocating huge ammounts up front for some
            // files that have few rows but all massive columns.
            var neededCols = (int)(futureChunkCount * (0.2f / denomMax));
            // Scales the first block's count by 0.2 over the fraction read. For example, 4000
            // values at 10% consumed give 8000. With an unknown size the fraction is 0.00001, so
            // 4000 values give 80,000,000 and the cap of 8192 applies.
            if (neededCols > 8192) neededCols = 8192;

            // The same estimate is applied to both string and number storage.
            col.Data.SetExpectedStringCapacity(neededCols);
            col.Data.SetExpectedNumberCapacity(neededCols);
        }

        // Round robin: with 2 workers, successive blocks wake workers 0, 1, 0, 1. The worker list
        // must already exist, so StartTasks has to run before the first block is queued.
        var idx = (int)(this.distributionIdx % this.parallelBackgroundWorkers.Count);
        var q = this.parallelBackgroundWorkers[idx];
        q?.Wake();
        this.distributionIdx++;
    }

    /// <summary>Starts the background workers. Call this method before consuming lines.</summary>
    public void StartTasks(CancellationToken cancellationToken, int numWorkers = 2)
    {
        // An unknown size of -1 also counts as small. Only larger inputs make workers preallocate
        // pool blocks.
        bool isSmallFile = this.expectedRowGuess < 65534L;
        // Zero or a negative number of workers falls back to two.
        int n = numWorkers <= 0 ? 2 : numWorkers;

        // A second call throws while the workers of the first call are still registered.
        if (this.parallelBackgroundWorkers != null)
            throw new InvalidOperationException(StringResolver.Lookup(-1523491013));

        // Kept for ConsumeLine's checks. The same token goes to every worker.
        this.cancellationToken = cancellationToken;

        this.parallelBackgroundWorkers = new List<Worker>(capacity: n);

        for (int i = 0; i < n; i++)
        {
            this.parallelBackgroundWorkers.Add(new Worker());
        }

        for (int i = 0; i < n; i++)
        {
            // Each worker receives the builder, the preallocation choice and the worker count,
            // which sizes its share of preallocated blocks.
            this.parallelBackgroundWorkers[i]?.Start(cancellationToken, this, !isSmallFile, n);
        }
    }

    /// <summary>Flushes the current block of every column and waits for the workers to convert all queued blocks.</summary>
    public void CompleteAllQueuedWorkAndFinish()
    {
        // Returns at once if workers were never started or were already finished, so a repeated
        // call does nothing.
        if (Columns == null || parallelBackgroundWorkers == null)
            return;

        // Flushing first queues every column's partial block, so the workers' last drain covers
        // all data.
        for (int i = 0; i < Columns.Length; i++)
            Columns[i].FinishCurrent();

        // Workers are finished one after another, and each Finish blocks until that worker's task
        // ends.
        for (int i = 0; i < parallelBackgroundWorkers.Count; i++)
            parallelBackgroundWorkers[i]?.Finish();

        // Clearing the list lets Dispose skip the workers and allows StartTasks to run again.
        parallelBackgroundWorkers = null;
    }

    /// <summary>
    /// Replaces the column array with a longer copy. Existing writers are kept, and each new writer
    /// is an unnamed column. Workers reread Columns on each pass, so they pick up the new writers.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddColumns(int numberOfColumnsToAdd)
    {
        // A negative count throws, and zero leaves the array untouched.
        if (numberOfColumnsToAdd < 0)
            throw new ArgumentOutOfRangeException(StringResolver.Lookup(-1523491054), StringResolver.Lookup(-1523341540));
        else if (numberOfColumnsToAdd == 0)
            return;

        var capture = new ColumnBlockWriter[this.Columns.Length + numberOfColumnsToAdd];

        int lenOld = this.Columns.Length;
        Array.Copy(sourceArray: this.Columns, sourceIndex: 0,
            destinationArray: capture, destinationIndex: 0,
            length: this.Columns.Length);

        bool quickInt = settings.NumericValuesTreatment == NumericValuesTreatmentOption.MakeDataTypeNumericWhenPossible;

        for (int i = 0; i < numberOfColumnsToAdd; i++)
        {
            // ConsumeLine grows columns before counting the triggering line, so
            // ProcessedLinesCount here covers only the earlier lines.
            ProtoColumn proto = new ProtoColumn(string.Empty,
                new MetaColumn(string.Empty),
                FSharpOption<int>.Some(50));

            // new columns start after the lines already processed
            proto.Offset(ProcessedLinesCount);
            capture[lenOld + i] = new ColumnBlockWriter(SharedSpanBuilder, proto, OnStreamPostAppend, quickInt);
        }

        // The new array is assigned only after all its slots are filled.
        this.Columns = capture;
    }

    /// <summary>Waits for all queued work, then materializes the columns (and the $errors column, if any) as fields.</summary>
    public Field[] BuildDataset(CancellationToken cancellationToken)
    {
        // Sized for the data columns. The errors field, if any, is added after conversion.
        var rtrn = new Field[Columns.Length];
        var cancellationOptions = new ParallelOptions { CancellationToken = cancellationToken };

        // Every queued block must be converted before the ProtoColumns are read.
        CompleteAllQueuedWorkAndFinish();

        var protos = Columns.Select(x => x.Data).ToArray();
        // Columns convert independently, so they run in parallel. A cancelled token makes
        // Parallel.For throw OperationCanceledException.
        Parallel.For(fromInclusive: 0, toExclusive: protos.Length, parallelOptions: cancellationOptions,
            (int i) => rtrn[i] = protos[i].ToField());

        // After this the builder holds no writers, so a dataset can be built only once.
        this.Columns = null;
        if (errorsColumn is not null)
            rtrn = DatasetModule.AppendField(errorsColumn.ToField(), rtrn);

        // Every field must have the first field's length. For example, lengths 10, 10, 9 throw at
        // the third field with colCnt 3, reporting 10 and 9.
        var presumeSame = true;
        int lastCount = rtrn.Length==0 ? 0 : rtrn[0].Length;
        int colCnt = 1;
        foreach (var c in rtrn)
        {
            presumeSame &= lastCount == c.Length;
            if (!presumeSame)
                throw new Exception($"{StringResolver.Lookup(-1523491063)}{lastCount}{StringResolver.Lookup(-1523491123)}{colCnt}{StringResolver.Lookup(-1523491144)}{c.Length}");
            colCnt += 1;
		}

        return rtrn;
    }

    /// <summary>
    /// Aborts the workers without draining their queues. After BuildDataset or a repeated call the
    /// list is null and nothing happens.
    /// </summary>
    public void Dispose()
    {
        if (parallelBackgroundWorkers != null)
        {
            for (int i = 0; i < parallelBackgroundWorkers.Count; i++)
            {
                parallelBackgroundWorkers[i]?.Abort();
            }

            parallelBackgroundWorkers = null;
        }
    }

    /// <summary>Pool of reusable text blocks shared by all columns.</summary>
    private sealed class BlockPool
    {
        /// <summary>
        /// The producer rents blocks from this stack while workers return them, so it is a
        /// concurrent collection.
        /// </summary>
        ConcurrentStack<TextBlock> allocStack;

        /// <summary>
        /// The constructor always overwrites this value.
        /// </summary>
        private int sideLength = 32_767;

        public BlockPool(int sideLength)
        {
            this.sideLength = sideLength;
            this.allocStack = new ConcurrentStack<TextBlock>();
        }

        /// <summary>Returns a block that already holds the given value.</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TextBlock RentBlockWithData(char[] data, ParsedValueSpan knownSizeOfRange)
        {
            // A pooled block is refilled in place. Otherwise a new block is sized to fit both
            // sideLength and the value.
            if (allocStack.TryPop(out var span))
            {
                span.Reuse(data, knownSizeOfRange);
                return span;
            }
            else
                return new TextBlock(sideLength, data, knownSizeOfRange);
        }

        /// <summary>Returns an empty block.</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TextBlock RentEmptyBlock()
        {
            if (allocStack.TryPop(out var span))
            {
                // The existing array is kept if it is already large enough.
                span.ResetWithCapacity(sideLength);
                return span;
            }
            else
                return NewBlock();
        }

        public TextBlock NewBlock()
            => new TextBlock(sideLength);

        /// <summary>Pushes the block back into the pool, unless it holds a single literal string.</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void ReturnBlock(TextBlock wasUnused)
        {
            // Literal blocks have an empty char array and cannot take values, so they are not
            // pooled.
            if (!wasUnused.IsLiteral())
                allocStack.Push(wasUnused);
        }

        /// <summary>
        /// Workers call this at start to stock the pool ahead of the producer's first requests.
        /// </summary>
        public void Preallocate()
        {
            allocStack.Push(NewBlock());
        }
    }

    /// <summary>Accumulates the values of one column into blocks and queues the filled blocks for the workers.</summary>
    private sealed class ColumnBlockWriter
    {
        /// <summary>
        /// Lock word: 0 means free and 1 means held. Workers take it before touching Data or
        /// draining readyBlocks, so one worker at a time converts a column, in queue order.
        /// </summary>
        private LockCell mutex;
        Action<ColumnBlockWriter, bool, int> afterWrittenCallback;
        BlockPool sharedSpanBuilder;
        /// <summary>
        /// The block being filled. It is not shared with workers until it is queued.
        /// </summary>
        TextBlock currentSegment;

        /// <summary>Count of blocks queued so far.</summary>
        int SegmentCount;

        /// <summary>
        /// Chooses TryAppendDeduped instead of TryAppendPlain for each appended value.
        /// </summary>
        bool alwaysMakeQuickInt;

        /// <summary>
        /// Filled through TextBlock.WriteTo by whichever worker holds the lock. BuildDataset reads
        /// it after the workers are finished.
        /// </summary>
        public ProtoColumn Data;

        /// <summary>
        /// A FIFO queue, so blocks are converted in the order their rows arrived.
        /// </summary>
        public ConcurrentQueue<TextBlock> readyBlocks = new ConcurrentQueue<TextBlock>();

        public ColumnBlockWriter(BlockPool recycler, ProtoColumn column,
            Action<ColumnBlockWriter, bool, int> afterWrittenCallback,
            bool alwaysMakeQuickInt)
        {
            this.Data = column;
            this.sharedSpanBuilder = recycler;
            this.afterWrittenCallback = afterWrittenCallback;
            this.alwaysMakeQuickInt = alwaysMakeQuickInt;

            // The first block is always new rather than rented from the pool.
            this.currentSegment = recycler.NewBlock();
        }

        public int GetFlushedBlockCount() => SegmentCount;

        /// <summary>Claims exclusive use of the column.</summary>
        public bool TryAcquire()
        {
            // Takes the lock without dequeueing. The workers' final drain uses this.
            return Interlocked.CompareExchange(ref mutex.state, 1, 0) == 0;
        }

        /// <summary>Claims exclusive use of the column and dequeues the next ready block, if any.</summary>
        /// <param name="ownershipOfQ">The dequeued block, or null.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool TryAcquireWithBlock(out TextBlock ownershipOfQ)
        {
            ownershipOfQ = null;

            // Returns true whenever the lock was taken, even if no block was queued, so the caller
            // must then call Release.
            if (Interlocked.CompareExchange(ref mutex.state, 1, 0) == 0)
            {
                readyBlocks.TryDequeue(out ownershipOfQ);
                return true;
            }
            else
            {
                return false;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Release()
        {
            // Releasing a lock that is not held throws, which catches an unbalanced Release.
            if (Interlocked.Exchange(ref mutex.state, 0) != 1)
                throw new InvalidOperationException(StringResolver.Lookup(-1523490870));
        }

        /// <summary>
        /// Slow path for a value the current block rejected: the block is full, its last repeat
        /// count is 0xFFFF, or the value exceeds 32,767 characters. A non-empty current block is
        /// queued first, so row order is kept.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteExtB(char[] buffer, ParsedValueSpan range)
        {
            bool foundAnySpaceToWriteColumn = false;
            if (0 < currentSegment.GetValueCount())
            {
                // The callback sizes the column's rows on its first block: it runs before the block is queued, while no
                // worker can be writing that column.
                afterWrittenCallback(this, SegmentCount == 0, currentSegment.GetValueCount());
                readyBlocks.Enqueue(currentSegment);
                SegmentCount++;

                foundAnySpaceToWriteColumn = true;
            }

            // A value that fits starts a fresh rented block. That block is sized to hold at least
            // this value.
            if (range.Length <= 32767)
            {
                currentSegment = sharedSpanBuilder.RentBlockWithData(buffer, range);
                return;
            }

            // Values longer than a block are queued as a single string.
            var stringValue = new string(buffer, range.Start, range.Length);
            // A longer value becomes a literal block, which WriteTo adds as one string.
            var currentRetired = new TextBlock(stringValue);

            // The literal block counts as a single value for the sizing callback.
            afterWrittenCallback(this, SegmentCount == 0, 1);
            readyBlocks.Enqueue(currentRetired);
            SegmentCount++;

            // If the old block was queued, a fresh empty block replaces it. Otherwise the current
            // block was empty and stays in use.
            if (foundAnySpaceToWriteColumn)
            {
                currentSegment = sharedSpanBuilder.RentEmptyBlock();
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Append(char[] buffer, ParsedValueSpan range)
        {
            var success = false;

            // A value over 32,767 characters does not fit the 15-bit length, so it always takes
            // the slow path.
            if (range.Length <= 32767)
            {
                if (alwaysMakeQuickInt)
                {
                    success = currentSegment.TryAppendDeduped(buffer, range);
                }
                else
                {
                    success = currentSegment.TryAppendPlain(buffer, range);
                }
            }

            if (false == success)
                WriteExtB(buffer, range);
        }

        /// <summary>
        /// Queues the current block even when it holds no values, in which case WriteTo adds
        /// nothing. No current block remains afterwards, so this is a final step before the workers
        /// finish.
        /// </summary>
        public void FinishCurrent()
        {
            afterWrittenCallback(this, SegmentCount == 0, currentSegment.GetValueCount());
            readyBlocks.Enqueue(currentSegment);
            SegmentCount++;

            currentSegment = null;
        }

        [StructLayout(LayoutKind.Auto, Size = 64)] // padded to prevent false sharing
        internal struct LockCell { public int state; }
    }

    /// <summary>A block of values: each entry is a two-char header (length with flags, repeat count) followed by the characters.
    /// Equal consecutive values only increase the repeat count. A block may instead hold one literal string.</summary>
    private sealed class TextBlock
    {
        /// <summary>
        /// Each entry is a header char, a repeat char, then the value's characters. idxTail is the
        /// first free slot.
        /// </summary>
        char[] dataOld;
        int idxTail;

        /// <summary>Hash of the last stored value.</summary>
        int idxTailSoftLimitNaiveXXX;

        /// <summary>Number of entries stored.</summary>
        int cntSpans;

        /// <summary>
        /// Set only by the literal constructor. When it is non-null, the block holds this one
        /// string and dataOld is empty.
        /// </summary>
        string tombstoneString;

        /// <summary>
        /// Index of the last entry's header, or -1 while the block is empty. Deduplication compares
        /// against this entry.
        /// </summary>
        int idxLastHeader = -1;

        public TextBlock(int mostLikelyDeclaredSideLength)
        {
            // The two extra chars leave room for one entry header next to sideLength characters of
            // data.
            this.dataOld = new char[mostLikelyDeclaredSideLength + 2];
        }

        public TextBlock(string clonedSourceData)
        {
            this.dataOld = Array.Empty<char>();
            tombstoneString = clonedSourceData;
            cntSpans = 1;
        }

        public TextBlock(int mostLikelyDeclaredSideLength, char[] dataSource, ParsedValueSpan knownSizeOfRange)
        {
            // The first value always fits. For example, a side of 4000 and a 5000-char value give
            // an array of 5002.
            int maxSpaceNeeded = mostLikelyDeclaredSideLength > knownSizeOfRange.Length
                ? mostLikelyDeclaredSideLength
                : knownSizeOfRange.Length;

            this.dataOld = new char[maxSpaceNeeded + 2];
            
            TryAppendDeduped(dataSource, knownSizeOfRange);
        }

        public bool IsLiteral() => tombstoneString != null;

        /// <summary>
        /// Room left for another entry's characters after reserving its two header chars. For
        /// example, an array of 4002 with idxTail 100 leaves 3900.
        /// </summary>
        private int LengthOfDictionaryAvailableToInput() => dataOld.Length - idxTail - 2;

        public int GetValueCount() => cntSpans;

        private void ResetState()
        {
            idxTail = 0;
            idxLastHeader = -1;
            idxTailSoftLimitNaiveXXX = 0;
            cntSpans = 0;
            tombstoneString = null;
        }

        public void Reuse(char[] source, ParsedValueSpan sizeOfData)
        {
            // The array is replaced only when the value plus its header reaches the current
            // length. Otherwise the old storage is reused.
            if (sizeOfData.Length + 2 >= dataOld.Length)
                dataOld = new char[sizeOfData.Length + 2];

            ResetState();
            TryAppendDeduped(source, sizeOfData);
        }

        public void ResetWithCapacity(int simulatedSideLength)
        {
            // Two chars are added for the header. An array that is already larger is kept.
            int newSize = simulatedSideLength + 2;
            if (dataOld == null || newSize > dataOld.Length)
                dataOld = new char[newSize];

            ResetState();
        }

        /// <summary>Writes a new entry whose header holds the length and flags.</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void StoreDataKnownCapacity(char[] buffer, int startOffset, ushort header)
        {
            // The repeat count starts at 1. The header keeps bit 15 as a flag and the lower bits
            // as the length.
            idxLastHeader = idxTail;
            dataOld[idxLastHeader + 1] = (char)1;
            dataOld[idxLastHeader] = (char)header;
            idxTail += 2;

            // Just take the lower 15 bits as the length
            int length = header & ~0x8000;

            if (length > 0) Array.Copy(sourceArray: buffer,
                        sourceIndex: startOffset,
                        destinationArray: dataOld,
                        destinationIndex: idxTail,
                        length: length);

            // The next entry starts right after this value, which lets the dedup check find the
            // last value at idxTail minus its length.
            idxTail += length;
            cntSpans++;
        }

        /// <summary>Writes a new entry whose header holds just the length.</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void StoreDataKnownCapacity(char[] buffer, int startOffset, int length)
        {
            // Same layout without a flag. Lengths up to 32,767 leave bit 15 clear.
            idxLastHeader = idxTail;
            dataOld[idxLastHeader + 1] = (char)1;
            dataOld[idxLastHeader] = (char)length;
            idxTail += 2;

            if (length > 0) Array.Copy(sourceArray: buffer,
                        sourceIndex: startOffset,
                        destinationArray: dataOld,
                        destinationIndex: idxTail,
                        length: length);

            idxTail += length;
            cntSpans++;
        }

        /// <summary>Appends the value with its flags, or increments the repeat count when it equals the last value.
        /// Returns false if the block has no room.</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool TryAppendDeduped(char[] sampleStream, ParsedValueSpan range)
        {
            // Hashes the header, flag included, with the first and last two characters. The
            // characters are compared only when this hash matches the stored hash of the last
            // entry.
            int len = range.Length;
            ushort header = range.AsUshortLossy();
            int hash = header;

            // The element at range.Start is referenced before the length is checked, so Start must
            // lie inside the buffer even for an empty value.
            ref char stringStart = ref sampleStream[range.Start];

            if (len == 1)
            {
                // Example: the one-char value "A" with a header of 1 gives a hash of 1 ^ 65 = 64.
                hash ^= stringStart;
            }
            else if (len > 1)
            {
                // The first two characters are mixed into the low bits, and the last two, with the
                // final one weighted by 3, into the high bits.
                hash ^= (stringStart + Unsafe.Add(ref stringStart, 1))
                    ^ ((Unsafe.Add(ref stringStart, len - 2) + Unsafe.Add(ref stringStart, len - 1) * 3) << 16);
            }

            if (idxLastHeader >= 0)
            {
                ref char r = ref dataOld[idxLastHeader];

                // The previous length without its flag bit, so the comparison reads only that
                // entry's characters.
                ushort len2 = (ushort)(r & ~0x8000);
                // A repeat count of 0xFFFF is the largest a char holds. The block then refuses the
                // value, and WriteExtB starts a new block.
                ushort colIsSameIdx = Unsafe.Add(ref r, 1);

                // repeat count is full
                if (colIsSameIdx == 0xFFFF)
                    return false;

                // compare the previous value versus the current.
                if (hash == idxTailSoftLimitNaiveXXX)
                {
                    // Two empty values are equal without reading any characters.
                    bool z = (len2 == 0 && len == 0);

                    // The last value's characters end at idxTail, because nothing is written after
                    // the last entry.
                    if (z || new ReadOnlySpan<char>(dataOld, idxTail - len2, len2)
                            .SequenceEqual(
                                new ReadOnlySpan<char>(sampleStream, range.Start, len)))
                    {
                        // A repeat only bumps the count and stores no characters. For example,
                        // three equal lines become one entry with a count of 3.
                        Unsafe.Add(ref r, 1) = (char)(colIsSameIdx + 1);
                        return true;
                    }
                }
            }

            // The room check comes after the dedup attempt, so a repeat still succeeds in a full
            // block.
            if (LengthOfDictionaryAvailableToInput() < len)
                return false;

            idxTailSoftLimitNaiveXXX = hash;
            StoreDataKnownCapacity(sampleStream, range.Start, header);
            return true;
        }

        /// <summary>Appends the value, or increments the repeat count when it equals the last value.
        /// Returns false if the block has no room.</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool TryAppendPlain(char[] sampleStream, ParsedValueSpan range)
        {
            int len = range.Length;

            // The plain variant seeds the hash with the length alone, without any flag.
            int hash = len;

            ref char stringStart = ref sampleStream[range.Start];

            if (len == 1)
            {
                hash ^= stringStart;
            }
            else if (len > 1)
            {
                hash ^= (stringStart + Unsafe.Add(ref stringStart, 1))
                    ^ ((Unsafe.Add(ref stringStart, len - 2) + Unsafe.Add(ref stringStart, len - 1) * 3) << 16);
            }

            if (idxLastHeader >= 0)
            {
                ref char r = ref dataOld[idxLastHeader];

                // The whole header char is taken as the previous length.
                int len2 = r;
                ushort colIsSameIdx = Unsafe.Add(ref r, 1);

                // repeat count is full
                if (colIsSameIdx == 0xFFFF)
                    return false;

                // compare the previous value versus the current.
                if (hash == idxTailSoftLimitNaiveXXX)
                {
                    bool z = (len2 == 0 && len == 0);

                    if (z || new ReadOnlySpan<char>(dataOld, idxTail - len2, len2)
                            .SequenceEqual(
                                new ReadOnlySpan<char>(sampleStream, range.Start, len)))
                    {
                        Unsafe.Add(ref r, 1) = (char)(colIsSameIdx + 1);
                        return true;
                    }
                }
            }

            if (LengthOfDictionaryAvailableToInput() < len)
                return false;

            idxTailSoftLimitNaiveXXX = hash;
            StoreDataKnownCapacity(sampleStream, range.Start, len);
            return true;
        }

        /// <summary>
        /// Unsigned wrap makes characters below '0' huge: '/' gives 0xFFFFFFFF and fails. One
        /// comparison therefore covers both bounds.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static bool IsDigit(char c) => (uint)(c - '0') <= 9u;

        /// <summary>Adds the values of this block to the column, converting numbers according to the options.</summary>
        public void WriteTo(ProtoColumn column, char decimalSeparator, char thousandSeparator, NumericValuesTreatmentOption treatment)
        {
            // Walks the entries from 0 to idxTail. Each entry adds one value and then repeat - 1
            // copies.
            int pos = 0;

            if (IsLiteral())
            {
                // A literal block is added as one string and never parsed as a number.
                column.Add(tombstoneString);
                return;
            }

            while (pos < idxTail)
            {
                ushort header = dataOld[pos];
                int repeat = dataOld[pos + 1];
                int len = header & ~0x8000;
                // Under MakeDataTypeNumericWhenPossible, a flagged entry stays text without any
                // parse attempt.
                bool keepAsText = treatment == NumericValuesTreatmentOption.MakeDataTypeNumericWhenPossible && (header & 0x8000) != 0;
                pos += 2;

                // An empty entry becomes a missing value and is repeated like any other.
                if (len <= 0)
                {
                    column.AddNothing();
                    if (repeat > 1)
                        column.RepeatLastValue(repeat - 1);
                    continue;
                }

                var value = new ReadOnlySpan<char>(dataOld, pos, len);
                char first = dataOld[pos];

                switch (treatment)
                {
                    case NumericValuesTreatmentOption.ConvertToNumbers:
                    case NumericValuesTreatmentOption.MakeDataTypeNumericWhenPossible:
                        // Skips parsing if the first char cannot start a number (not a digit, '-',
                        // the decimal separator or a space), or if a leading zero is followed by a
                        // digit. For example, "007" stays text, while "0.5" and "0" go to the
                        // parser.
                        if (keepAsText
                            || (!IsDigit(first) && first != '-' && first != decimalSeparator && first != ' ')
                            || (first == '0' && len > 1 && IsDigit(dataOld[pos + 1])))
                        {
                            column.Add(value);
                        }
                        else if (DecimalParser.TryParse(value, decimalSeparator, thousandSeparator, out decimal number))
                        {
                            // Only a value DecimalParser accepts is stored as a number. Anything
                            // else stays text.
                            column.Add(number);
                        }
                        else
                        {
                            column.Add(value);
                        }
                        break;
                    case NumericValuesTreatmentOption.KeepAsText:
                        column.Add(value);
                        break;
                    default:
                        // Any other treatment throws at the first non-empty entry.
                        throw new UnsupportedEnumValueException(treatment);
                }

                // Example: an entry with repeat 4 adds the value once and then RepeatLastValue(3),
                // four rows in total.
                if (repeat > 1)
                    column.RepeatLastValue(repeat - 1);

                pos += len;
            }
        }
    }

    /// <summary>Background worker converting the queued blocks of the columns into column values.</summary>
	private sealed class Worker
	{
        /// <summary>
        /// Set by Finish or Abort from another thread. They are volatile so the Run loop sees the
        /// change.
        /// </summary>
        volatile bool finishRequested;
        volatile bool abortRequested;

		Task executor;

		/// <summary>
		/// Wake sets this event to end a wait early, and Run resets it after finding work. Every
		/// wait also times out, so a missed wake only delays work.
		/// </summary>
		ManualResetEventSlim mainQueuePaddock = new ManualResetEventSlim(false);

        public void Wake()
        {
            mainQueuePaddock?.Set();
        }

        public void Start(CancellationToken cancellationToken,
            SpanDatasetBuilder dataset, bool forDelimitedText, int workerCount)
        {
            if (this.executor != null)
                throw new InvalidOperationException(StringResolver.Lookup(-1523507200));

            // Exceptions from Run, including cancellation, surface from executor.Wait in Finish or
            // Abort.
            this.executor = Task.Factory.StartNew(() => Run(cancellationToken, dataset, forDelimitedText, workerCount), cancellationToken);
        }

        /// <summary>Lets the worker drain the remaining blocks and waits for it.</summary>
        public void Finish()
        {
            if (executor == null)
                return;

            // The flag is set before the event, so the woken Run leaves its loop and performs the
            // final drain.
            finishRequested = true;
            mainQueuePaddock?.Set();
            executor.Wait();
            executor.Dispose();
            executor = null;
            // Disposed only after the task has ended, when Run can no longer wait on it.
            mainQueuePaddock?.Dispose();
        }

        /// <summary>Stops the worker without draining and waits for it.</summary>
        public void Abort()
        {
            if (executor == null)
                return;

            finishRequested = true;
            // With abortRequested set, Run skips its final drain, so any still-queued blocks are
            // not converted.
            abortRequested = true;
            mainQueuePaddock?.Set();
            executor.Wait();
            executor.Dispose();
            executor = null;
            mainQueuePaddock?.Dispose();
        }

        /// <summary>
        /// Polls all columns in passes until finish or abort is requested. Unless aborting, it then
        /// makes one more pass to empty the queues.
        /// </summary>
        private void Run(CancellationToken cancellationToken, SpanDatasetBuilder dataset, bool preallocate, int workerCount)
        {
            if (preallocate)
            {
                // Each worker adds 1 + columns / workers blocks. For example, 10 columns and 2
                // workers give 6 blocks each, 12 in total.
                int count = 1 + dataset.Columns.Length / (workerCount > 0 ? workerCount : 1);
                for (int i = 0; i < count; i++)
                    dataset.SharedSpanBuilder.Preallocate();
            }

            // Waits up to 100 ms for a first wake before polling. This wait throws if the token is
            // cancelled.
            mainQueuePaddock.Wait(100, cancellationToken);

            char decimalSeparator = dataset.settings.DecimalSeparator;
            char thousandSeparator = dataset.settings.ThousandSeparator;
            var settings = dataset.settings;

            uint idleRounds = 0;
            while (!finishRequested && !abortRequested)
            {
                // Columns is reread on each pass, so columns added by AddColumns are included.
                var columns = dataset.Columns;
                // Counts passes since work was last found. Draining any column resets it to 0.
                idleRounds++;

                for (int i = 0; i < columns.Length; i++)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    var column = columns[i];
                    // A column locked by another worker is skipped on this pass.
                    if (column.TryAcquireWithBlock(out var block))
                    {
                        if (block != null)
                        {
                            // Drains every queued block of the column while holding its lock,
                            // which keeps that column's values in row order.
                            do
                            {
                                if (cancellationToken.IsCancellationRequested)
                                {
                                    // The lock is released before throwing, so the column is not
                                    // left held.
                                    column.Release();
                                    cancellationToken.ThrowIfCancellationRequested();
                                }

                                block.WriteTo(column.Data, decimalSeparator, thousandSeparator, settings.NumericValuesTreatment);
                                // Returned to the pool so the producer can rent it again.
                                dataset.SharedSpanBuilder.ReturnBlock(block);
                            } while (column.readyBlocks.TryDequeue(out block));

                            idleRounds = 0;
                            // Cleared once work is found, so the next idle pass waits instead of
                            // returning at once on an old signal.
                            mainQueuePaddock.Reset();
                        }

                        column.Release();
                    }
                }

                // After a pass with no work, waits 1 ms or until woken.
                if (idleRounds > 0)
                    mainQueuePaddock.Wait(1, cancellationToken);
            }

            // Final drain after a finish request. It takes each column's lock with a single
            // attempt and converts whatever is still queued.
            if (!abortRequested)
            {
                var columns = dataset.Columns;
                for (int i = 0; i < columns.Length; i++)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    if (columns[i].TryAcquire())
                    {
                        var column = columns[i];
                        while (column.readyBlocks.TryDequeue(out var block))
                        {
                            block.WriteTo(column.Data, decimalSeparator, thousandSeparator, settings.NumericValuesTreatment);
                        }

                        columns[i].Release();
                    }
                }
            }
        }
    }
}
