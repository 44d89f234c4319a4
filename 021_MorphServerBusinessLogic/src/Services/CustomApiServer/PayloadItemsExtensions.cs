using System.Collections.Generic;
using Microsoft.FSharp.Core;

namespace Morph.Server.BusinessLogic.Services.CustomApiServer
{
    /// <summary>
    /// The option lookup the custom API server makes on the items of a workflow record (an IDictionary,
    /// which the 023 DictionaryHelper lookup on IReadOnlyDictionary does not take).
    /// </summary>
    public static class PayloadItemsExtensions
    {
        public static FSharpOption<TValue> TryGetValueOption<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            return dictionary.TryGetValue(key, out var value) ? FSharpOption<TValue>.Some(value) : FSharpOption<TValue>.None;
        }
    }
}
