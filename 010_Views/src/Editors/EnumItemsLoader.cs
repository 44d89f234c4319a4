/*
 * Shows every value of an enum type as a checkbox item, checked when the given collection contains
 * it, and later turns the checked items back into a new collection of the same type. Both
 * directions use Enum.GetValues order, so item index i always stands for the i-th enum value.
 */
namespace Editors
{
    using System;
    using System.Linq;
    using Morph.CSContracts;
    using Morph.CSContracts.Util;

    internal sealed class EnumItemsLoader : CheckBoxListControl
    {
        public void LoadEnumItems<T, TCollection>(TCollection items) where TCollection : EnumCollection<T>
        {
            // Items are cleared before the enum check, so the list is left empty even when the
            // check below throws.
            this.ClearItems();

            if (!typeof(T).IsEnum)
            {
                throw new Exception(ResourceStrings.Get(-272425217));
            }

            foreach (T value in Enum.GetValues(typeof(T)))
            {
                // Each item is labelled with the value's enum description and added in
                // Enum.GetValues order, which CreateEnumCollection depends on.
                this.AddItem(EnumUtil.GetEnumDescription(value), items.Contains(value), null, null);
            }
        }

        public TCollection CreateEnumCollection<T, TCollection>() where TCollection : EnumCollection<T>, new()
        {
            // Checked indexes are mapped through Enum.GetValues order, matching LoadEnumItems.
            // TCollection needs a constructor that takes an IEnumerable of T.
            T[] values = (T[])Enum.GetValues(typeof(T));
            // The checked indexes are mapped to enum values and passed as the single constructor
            // argument. For example, with values A, B, C and items 0 and 2 checked, the collection
            // gets A and C.
            return (TCollection)Activator.CreateInstance(
                typeof(TCollection),
                new object[] { this.GetCheckedIndexes().Cast<int>().Select(i => values[i]) });
        }
    }
}
