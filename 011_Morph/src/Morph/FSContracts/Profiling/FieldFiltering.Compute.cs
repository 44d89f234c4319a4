using System.Collections.Generic;
using System.Threading;

namespace Morph.FSContracts.Profiling
{
    public static partial class FieldFiltering
    {
        /// <summary>
        /// The vocabulary indices whose cell contains the filter, ignoring case: those of vector
        /// in its order, or (vector null) the indices from 0 to below size.
        /// </summary>
        internal static int[] ComputeFilterVector(CancellationToken token, string filter, IFacetVocabularyProxy fld, string filterLowered, int size, int[] vector)
        {
            var result = new List<int>();
            int count = vector != null ? vector.Length : size;
            for (int i = 0; i < count; i++)
            {
                int index = vector != null ? vector[i] : i;
                if (MatchesLoweredFilter(token, fld, filterLowered, index))
                {
                    result.Add(index);
                }
            }
            return result.ToArray();
        }
    }
}
