using System.Windows;
using System.Windows.Controls;
using LowercaseStrings;
using Morph.Client.Properties;

namespace App.Views
{
    /// <summary>
    /// Represents a small button showing an animated icon
    /// </summary>
    internal sealed class CompactIconButton : Button
    {
        private readonly IconContent iconContent = new IconContent();

        /// <summary>
        /// CONSTRUCTOR
        /// </summary>
        public CompactIconButton()
        {
            // Fixed 24 by 24 size; the 2-unit icon margin leaves a 20 by 20 area for the icon.
            this.Width = 24;
            this.Height = 24;

            this.iconContent.Margin = new Thickness(2);
            this.Content = this.iconContent;

            this.ToolTip = S.Maximize + S.SlashDown;
            this.Template = (ControlTemplate) this.FindResource(ResourceKeyTypes.SimpleArrowButtonDefault);

            // Dims the icon to 30% opacity while disabled, since the template applied above may
            // not show a disabled state itself.
            this.IsEnabledChanged += (sender, e) => { this.iconContent.Opacity = this.IsEnabled ? 1 : 0.3; };
        }

        /// <summary>
        /// Starts the animation of the icon
        /// </summary>
        public void StartAnimation()
        {
            this.iconContent.StartAnimation();
        }

        /// <summary>
        /// Stops the animation of the icon
        /// </summary>
        public void StopAnimation()
        {
            this.iconContent.StopAnimation();
        }
    }
}
