using System;
using System.Collections.Generic;
using System.Linq;

namespace Morph.Server.FSLogic.Models.FsTypes
{
    /// <summary>
    /// The F# pipe and Seq.map as the server models call them: x.Apply(f) is f x, items.Map(f)
    /// maps each item.
    /// </summary>
    public static class FsPipe
    {
        public static TResult Apply<T, TResult>(this T value, Func<T, TResult> func) => func(value);

        public static T Apply<T>(this T value, Action<T> action)
        {
            action(value);
            return value;
        }

        public static IEnumerable<TResult> Map<T, TResult>(this IEnumerable<T> items, Func<T, TResult> func) => items.Select(func);
    }
}
