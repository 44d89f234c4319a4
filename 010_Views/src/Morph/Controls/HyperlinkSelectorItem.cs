/*
 * Carries a text, its tooltip, an optional image with its own tooltip, and a tag for one
 * selectable hyperlink entry.
 */
using System.Windows.Media;

namespace Morph.Controls
{
    internal class HyperlinkSelectorItem
    {
        public string Text { get; set; } = string.Empty;

        public HyperlinkSelectorItem(string text, string toolTip = null, object tag = null)
        {
            Text = text;
            ToolTip = toolTip;
            // When no tag is given, the text itself becomes the tag. Both constructors do this.
            Tag = tag ?? text;
        }

        public HyperlinkSelectorItem(string text, ImageSource image, string toolTip = null,
            string imageToolTip = null, object tag = null)
        {
            Text = text;
            Image = image;
            ToolTip = toolTip;
            ImageToolTip = imageToolTip;
            Tag = tag ?? text;
        }

        public string ToolTip { get; set; }
        public object Tag { get; set; }

        public ImageSource Image { get; set; }
        public string ImageToolTip { get; set; }

        public bool HasImage
        {
            // True only when an image was supplied.
            get { return Image != null; }
        }
    }
}
