using System;
using System.Collections.Generic;

namespace Morph.CSContracts.Entities.Transformations
{
    /// <summary>
    /// Compares two rules if they are the same
    /// </summary>
    public class RuleComparer : IEqualityComparer<Rule>
    {
        /// <summary>
        /// Compares two rules to determine if they are the same.
        /// </summary>
        /// <param name="x">First rule.</param>
        /// <param name="y">Second rule.</param>
        /// <returns>Returns true if rules are the same.</returns>
        public bool Equals(Rule x, Rule y)
        {
            // Two nulls count as not equal. Then must be non-null for both rules, otherwise the
            // comparison throws.
            return x != null
                && y != null
                && x.If == y.If
                && x.Then.Value == y.Then.Value
                && x.Then.Type == y.Then.Type;
        }

        /// <summary>
        /// Returns the hash code for rule.
        /// </summary>
        /// <param name="obj">Rule.</param>
        /// <returns>Hash code.</returns>
        public int GetHashCode(Rule obj)
        {
            // A null rule or a null Then hashes to 0, which keeps this method from throwing where
            // Equals could.
            if (obj == null || obj.Then == null)
            {
                return 0;
            }
            // Uses the same three fields as Equals, so equal rules hash equally.
            return Tuple.Create(obj.If, obj.Then.Value, obj.Then.Type).GetHashCode();
        }
    }
}
