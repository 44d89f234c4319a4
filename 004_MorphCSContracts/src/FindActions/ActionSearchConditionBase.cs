using System;

namespace Morph.CSContracts.FindActions
{
    /// <summary>
    /// One condition of a Find Actions search. The concrete condition classes stand beside this one
    /// in this namespace; Create makes one from its class name, as the condition list of the
    /// search window gives it.
    /// </summary>
    public abstract class ActionSearchConditionBase
    {
        public bool IsNegated { get; set; }

        /// <summary>
        /// Whether the condition's row is selected in the find window (its row mirrors its selection here); no
        /// setting of the search, so two searches that differ only in it are equal.
        /// </summary>
        public bool IsSelected { get; set; }

        /// <summary>
        /// The condition as its row and the recent searches list name it: its class name in words ("Is of type").
        /// </summary>
        public string Name
        {
            get
            {
                string name = GetType().Name;
                const string prefix = "ActionSearchCondition";
                if (name.StartsWith(prefix, StringComparison.Ordinal))
                    name = name.Substring(prefix.Length);
                string words = System.Text.RegularExpressions.Regex.Replace(name, "(?<=[a-z])(?=[A-Z])", " ");
                return words.Length > 1 ? words[0] + words.Substring(1).ToLowerInvariant() : words;
            }
        }

        /// <summary>
        /// A new condition of the class of that name in this namespace, or null for an unknown name.
        /// </summary>
        public static ActionSearchConditionBase Create(string typeName)
        {
            Type type = typeof(ActionSearchConditionBase).Assembly.GetType(typeof(ActionSearchConditionBase).Namespace + "." + typeName);
            if (type == null || type.IsAbstract || !typeof(ActionSearchConditionBase).IsAssignableFrom(type))
            {
                return null;
            }
            return (ActionSearchConditionBase)Activator.CreateInstance(type);
        }

        /// <summary>
        /// A copy of the condition; its settings are values, so the copy is independent.
        /// </summary>
        public virtual ActionSearchConditionBase Clone()
        {
            return (ActionSearchConditionBase)this.MemberwiseClone();
        }
    }
}
