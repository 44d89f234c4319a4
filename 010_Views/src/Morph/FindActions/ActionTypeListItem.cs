/*
 * Holds the display name, type name and category of one action type for a list; the one-argument
 * constructor leaves name and category empty.
 */
namespace Morph.FindActions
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
        /// Two items match when their type names are equal, whatever their display name or
        /// category; null never matches.
        /// </summary>
        public bool Equals(ActionTypeListItem? other)
        {
            if (other == null)
                return false;

            return TypeName == other.TypeName;          
        }
    }
}
