/*
 * Builds a label in code: a two-column grid inside a Border, with a fixed 16 by 16 icon in the
 * Auto column and a wrapping caption in the Star column. The properties read and write the icon
 * and the caption directly, as plain CLR properties rather than dependency properties.
 */
using System.Windows;
using System.Windows.Controls;

namespace Editors
{
    // Beschriftung mit Icon
    internal class IconLabel : UserControl
    {
        private Image iconImage;
        private TextBlock captionText;
        /// <summary>
        /// Protected so derived labels can reach the outer border; it is set as the UserControl's
        /// Content.
        /// </summary>
        protected Border ContentBorder;

        // Konstruktor
        public IconLabel()
        {
            ContentBorder = new Border();

            // Grid in einem Border
            Grid grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = GridLength.Auto
            });
            // The Star width gives the caption all the width left after the icon, so long text
            // wraps instead of widening the control.
            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = new GridLength(1, GridUnitType.Star)
            });

            // Caption
            captionText = new TextBlock()
            {
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(5d, 0d, 0d, 0d),
                VerticalAlignment = VerticalAlignment.Center
            };

            // Icon
            iconImage = new Image()
            {
                Width = 16,
                Height = 16
            };

            // Elemente anreihen
            Morph.CSContracts.Util.WpfUtil.AddToGrid(iconImage, grid, 0, 0, 1, 1);
            Morph.CSContracts.Util.WpfUtil.AddToGrid(captionText, grid, 1, 0, 1, 1);

            // UserControl fertigstellen
            ContentBorder.Child = grid;
            Content = ContentBorder;
        }

        public string Text
        {
            get
            {
                return captionText.Text;
            }
            set
            {
                captionText.Text = value;
            }
        }

        /// <summary>
        /// As a plain CLR property it cannot be the target of a WPF binding; the value goes
        /// straight to the Image's Source.
        /// </summary>
        public System.Windows.Media.ImageSource Image
        {
            get
            {
                return iconImage.Source;
            }
            set
            {
                iconImage.Source = value;
            }
        }

        /// <summary>
        /// Replaces the default of 16; the icon column is Auto, so it follows the new width.
        /// </summary>
        public double IconWidth
        {
            get
            {
                return iconImage.Width;
            }
            set
            {
                iconImage.Width = value;
            }
        }

        public double IconHeight
        {
            get
            {
                return iconImage.Height;
            }
            set
            {
                iconImage.Height = value;
            }
        }
    }
}
