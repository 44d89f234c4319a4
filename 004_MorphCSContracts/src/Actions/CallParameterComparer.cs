/*
 * Treats two call parameters as equal when their names match exactly and their values are equal.
 */
using System;
using System.Collections.Generic;


namespace Morph.CSContracts.Actions
{
    /// <summary>
    /// Compares 2 CallParameter instances based on their name and value.
    /// </summary>
    public class CallParameterComparer : IEqualityComparer<CallParameterBase>
    {
        public CallParameterComparer()
        {
        }

        public bool Equals(CallParameterBase x, CallParameterBase y)
        {
            // A null on either side, even both null, gives false, and names compare
            // case-sensitively.
            return x != null && y != null && x.ParameterName == y.ParameterName && x.Value.Equals(y.Value);
        }

        public int GetHashCode(CallParameterBase obj)
        {
            // The hash uses the name only, and a null object or null name gives 0.
            return obj?.ParameterName?.GetHashCode() ?? 0;
        }
    }
}
