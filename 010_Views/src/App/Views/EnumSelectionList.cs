/*
 * Shows every value of an enum T as a check item labelled with its description, and turns the
 * checked entries back into an enum collection. BuildFromDescriptions parses each string from
 * GetCheckedTags as a description of the same T.
 */
namespace App.Views {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Morph.CSContracts;
    using helper = Morph.CSContracts;

    /// <summary>
    /// A check list that shows the values of an enum.
    /// </summary>
    internal sealed class EnumSelectionList : CheckListPanel
    {
        public EnumSelectionList()
        {
            SetHighlighted(false);
        }


        public void FillItems<T, TCollection>(TCollection notElementToDisplay, T[] readOnlyElements) where TCollection : EnumCollection<T>
        {
            // Clearing first makes a repeated call replace the items instead of appending to them.
            Clear();

            //Check that type ic correct.
            if (!typeof(T).IsEnum)
                throw new Exception(ResourceStrings.bcp(1620417812));

            foreach (T enumElement in Enum.GetValues(typeof(T)))
            {
                // A value is hidden only when readOnlyElements is non-empty and contains it, so
                // null or empty readOnlyElements shows every value.
                var flag = !helper.Util.CollectionUtil.IsListNullOrEmpty(readOnlyElements) && readOnlyElements.Contains(enumElement) ? false : true;

                // An item starts checked when notElementToDisplay contains its value.
                if (flag)
                    AddItem(helper.Util.EnumUtil.GetEnumDescription(enumElement), notElementToDisplay.Contains(enumElement), null, null);
            }
        }


        public TCollection BuildFromDescriptions<T, TCollection>() where TCollection : EnumCollection<T>, new()
        {
            TCollection innerCollection = new TCollection();

            IList<string> listOfOptions = GetCheckedTags();

            foreach (string option in listOfOptions)
                innerCollection.Add((T)helper.Util.EnumUtil.GetEnumFromDescription(option, typeof(T)));

            return innerCollection;
        }
    }
}
