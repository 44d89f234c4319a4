/*
 * Button whose content is a single image, stretched to fill with a 2-pixel margin and drawn with
 * the MorphToolbarButton template. The image is faded to DisabledButtonOpacity while the button is
 * disabled and set back to full opacity when it is enabled again. One image object is created by
 * the virtual CreateImage and is exposed through the Image, size and margin properties.
 */
using Morph.Util;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Morph.Controls
{
    [Obfuscation(Feature = "renaming", Exclude = true, ApplyToMembers = true)]
    internal class ImageButton : ButtonEx
    {
        private readonly Image _image;

        public ImageButton()
        {
            _image = CreateImage();
            _image.Stretch = Stretch.Fill;
            ImageMargin = 2;
            Content = _image;

            Template = (ControlTemplate)FindResource("MorphToolbarButton");

            IsEnabledChanged += imageButton_IsEnabledChanged;
        }

        private void imageButton_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Opacity changes only when IsEnabled changes, so it is set on each transition rather
            // than at construction.
            _image.Opacity = IsEnabled ? 1 : DisabledButtonOpacity;
        }

        /// <summary>
        /// This is called from the constructor, so an override runs before the derived class's
        /// constructor body and cannot rely on fields set there.
        /// </summary>
        protected virtual Image CreateImage()
        {
            return ControlFactories.CreateImage(null, 16, 16);
        }

        public ImageSource Image
        {
            get => _image.Source;
            set => _image.Source = value;
        }

        public double ImageMargin
        {
            // The property is write-only and sets the same margin on all four sides.
            set => _image.Margin = new Thickness(value);
        }

        public double ImageWidth
        {
            get => _image.Width;
            set => _image.Width = value;
        }

        public double ImageHeight
        {
            get => _image.Height;
            set => _image.Height = value;
        }
    }
}
