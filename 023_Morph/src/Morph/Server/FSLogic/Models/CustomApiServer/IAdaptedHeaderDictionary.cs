/*
 * Declares a header map whose values are StringValues, a type that holds zero, one or several
 * strings. It offers lookups, set, try-remove and a read-only dictionary view.
 */
using System.Collections.Generic;

using Microsoft.Extensions.Primitives;

namespace Morph.Server.FSLogic.Models.CustomApiServer
{
    /// <summary>
    /// Adapts HTTP header dictionary to fit into Morph abstraction
    /// </summary>
    public interface IAdaptedHeaderDictionary
    {
        IReadOnlyDictionary<string, StringValues> GetDictionary();

        StringValues UserAgent { get; }

        bool TryRemove(string name, out StringValues value);

        bool Set(string name, StringValues value);

        bool ContainsKey(string name);

        bool TryGetValue(string name, out StringValues value);

        StringValues GetValueOrEmptyString(string name);
    }
}
