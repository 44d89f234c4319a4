using System;
using System.Collections.Generic;
using System.Linq;
using Morph.Server.FSLogic.Interfaces;

namespace Morph.Server.BusinessLogic.Services.ComputationServices
{
    /// <summary>
    /// Groups message handlers by the message types they know: each handler is listed under every type of its
    /// KnownMessageTypes, in the order the handlers were given.
    /// </summary>
    public static class ServicesResolveHelper<T> where T : IHasKnowMessageTypes
    {
        public static IDictionary<Type, T[]> ResolveAll(IEnumerable<T> handlers)
        {
            return (handlers ?? Enumerable.Empty<T>())
                .SelectMany(h => h.KnownMessageTypes.Select(t => (Handler: h, Type: t)))
                .GroupBy(x => x.Type)
                .ToDictionary(g => g.Key, g => g.Select(x => x.Handler).ToArray());
        }
    }
}
