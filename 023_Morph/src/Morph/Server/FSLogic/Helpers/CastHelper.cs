/*
 * Lazily yields only the items assignable to T, skipping nulls and mismatches instead of throwing;
 * nothing is read until the result is iterated.
 */
using System.Collections;
using System.Collections.Generic;

namespace Morph.Server.FSLogic.Helpers
{
    public static class CastHelper
    {
        // see: https://stackoverflow.com/questions/53760318/how-to-make-ienumerable-t-cast-behave-like-itry-cast-instead
        public static IEnumerable<T> ofType1<T>(System.Collections.IEnumerable items)
        {
            var resultType = typeof(T);
            var enumerator = items.GetEnumerator();
            while (enumerator.MoveNext())
            {
                object obj = enumerator.Current;
                // Nulls are dropped even for reference T, since GetType cannot run on null.
                if (obj != null)
                {
                    // Derived types and interface implementations pass, e.g. strings when T is
                    // object.
                    if (resultType.IsAssignableFrom(obj.GetType()))
                    {
                        yield return (T)obj;
                    }
                }
            }
        }
    }
}
