using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using Morph.Wpf.Common.Utils;

namespace Views
{
    /// <summary>
    /// The TextDisplay interacts with the user for display of text info.
    /// </summary>
    sealed internal partial class TextDisplay : UserControl, IComponentConnector
    {
        /// <summary>
        /// Constructs a new instance of the TextDisplay.
        /// </summary>
        public TextDisplay()
        {
            this.InitializeComponent();

            // Setting the property here, not just the field, applies the plain background brush
            // from the start.
            this.IsHighlighted = false;
            // Visibility of the content panel is rechecked on every resize against the new width.
            this.SizeChanged += this.m_this_SizeChanged;
        }

        /// <summary>
        /// Handles the SizeChanged event of this control
        /// </summary>
        private void m_this_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Show the content panel only while it is narrower than this control
            WpfUtil.SetVisibility(this.ContentPanel.ActualWidth < e.NewSize.Width, this.ContentPanel);
        }

        /// <summary>
        /// Gets/Sets the text displayed
        /// </summary>
        public string Text
        {
            get
            {
                return this.Caption.Text;
            }
            set
            {
                this.Caption.Text = value;
            }
        }

        /// <summary>
        /// Gets/Sets the image source displayed
        /// </summary>
        public ImageSource Image
        {
            get
            {
                return this.Thumbnail.Source;
            }
            set
            {
                this.Thumbnail.Source = value;
                // The thumbnail is hidden when there is no image, so the caption is not pushed
                // aside by an empty slot.
                WpfUtil.SetVisibility(this.Thumbnail.Source != null, this.Thumbnail);
            }
        }

        /// <summary>
        /// Gets/sets whether the text message is interesting
        /// </summary>
        public bool IsHighlighted
        {
            get
            {
                return this.m_isProbImportant;
            }
            set
            {
                this.m_isProbImportant = value;
                // The brush is looked up by resource key on every set, so both keys must resolve
                // from this control's resources or an exception is thrown.
                this.Background = (Brush)this.FindResource(this.IsHighlighted ? "__na65f042dbd18078dd282b6e379a2182a" : "__n92ca26e3c35a2317c1b161e47eb95de7");
            }
        }

        /// <summary>
        /// Whether the text message is interesting
        /// </summary>
        private bool m_isProbImportant;
    }
}
