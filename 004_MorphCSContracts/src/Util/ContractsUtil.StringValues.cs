using System;
using System.Collections.Generic;
using System.Linq;

namespace Morph.CSContracts.Util
{
    public static partial class ContractsUtil
    {
        /// <summary>
        /// Whether the value stands in the list (exactly, or ignoring case); false for a null list.
        /// </summary>
        public static bool StringValueExists(string value, IEnumerable<string> values, bool ignoreCase)
        {
            if (values == null)
            {
                return false;
            }
            var comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            return values.Any(v => string.Equals(v, value, comparison));
        }
    }
}
