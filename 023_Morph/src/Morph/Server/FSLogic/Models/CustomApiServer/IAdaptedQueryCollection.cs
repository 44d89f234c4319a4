using System.Collections.Generic;

using Microsoft.Extensions.Primitives;

namespace Morph.Server.FSLogic.Models.CustomApiServer
{
    /// <summary>
    /// Adapts the query collection for use within the application
    /// </summary>
    public interface IAdaptedQueryCollection
    {
        /// <summary>
        /// Each key may map to several values, e.g. ?a=1&amp;a=2 gives a two values.
        /// </summary>
        IReadOnlyDictionary<string, StringValues> GetDictionary();

        bool TryRemove(string name, out StringValues value);

        bool ContainsKey(string name);
    }
}
