/*
 * Wraps one MissableComboBox entry: a value with optional extra text and image, which the combo
 * box fills in for a value absent from its source list. FullText is the string the combo box sorts
 * its entries by.
 */
using System;
using System.Windows.Media;
using Morph.CSContracts.Util;

namespace Morph.Controls
{
    // Represents an item within MissableComboBox.
    internal class MissableListItem<T>
    {
        public MissableListItem(T value, String additionalText = null, ImageSource image = null)
        {
            Value = value;
            AdditionalText = additionalText;
            Image = image;
        }

        public T Value { get; set; }
        public String AdditionalText { get; set; }
        public ImageSource Image { get; set; }

        public String FullText
        {
            get
            {
                String fullText = Value.ToString();

                // Whitespace-only extra text adds no separator, so FullText is then just the
                // value's text.
                if (!String.IsNullOrWhiteSpace(AdditionalText))
                {
                    fullText += StringsEnUs.AdditionalTextSeparator + AdditionalText;
                }

                return fullText;
            }
        }
    }
}
