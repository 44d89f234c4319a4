/*
 * Fills a check list with the descriptions of an enum type's values, checking those that are
 * already in a given EnumCollection. It then reads the checked entries back into a new collection
 * by turning each description back into its enum value. The two Add methods are mirror filters
 * over valuesToHide: one leaves those values out, the other keeps only them. A null or empty array
 * shows every value in both cases.
 */
using Morph.CSContracts;
using Morph.CSContracts.Util;
using System;
using System.Linq;

namespace Views
{
    internal sealed class EnumSelectorEditor : CheckListControl
    {
        public EnumSelectorEditor()
        {
            ApplySelectionStyle(false);
        }

        /// <summary>
        /// Example: with values A, B and C and valuesToHide [B], the list shows A and C. Each is
        /// checked only if eventHandlers contains it.
        /// </summary>
        public void AddUnselectedEnumValues<T, TCollection>(TCollection eventHandlers, T[] valuesToHide) where TCollection : EnumCollection<T>
        {
            if (typeof(T).IsEnum == false)
                throw new Exception("EnumCollectionProvider<T, TCollection> needs to get enum-typed T");
            this.Clear();
            foreach (T enumerationValue in Enum.GetValues(typeof(T)))
            {
                if (!valuesToHide.IsListNullOrEmpty() && valuesToHide.Contains(enumerationValue))
                {
                    continue;
                }
                this.AddItem(((Enum)(object)enumerationValue).GetEnumDescription(), eventHandlers.Contains(enumerationValue), null, null);
            }
        }

        /// <summary>
        /// The filter is the inverse of AddUnselectedEnumValues: with valuesToHide [B], only B is
        /// shown.
        /// </summary>
        public void AddSelectedEnumValues<T, TCollection>(TCollection eventHandlers, T[] valuesToHide) where TCollection : EnumCollection<T>
        {
            if (typeof(T).IsEnum == false)
                throw new Exception("EnumCollectionProvider<T, TCollection> needs to get enum-typed T");
            this.Clear();
            foreach (T enumerationValue in Enum.GetValues(typeof(T)))
            {
                if (!valuesToHide.IsListNullOrEmpty() && valuesToHide.Contains(enumerationValue) == false)
                {
                    continue;
                }
                this.AddItem(((Enum)(object)enumerationValue).GetEnumDescription(), eventHandlers.Contains(enumerationValue), null, null);
            }
        }

        /// <summary>
        /// Each string from GetCheckedTags goes back through EnumUtil.GetEnumFromDescription, so
        /// round-tripping depends on descriptions that identify their enum values. Nothing checked
        /// yields an empty collection.
        /// </summary>
        public TCollection LoadEnumCollection<T, TCollection>() where TCollection : EnumCollection<T>, new()
        {
            TCollection eventHandlers = new();

            foreach (string selectedValue in GetCheckedTags())
            {
                eventHandlers.Add((T)EnumUtil.GetEnumFromDescription(selectedValue, typeof(T)));
            }

            return eventHandlers;
        }
    }
}
