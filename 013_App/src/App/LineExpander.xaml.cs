/*
 * Code-behind for a label that shows a status image with primary and secondary text. When the
 * enabled state changes, the image fades to 30% opacity and the primary text switches between
 * AutoTooltipTextBlock's enabled and disabled foregrounds. The secondary text is then given that
 * same brush. The other members read and write the named elements directly.
 */
using System.Windows;

namespace App
{
    internal sealed partial class StatusIconLabel
    {
        public StatusIconLabel()
        {
            // Creates the named elements StatusImage, PrimaryText and SecondaryText, which every
            // other member uses.
            InitializeComponent();
        }

        private void OnIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            StatusImage.Opacity = IsEnabled ? 1 : 0.3;
            PrimaryText.Foreground = IsEnabled ? AutoTooltipTextBlock.GetEnabledForeground() : AutoTooltipTextBlock.GetDisabledForeground();
            // Every enable change overwrites the secondary brush, so a value from
            // SetSecondaryForeground lasts only until the next change.
            SetSecondaryForeground(PrimaryText.Foreground);
        }

        public System.Windows.Media.ImageSource Image
        {
            get
            {
                return StatusImage.Source;
            }
            set
            {
                StatusImage.Source = value;
            }
        }

        public string GetPrimaryText()
        {
            return PrimaryText.Text;
        }

        public void SetPrimaryText(string value)
        {
            PrimaryText.Text = value;
        }
        public string GetSecondaryText()
        {
            return SecondaryText.Text;
        }

        public void SetSecondaryText(string value)
        {
            SecondaryText.Text = value;
        }

        public System.Windows.Media.Brush GetSecondaryForeground()
        {
            return SecondaryText.Foreground;
        }

        public void SetSecondaryForeground(System.Windows.Media.Brush value)
        {
            SecondaryText.Foreground = value;
        }
    }
}
