using System.Windows;
using System.Windows.Controls;

namespace App
{
    /// <summary>
    /// The image of a <see cref="StatusIconButton"/>: the button's image, which the button shows and hides as its
    /// status asks.
    /// </summary>
    internal sealed class StatusIconImage : Image
    {
        public void ShowIcon()
        {
            Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Hidden rather than collapsed, so the button keeps its size while the icon is off.
        /// </summary>
        public void HideIcon()
        {
            Visibility = Visibility.Hidden;
        }
    }
}
