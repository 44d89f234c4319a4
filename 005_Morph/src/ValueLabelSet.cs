/*
 * Holds a label map keyed by byte arrays, kept by reference as given, plus an index list that
 * starts empty and is handed out for callers to fill.
 */
using System.Collections.Generic;

internal sealed class ValueLabelSet
{
    public ValueLabelSet(IDictionary<byte[], string> d)
    {
        this.TransferTable(d);
    }

    private IDictionary<byte[], string> table;

    private readonly IList<int> badWarnings = new List<int>();

    public IDictionary<byte[], string> GetLabelMap()
    {
        return this.table;
    }

    private void TransferTable(IDictionary<byte[], string> table)
    {
        this.table = table;
    }

    public IList<int> GetIndexes()
    {
        return this.badWarnings;
    }
}
