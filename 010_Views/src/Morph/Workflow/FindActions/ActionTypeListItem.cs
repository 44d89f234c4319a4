/*
 * Holds an action type's display name, type name and category for a list; the one-argument
 * constructor leaves the name and category empty.
 */
namespace Morph.Workflow.FindActions
{
    internal class ActionTypeListItem
    {
        public string DisplayName { get; set; } = string.Empty;
        public string TypeName { get; set; } = string.Empty;
        public string Category { get; set; } = string.Empty;

        public ActionTypeListItem(string typeName)
        {
            TypeName = typeName;
        }

        public ActionTypeListItem(string displayName, string typeName, string category)
        {
            DisplayName = displayName;
            TypeName = typeName;
            Category = category;
        }

        /// <summary>
        /// Items match on type name alone, ignoring display name and category; this overload does
        /// not override object.Equals.
        /// </summary>
        public bool Equals(ActionTypeListItem? other)
        {
            if (other == null) return false;
            return TypeName == other.TypeName;
        }
    }
}
