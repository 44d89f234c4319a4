using System;
using Microsoft.FSharp.Core;

namespace Morph.FSContracts
{
    /// <summary>One bar of a histogram: the rows whose number lies in [Lower, Upper).</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class HistogramBin
    {
        public HistogramBin(decimal lower, decimal upper, int count)
        {
            Lower = lower;
            Upper = upper;
            Count = count;
        }

        public decimal Lower { get; }

        public decimal Upper { get; }

        public int Count { get; }
    }

    /// <summary>The bins of a number column's histogram, lowest first.</summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.RecordType)]
    public sealed class Histogram
    {
        public Histogram(HistogramBin[] bins)
        {
            Bins = bins;
        }

        public HistogramBin[] Bins { get; }
    }

    /// <summary>
    /// A suggestion kept on a column (what to do with its values); the concrete kinds derive from
    /// it.
    /// </summary>
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public abstract class SuggestionBase
    {
        /// <summary>Checks the column's values (the desktop's suggestion runner calls it on every kind).</summary>
        public abstract void Run(System.Threading.CancellationToken cancellationToken);

        /// <summary>Whether the last Run found values with the issue (only those suggestions are kept).</summary>
        public abstract bool FoundIssues { get; }
    }
}
