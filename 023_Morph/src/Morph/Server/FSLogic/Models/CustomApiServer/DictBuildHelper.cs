/*
 * Builds a dictionary from key/value tuples.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Morph.Server.FSLogic.Models.CustomApiServer;

internal static class DictBuildHelper
{
    internal static Dictionary<string, T> d<T>(IEnumerable<Tuple<string, T>> xs) =>
        xs.Aggregate(
            new Dictionary<string, T>(),
            (acc, x) =>
            {
                // Add throws on a duplicate key, so repeated keys fail rather than overwrite.
                acc.Add(x.Item1, x.Item2);

                return acc;
            });
}
