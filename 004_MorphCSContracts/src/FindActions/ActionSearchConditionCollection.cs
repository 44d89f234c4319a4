using System.Collections.Generic;

namespace Morph.CSContracts.FindActions
{
    /// <summary>
    /// The conditions of one search; an action is found when it meets them.
    /// </summary>
    public class ActionSearchConditionCollection : List<ActionSearchConditionBase>
    {
        public ActionSearchConditionCollection()
        {
        }

        /// <summary>
        /// A new collection of copies of the conditions, so editing one search leaves the other as it is.
        /// </summary>
        public ActionSearchConditionCollection Clone()
        {
            ActionSearchConditionCollection copy = new ActionSearchConditionCollection();
            foreach (ActionSearchConditionBase condition in this)
            {
                copy.Add(condition.Clone());
            }
            return copy;
        }
    }
}
