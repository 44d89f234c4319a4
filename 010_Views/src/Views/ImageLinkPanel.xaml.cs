using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Views
{
    /// <summary>
    /// Panel with a link text and an image that both raise <c>LinkClicked</c>.
    /// </summary>
    internal sealed partial class ImageLinkPanel : StackPanel
    {
        /// <summary>
        /// Standard constructor.
        /// </summary>
        public ImageLinkPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Called when the link text is clicked.
        /// </summary>
        private void OnLinkTextClicked(object sender, RoutedEventArgs e)
        {
            // Both the text and the image forward the original event args, so handlers see the
            // real source event and not a new one.
            RaiseLinkClicked(e);
        }

        /// <summary>
        /// Called when the image is pressed.
        /// </summary>
        private void OnImageMouseDown(object sender, MouseButtonEventArgs e)
        {
            RaiseLinkClicked(e);
        }

        /// <summary>
        /// Text of the link.
        /// </summary>
        public string LinkText
        {
            // This reads and writes straight through to the inner link text block, and no copy is
            // kept here.
            get => content.LinkText;
            set => content.LinkText = value;
        }

        /// <summary>
        /// Raised when the link text or the image is clicked.
        /// </summary>
        public event RoutedEventHandler? LinkClicked;

        /// <summary>
        /// Helper method to invoke this class' event.
        /// </summary>
        protected void RaiseLinkClicked(RoutedEventArgs e)
        {
            LinkClicked?.Invoke(this, e);
        }
    }
}
