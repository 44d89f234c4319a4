/*
 * Holds one page of items together with the tokens for fetching the neighbouring pages; all three
 * values are set once in the constructor and cannot change afterwards.
 */
using System.Collections.Generic;

namespace Morph.Server.WebConsole.Helper
{
    public sealed class NavigableResult<T> 
    {
        public List<T> Values { get; }
        public string PreviousPageContinuationToken { get; }
        public string NextPageContinuationToken { get; }

        public NavigableResult(List<T> values, string previousPageContinuationToken,
            string nextPageContinuationToken)
        {
            Values = values;
            PreviousPageContinuationToken = previousPageContinuationToken;
            NextPageContinuationToken = nextPageContinuationToken;
        }
    }
}
