using System.Linq;
using System.Windows.Media;
using System;
using System.Windows;
using Views;

namespace Morph.Controls
{
    // ComboBox where image can be displayed next to the text.
    //
    // Every item consits of a Tuple where item1 is the image, item2
    // is the text and item3 is the tag.
    //
    internal class ImageComboBox : GroupedComboBox
    {
        public ImageComboBox()
        {
            // The item template binds the image and the text of each tuple.
            SetIconSource("Item1");
            SetLabelText("Item2");
        }

        public void AddItem(ImageSource image, string text, object tag = null)
        {
            // Items are stored as tuples of image, text and tag, which SelectedTag depends on.
            Items.Add(new Tuple<ImageSource, string, object>(image, text, tag));
        }

        public object SelectedTag
        {
            // Null when nothing is selected or the selected item is not a tuple.
            get { return (SelectedItem as Tuple<ImageSource, string, object>)?.Item3; }
            set
            {
                // Picks the first item whose tag equals the value; items with a null tag never
                // match, so setting null clears the selection.
                SelectedItem =
                    Items
                        .Cast<Tuple<ImageSource, string, object>>()
                        .FirstOrDefault(x => x.Item3 != null ? x.Item3.Equals(value) : false);
            }
        }
    }
}
