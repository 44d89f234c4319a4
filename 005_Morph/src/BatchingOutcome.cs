/*
 * Packages the result of a batching step as one of three kinds: Batched, built by Create from a
 * count and entries; Fallback, which carries a fallback context and no entries; or None, the
 * shared empty result. Instances are immutable. The nested BatchingEntry pairs a label with a
 * marked flag, which is set only when the entry is built from text.
 */
using System.Collections.Generic;
using System.Linq;
using Morph.DataDrivers.Integrators;

internal sealed class BatchingOutcome
{
    private readonly int count;
    private readonly ICollection<BatchingEntry> items;
    private readonly BatchingKind kind;
    private readonly BatchingFallbackContext fallbackContext;

    /// <summary>
    /// A null fallback context is replaced with BatchingFallbackContext.None, so GetFallbackContext
    /// does not return null.
    /// </summary>
    private BatchingOutcome(int count, BatchingEntry[] items, BatchingKind kind, BatchingFallbackContext? fallbackContext = null)
    {
        this.count = count;
        this.items = items;
        this.kind = kind;
        this.fallbackContext = fallbackContext ?? BatchingFallbackContext.None;
    }

    /// <summary>
    /// Every Empty call returns this one instance; like fallback outcomes, it holds a count of 0
    /// and null items.
    /// </summary>
    private static readonly BatchingOutcome empty = new BatchingOutcome(0, null, BatchingKind.None, null);

    public int GetCount()
    {
        return count;
    }

    public ICollection<BatchingEntry> GetItems()
    {
        return items;
    }

    public BatchingKind GetKind()
    {
        return kind;
    }

    public BatchingFallbackContext GetFallbackContext()
    {
        return fallbackContext;
    }

    public static BatchingOutcome ForFallback(BatchingFallbackContext fallbackContext)
    {
        return new BatchingOutcome(0, null, BatchingKind.Fallback, fallbackContext);
    }

    public static BatchingOutcome Empty()
    {
        return empty;
    }

    public static BatchingOutcome Create(int count, IEnumerable<BatchingEntry> entries)
    {
        // ToArray copies the sequence once, so a lazy source such as CreateRange(3) yields three
        // fixed entries; a null source gives an empty array. The count is stored as passed and is
        // not checked against the array length.
        var entryArray = entries?.ToArray() ?? new BatchingEntry[0];
        return new BatchingOutcome(count, entryArray, BatchingKind.Batched, null);
    }

    public sealed class BatchingEntry
    {
        private readonly bool isMarked;
        private readonly string label;

        private BatchingEntry(string label, bool isMarked)
        {
            this.label = label;
            this.isMarked = isMarked;
        }

        public static BatchingEntry CreateDefault()
        {
            return new BatchingEntry("default", false);
        }

        public static IEnumerable<BatchingEntry> CreateRange(int count)
        {
            return Enumerable.Range(0, count).Select(_ => CreateDefault());
        }

        public static BatchingEntry FromText(string text)
        {
            return new BatchingEntry(text, true);
        }

        public bool IsMarked()
        {
            return isMarked;
        }

        public string GetLabel()
        {
            return label;
        }
    }

    public enum BatchingKind
    {
        Batched = 0,
        Fallback = 1,
        None = 2
    }
}
