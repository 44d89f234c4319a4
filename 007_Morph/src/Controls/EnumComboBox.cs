/*
 * Fills the combo box with the description strings of an enum type, taken from EnumUtil, and turns
 * the selected string back into an enum value. Initialize keeps each description not matched by
 * the exclude list, and InitializeInclude keeps only descriptions matched by the include list.
 * Both clear Items first and record the enum type that SelectedValue and SelectedEnumValue use for
 * the reverse lookup. Because the items are plain strings, values are matched by their description
 * rather than their numeric value.
 */
using Morph.CSContracts.Util;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Morph.Controls
{
    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    internal class EnumComboBox : ComboBoxEx
    {
        /// <summary>
        /// This stays null until an initializer runs, and until then SelectedValue returns null.
        /// </summary>
        private Type _type;

        public void Initialize<T>(T[] excludeValues = null)
        {
            if (!typeof(T).IsEnum)
            {
                throw new Exception("An enum type is required.");
            }

            List<string> excludeDescriptions = new List<string>();

            // Exclusion compares description text, so any member whose description equals an
            // excluded member's description is dropped too.
            if (!CollectionUtil.IsListNullOrEmpty(excludeValues))
            {
                foreach (T excludeValue in excludeValues)
                {
                    excludeDescriptions.Add(EnumUtil.GetEnumDescription(excludeValue));
                }
            }

            Items.Clear();

            foreach (string filter in EnumUtil.GetEnumDescriptions<T>())
            {
                if (!excludeDescriptions.Contains(filter))
                {
                    Items.Add(filter);
                }
            }

            // The type is recorded only after Items is filled, so a non-enum T throws before
            // either Items or the type changes.
            _type = typeof(T);
        }

        public void Initialize<T>(T selectedValue, T[] excludeValues = null)
        {
            Initialize<T>(excludeValues);

            SelectedValue = selectedValue;
        }

        public void InitializeInclude<T>(T[] includeValues = null)
        {
            if (!typeof(T).IsEnum)
            {
                throw new Exception("An enum type is required.");
            }

            List<string> includeDescriptions = new List<string>();

            // A null or empty include list adds no items, leaving the box empty.
            if (!CollectionUtil.IsListNullOrEmpty(includeValues))
            {
                foreach (T excludeValue in includeValues)
                {
                    includeDescriptions.Add(EnumUtil.GetEnumDescription(excludeValue));
                }
            }

            Items.Clear();

            foreach (string filter in EnumUtil.GetEnumDescriptions<T>())
            {
                if (includeDescriptions.Contains(filter))
                {
                    Items.Add(filter);
                }
            }

            _type = typeof(T);
        }

        public void InitializeInclude<T>(T selectedValue, T[] includeValues = null)
        {
            InitializeInclude<T>(includeValues);

            SelectedValue = selectedValue;
        }

        public void InsertSeparator(int index)
        {
            // The index counts the items already present, so insert separators after initializing;
            // a later Initialize call clears them.
            Items.Insert(index, new System.Windows.Controls.Separator());
        }

        public object SelectedValue
        {
            get
            {
                if (SelectedItem != null && _type != null)
                {
                    return EnumUtil.GetEnumFromDescription(SelectedItem.ToString(), _type);
                }

                return null;
            }
            set
            {
                // The item is selected by the value's description string, which matches the
                // strings the initializers added.
                SelectedItem = EnumUtil.GetEnumDescription(value);
            }
        }

        /// <summary>
        /// Selects the item (an enum description of the list); a null item clears the selection.
        /// </summary>
        public void SelectItem(object item)
        {
            SelectedItem = item;
        }

        public T SelectedEnumValue<T>()
        {
            if (!typeof(T).IsEnum)
            {
                throw new Exception("An enum type is required.");
            }

            // With nothing selected, or no type recorded yet, this returns default(T), the enum's
            // zero value, which need not be one of the listed items.
            if (SelectedValue == null)
            {
                return default(T);
            }

            return (T)SelectedValue;
        }
    }
}
