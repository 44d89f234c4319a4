/*
 * A two-column grid row with a fixed 16x16 rectangle as the icon on the left and a text label
 * filling the remaining width. The icon is drawn only through its Fill brush, and Text reads and
 * writes the label directly.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Morph.CSContracts.Util;
using StatusLabel = Views.EllipsisTextBlock;

namespace App.Dialogs
{
    internal sealed class IconTextRow : Grid
    {
        private readonly Rectangle _icon;
        private readonly StatusLabel _textLabel;

        public IconTextRow()
        {
            WpfUtil.AddGridColumns( this, new[] { GridLength.Auto, new GridLength( 1, GridUnitType.Star ) } );

            _icon = new Rectangle() { Width = 16, Height = 16 };
            WpfUtil.AddToGrid( _icon, this, 0, 0, 1, 1 );

            // The left margin of 5 keeps the text away from the icon.
            _textLabel = ControlFactory.CreateTextLabel( string.Empty, new Thickness( 5, 0, 0, 0 ), HorizontalAlignment.Stretch, VerticalAlignment.Center, false, true, false, null );
            WpfUtil.AddToGrid( _textLabel, this, 1, 0, 1, 1 );
        }

        public string Text
        {
            get
            {
                return _textLabel.Text;
            }
            set
            {
                _textLabel.Text = value;
            }
        }

        public Brush GetIconFill()
        {
            return _icon.Fill;
        }

        public void SetIconFill( Brush fill )
        {
            _icon.Fill = fill;
        }
    }
}
