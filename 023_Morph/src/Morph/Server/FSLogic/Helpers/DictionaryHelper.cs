using System.Collections.Generic;
using Microsoft.FSharp.Core;

namespace Morph.Server.FSLogic.Helpers
{
    /// <summary>
    /// Dictionary lookups as F# options.
    /// </summary>
    public static class DictionaryHelper
    {
        /// <summary>The value under the key, None when the key is missing.</summary>
        public static FSharpOption<TValue> TryGetValueOption<TKey, TValue>(this IReadOnlyDictionary<TKey, TValue> dictionary, TKey key)
            => dictionary.TryGetValue(key, out var value) ? FSharpOption<TValue>.Some(value) : FSharpOption<TValue>.None;
    }
}
