/*
 * A WPF label with zero padding and vertically centred content, exposing its Content as a string
 * through Text.
 */
namespace App.Dialogs
{
    using Morph.CSContracts;
    using System.Windows.Controls;

    internal sealed class TextLabel : Label {
        public TextLabel() {
            Padding = new System.Windows.Thickness(0);
            VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
        }

        public string Text {
            // Null Content reads back as null; any other content reads as its ToString result.
            get { return Content == null ? null : Content.ToString(); }
            set { Content = value; }
        }
    }
}
