using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Morph.CSContracts.FindActions
{
    /// <summary>
    /// One search of the Find Actions window, kept in the recent searches list: its conditions. Two searches are equal
    /// when they hold conditions of the same classes, in the same order, with the same settings.
    /// </summary>
    public class ActionSearch
    {
        public ActionSearch(ActionSearchConditionCollection conditions)
        {
            Conditions = conditions ?? new ActionSearchConditionCollection();
        }

        public ActionSearchConditionCollection Conditions { get; }

        public bool IsEqualTo(ActionSearch other)
        {
            return other != null
                   && other.Conditions.Count == Conditions.Count
                   && Conditions.Zip(other.Conditions, AreEqual).All(b => b);
        }

        private static bool AreEqual(ActionSearchConditionBase a, ActionSearchConditionBase b)
        {
            if (a.GetType() != b.GetType())
                return false;
            return a.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0 && p.Name != nameof(ActionSearchConditionBase.IsSelected))
                .All(p => Equals(p.GetValue(a), p.GetValue(b)));
        }

        /// <summary>The search as the find window names it in its messages (ToString).</summary>
        public string DisplayName => ToString();

        /// <summary>
        /// The conditions as the recent searches list shows them: each by its class name in words ("Is of type"),
        /// "not" before a negated one.
        /// </summary>
        public override string ToString()
        {
            return string.Join("; ", Conditions.Select(c => c.IsNegated ? "not " + c.Name.ToLowerInvariant() : c.Name));
        }
    }

    /// <summary>
    /// The recent searches, newest first.
    /// </summary>
    public class ActionSearchCollection : List<ActionSearch>
    {
        /// <summary>
        /// The search in the list equal to the given one, or null.
        /// </summary>
        public ActionSearch FindEqual(ActionSearch item) => this.FirstOrDefault(b => b.IsEqualTo(item));
    }
}
