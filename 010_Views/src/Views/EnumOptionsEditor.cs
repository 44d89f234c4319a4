using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.Wpf.Common;
using System;
using System.Linq;
using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// Checklist of enum values; it is set up single-select, and the checked items are shown by
    /// their descriptions.
    /// </summary>
    internal sealed class EnumOptionsEditor : dje_zC585AV9Z8666VARAE7PMPQ58V5K6AAB2RS_ejd
    {
        public EnumOptionsEditor()
        {
            yjb(multiselect: false);
        }

        /// <summary>
        /// Lists the values of the enumeration, checking those contained in the specified collection.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="destinationCollection">The collection whose values are checked.</param>
        /// <param name="typesToExclude">The values to exclude.</param>
        public void AddEnumItemsExcluding<T, TCollection>(TCollection destinationCollection, T[] typesToExclude) where TCollection : EnumCollection<T>
        {
            if (!typeof(T).IsEnum)
            {
                throw new Exception("The type T is not an enumeration");
            }

            yir();
            foreach (T item in Enum.GetValues(typeof(T)))
            {
                // A null or empty exclusion list lists every value of the enum.
                if (typesToExclude.IsListNullOrEmpty() || !typesToExclude.Contains(item))
                {
                    yin(item.GetEnumDescription(), destinationCollection.Contains(item));
                }
            }
        }

        /// <summary>
        /// Lists the specified values of the enumeration, checking those contained in the specified collection.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="destinationCollection">The collection whose values are checked.</param>
        /// <param name="typesToInclude">The values to list; all values when empty.</param>
        public void AddEnumItemsOnly<T, TCollection>(TCollection destinationCollection, T[] typesToInclude) where TCollection : EnumCollection<T>
        {
            if (!typeof(T).IsEnum)
            {
                throw new Exception("The type T is not an enumeration");
            }

            yir();
            foreach (T item in Enum.GetValues(typeof(T)))
            {
                // A null or empty inclusion list lists every value, not none.
                if (typesToInclude.IsListNullOrEmpty() || typesToInclude.Contains(item))
                {
                    yin(item.GetEnumDescription(), destinationCollection.Contains(item));
                }
            }
        }

        public TCollection CreateFromDescriptions<T, TCollection>() where TCollection : EnumCollection<T>, new()
        {
            TCollection val = new TCollection();
            // Rebuilds values from the descriptions of the checked items, so two enum values
            // sharing a description cannot be told apart.
            foreach (string? item in yiu())
            {
                val.Add((T)item.GetEnumFromDescription(typeof(T)));
            }

            return val;
        }
    }
}
