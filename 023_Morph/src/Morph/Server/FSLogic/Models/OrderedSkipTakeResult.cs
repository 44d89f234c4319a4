using System;
using System.Collections.Generic;

namespace Morph.Server.FSLogic.Models
{
    /// <summary>
    /// A page read with an <see cref="OrderedSkipTakePaging{TOrderByField}"/>: its items, and whether rows past
    /// the page were left.
    /// </summary>
    [Serializable]
    public sealed class OrderedSkipTakeResult<T>
    {
        public OrderedSkipTakeResult(IReadOnlyList<T> items, bool hasMore)
        {
            this.Items = items;
            this.HasMore = hasMore;
        }

        public IReadOnlyList<T> Items { get; }

        public bool HasMore { get; }
    }
}
