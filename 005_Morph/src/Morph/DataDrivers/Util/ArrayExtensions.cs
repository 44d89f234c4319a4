using System;
using System.Collections.Generic;

namespace Morph.DataDrivers.Util
{
    public static class ArrayExtensions
    {
        /// <summary>
        /// The first value that stands a second time in the array (compared as written, case
        /// included), or null when every value is unique.
        /// </summary>
        public static string FindFirstDuplicate(this string[] values)
        {
            var seen = new HashSet<string>(StringComparer.Ordinal);
            foreach (var value in values)
            {
                if (!seen.Add(value))
                {
                    return value;
                }
            }
            return null;
        }
    }
}
