using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Editors
{
    /// <summary>
    /// An image beside a text, inside a border: the chosen action of the catalog item command
    /// dialog (its image and description), and, as ItemDialogStyle, a notice with its icon, whose
    /// constructor styles the border.
    /// </summary>
    internal class ActionTypeDisplay : ContentControl
    {
        /// <summary>
        /// Border around the image and the text; subclasses set its brushes and padding.
        /// </summary>
        protected readonly Border contentBorder;

        private readonly Image iconImage;

        private readonly TextBlock messageText;

        public ActionTypeDisplay()
        {
            iconImage = new Image
            {
                Width = 16,
                Height = 16,
                Margin = new Thickness(0, 0, 5, 0),
                VerticalAlignment = VerticalAlignment.Top
            };
            messageText = new TextBlock
            {
                TextWrapping = TextWrapping.Wrap,
                VerticalAlignment = VerticalAlignment.Center
            };

            var panel = new DockPanel();
            DockPanel.SetDock(iconImage, Dock.Left);
            panel.Children.Add(iconImage);
            panel.Children.Add(messageText);

            contentBorder = new Border { Child = panel };
            Content = contentBorder;
        }

        /// <summary>
        /// Image shown before the text.
        /// </summary>
        public ImageSource Image
        {
            get { return iconImage.Source; }
            set { iconImage.Source = value; }
        }

        /// <summary>
        /// Text shown beside the image.
        /// </summary>
        public string Text
        {
            get { return messageText.Text; }
            set { messageText.Text = value; }
        }
    }
}
