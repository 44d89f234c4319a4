using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.Controls;

namespace Morph.Util
{
    /// <summary>
    /// The forms the image label (007 Controls/ImageLabel) calls: the text block and image button are built as
    /// <see cref="ControlFactory"/> builds them, the image and button as the forms above.
    /// </summary>
    internal static partial class ControlFactories
    {
        public static TextBlock CreateTextBlock(string text, Thickness? margin, HorizontalAlignment horizontalAlignment,
            VerticalAlignment verticalAlignment, bool wrap, bool ellipsis, bool bold, Brush foreground, double? fontSize)
        {
            return ControlFactory.CreateTextBlock(text, margin, horizontalAlignment, verticalAlignment, wrap, ellipsis, bold,
                foreground, fontSize);
        }

        /// <summary>
        /// An image without a source yet, at the default size.
        /// </summary>
        public static Image CreateImage()
        {
            return CreateImage(null);
        }

        public static Button CreateButton(string text, double? w, double? h, Thickness? margin, Thickness? padding,
            HorizontalAlignment horizontalAlignment, VerticalAlignment verticalAlignment, RoutedEventHandler click)
        {
            var result = CreateButton(text, w, h, margin, horizontalAlignment, verticalAlignment, click);

            if (padding != null)
                result.Padding = (Thickness)padding;

            return result;
        }

        public static ImageButton CreateImageButton(ImageSource image, string toolTipText, double? w, double? h, double wImg,
            double hImg, Thickness? margin, Thickness? padding, double? imageMargin, bool focusable,
            HorizontalAlignment horizontalAlignment, VerticalAlignment verticalAlignment, string templateName, object tag,
            RoutedEventHandler click)
        {
            return ControlFactory.CreateImageButton(image, toolTipText, w, h, wImg, hImg, margin, padding, imageMargin, focusable,
                horizontalAlignment, verticalAlignment, templateName, tag, click);
        }
    }
}
