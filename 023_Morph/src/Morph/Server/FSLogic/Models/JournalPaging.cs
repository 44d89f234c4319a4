using System;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// The order of the journal records by their id: newest first (Descending) or oldest first.
    /// </summary>
    public enum JournalSortOrder
    {
        Ascending = 0,
        Descending = 1
    }

    /// <summary>
    /// Where a journal page continues: the records whose id is less than (LT) or greater than (GT)
    /// the id of the token.
    /// </summary>
    [Serializable]
    public abstract class JournalContinuationToken
    {
        public static class Tags
        {
            public const int LT = 0;
            public const int GT = 1;
        }

        private JournalContinuationToken(ulong item)
        {
            Item = item;
        }

        public ulong Item { get; }

        public abstract int Tag { get; }

        public bool IsLT => Tag == Tags.LT;

        public bool IsGT => Tag == Tags.GT;

        public static JournalContinuationToken NewLT(ulong item) => new LT(item);

        public static JournalContinuationToken NewGT(ulong item) => new GT(item);

        public sealed class LT : JournalContinuationToken
        {
            internal LT(ulong item) : base(item) { }

            public override int Tag => Tags.LT;
        }

        public sealed class GT : JournalContinuationToken
        {
            internal GT(ulong item) : base(item) { }

            public override int Tag => Tags.GT;
        }
    }

    /// <summary>
    /// One page of a journal query: the order, how many records to read, and where the page
    /// continues (None for the first page).
    /// </summary>
    [Serializable]
    public sealed class JournalPaging
    {
        public JournalPaging(JournalSortOrder sortOrder, ushort itemsCount, FSharpOption<JournalContinuationToken> continuationToken)
        {
            SortOrder = sortOrder;
            ItemsCount = itemsCount;
            ContinuationToken = continuationToken;
        }

        public JournalSortOrder SortOrder { get; }

        public ushort ItemsCount { get; }

        public FSharpOption<JournalContinuationToken> ContinuationToken { get; }
    }
}
