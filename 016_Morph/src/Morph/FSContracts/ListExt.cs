using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;

namespace Morph.FSContracts
{
    /// <summary>
    /// List helpers beside FSharp.Core's List module.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    public static class ListExt
    {
        /// <summary>
        /// The list's items in reverse order, as an array: the last item first. A list built by
        /// consing in visiting order thus comes back in that order.
        /// </summary>
        public static T[] toRevArray<T>(FSharpList<T> list)
        {
            T[] result = new T[list.Length];
            int i = result.Length - 1;
            for (FSharpList<T> current = list; !current.IsEmpty; current = current.Tail)
            {
                result[i] = current.Head;
                i--;
            }
            return result;
        }
    }
}
