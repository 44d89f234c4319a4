using System;
using System.Threading;
using System.Threading.Tasks;
using Morph.FSContracts;

namespace Morph.CSContracts.Facets;

public abstract class ListBasedFacetView : FacetViewBase
{
    public abstract int UnfilteredLength { get; }
    public abstract int Length { get; }

    public abstract BasicFacetState FetchState();

    public abstract FacetViewLine GetLine(int idx);

    /// <summary>
    /// Makes the ordering of the filtered values before lines are read from it; a view that lists
    /// its values on first read makes the list here.
    /// </summary>
    protected virtual void __ensure_initialized()
    {
    }

    /// <summary>
    /// Returns a new array with at most <paramref name="count"/> lines of the facet-view.
    /// The starting index is an index into the ordering of the filtered values.
    /// </summary>
    public FacetViewLine[] GetLineRange(int startInclusive, int count)
    {
        __ensure_initialized();
        
        if (startInclusive < 0 ||
            startInclusive >= Length)
        {
            return [ ];
        }

        // Clamps the end to the filtered length, so a count running past the end yields a shorter
        // array rather than an error.
        var stopInclusive = Math.Min(Length, startInclusive + count);
        // A zero or negative count lands here and returns an empty array.
        if (stopInclusive - startInclusive <= 0)
        {
            return [ ];
        }
        
        // The array is sized exactly to the clamped range, so FillLineBuffer fills every slot.
        var newBuffer = new FacetViewLine[stopInclusive - startInclusive];
        FillLineBuffer(startInclusive, newBuffer);

        return newBuffer;
    }

    /// <summary>
    /// Copies the lines for the visible part of the facet-view into the buffer.
    /// The starting index is an index into the ordering of the filtered values.
    /// Returns the number of elements copied to <paramref name="buffer"/>.
    /// </summary>
    public int FillLineBuffer(int startInclusive, FacetViewLine[] buffer)
    {
        __ensure_initialized();
        
        // A start past the end is not rejected here; the computed count then goes negative, the
        // loop does not run and that negative count is returned.
        if (startInclusive < 0 ||
            buffer.Length == 0)
        {
            return 0;
        }

        // Example: with 10 filtered values, start 8 and a buffer of 5, stop is 10 and 2 lines are
        // copied; the rest of the buffer is left as it was.
        var stopInclusive = Math.Min(Length, startInclusive + buffer.Length);
        var cnt = (stopInclusive - startInclusive);
        for (var i = 0; i < cnt; ++i)
        {
            // Indices passed to GetLine are positions in the filtered ordering.
            buffer[i] = GetLine(startInclusive + i);
        }
        return cnt;
    }
    
    public abstract void Select(SelectOperation op);
    public abstract Task Sort(FilterSortColumn sortMode, SortOrderWithNone order, CancellationToken token = default);
    public abstract Cell[] GetAllSelectedCells();
    public abstract Cell[] GetAppliedSelectedCells();
}
