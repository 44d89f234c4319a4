using System;
using System.Collections.Generic;
using System.Linq;

namespace Morph.CSContracts.Util
{
    public static partial class ContractsUtil
    {
        /// <summary>
        /// A name that none of the given names has: the name itself when it is free, else the name followed by the
        /// first free number from 2 ("Table", "Table 2", "Table 3" ...). With lowercase the names are compared
        /// ignoring case, else case-sensitively.
        /// </summary>
        public static string GetUniqueName(string name, IEnumerable<string> names, bool lowercase)
        {
            name ??= string.Empty;
            var taken = new HashSet<string>(names ?? Enumerable.Empty<string>(),
                lowercase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal);
            if (!taken.Contains(name))
            {
                return name;
            }

            int number = 2;
            while (taken.Contains(name + " " + number))
            {
                number++;
            }
            return name + " " + number;
        }
    }
}
