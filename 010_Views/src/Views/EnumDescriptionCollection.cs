/*
 * Shows one check item per enum value, labelled with its description and checked when the given
 * collection holds that value. It also turns the checked descriptions back into a typed
 * collection.
 */
namespace Views
{
    using System;
    using System.Linq;
    using Morph.CSContracts;
    using Morph.CSContracts.Util;

    /// <summary>
    /// Check list whose items are the descriptions of an enum's values.
    /// </summary>
    internal sealed class EnumDescriptionCollection : CheckListPanel
    {
        public EnumDescriptionCollection()
        {
        }

        public void SetCheckedItems<T, TCollection>(TCollection items, T[] excluded) where TCollection : EnumCollection<T>
        {
            this.ClearItems();

            // The list is cleared before this check, so a non-enum T leaves the list empty as well
            // as throwing.
            if (!typeof(T).IsEnum)
            {
                throw new Exception(ResourceStrings.Lookup(1419660633));
            }

            foreach (T value in Enum.GetValues(typeof(T)))
            {
                // A null or empty excluded array excludes nothing.
                var isExcluded = !CollectionUtil.IsListNullOrEmpty(excluded) && excluded.Contains(value);

                if (!isExcluded)
                {
                    this.AddItem(EnumUtil.GetEnumDescription(value), items.Contains(value), null, null);
                }
            }
        }

        public TCollection FromDescriptions<T, TCollection>() where TCollection : EnumCollection<T>, new()
        {
            var result = new TCollection();

            foreach (string description in this.GetCheckedTags())
            {
                // The result keeps the order in which GetCheckedTags returns the descriptions.
                result.Add((T)EnumUtil.GetEnumFromDescription(description, typeof(T)));
            }

            return result;
        }
    }
}
