/*
 * Builds a toolbar-styled button whose content is a horizontal stack panel holding an image and a
 * text block. Its image, size, text, margin, order and font-size properties write straight through
 * to those inner elements. The template and focus style come from the MorphToolbarButton and
 * MorphFocusVisual resources, so those keys must resolve wherever the button is created. Enabling
 * and disabling are mirrored by fading the image and swapping the text brush. Set Orientation
 * before ImageMargin, because the margin is laid out for whichever orientation is current when it
 * is assigned.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.Util;

namespace Morph.Controls
{
    /// <summary>
    /// <see cref="Button"/> that display an image and some text.
    /// </summary>
    [SuppressMessage("Microsoft.StyleCop.CSharp.MaintainabilityRules", "SA1401:FieldsMustBePrivate", Justification = "Validated procedural constructs, thanks.")]
    [SuppressMessage("Microsoft.StyleCop.CSharp.OrderingRules", "SA1204:StaticElementsMustAppearBeforeInstanceElements", Justification = "Validated procedural constructs, thanks.")]
    [SuppressMessage("Microsoft.StyleCop.CSharp.DocumentationRules", "SA1642:ConstructorSummaryDocumentationMustBeginWithStandardText", Justification = "Validated procedural constructs, thanks.")]
    [SuppressMessage("Microsoft.StyleCop.CSharp.DocumentationRules", "SA1611:ElementParametersMustBeDocumented", Justification = "Validated procedural constructs, thanks.")]
    [SuppressMessage("Microsoft.StyleCop.CSharp.DocumentationRules", "SA1606:ElementDocumentationMustHaveSummaryText", Justification = "Validated procedural constructs, thanks.")]
    [SuppressMessage("Microsoft.StyleCop.CSharp.DocumentationRules", "SA1615:ElementReturnValueMustBeDocumented", Justification = "Validated procedural constructs, thanks.")]
    [SuppressMessage("Microsoft.StyleCop.CSharp.ReadabilityRules", "SA1106:CodeMustNotContainEmptyStatements", Justification = "Validated procedural constructs, thanks.")]
    [SuppressMessage("Microsoft.StyleCop.CSharp.ReadabilityRules", "CodeMustNotContainEmptyStatements", Justification = "Validated procedural constructs, thanks.")]
    internal class ImageTextButton : ButtonEx
    {
        /// <summary>
        /// _image and _textBlock both live inside _panel, and their order in _panel.Children
        /// decides whether the image is drawn before or after the text.
        /// </summary>
        private Image _image;
        private TextBlock _textBlock;
        private StackPanel _panel;
        /// <summary>
        /// These keep the last assigned values so the getters can return them; the elements'
        /// Thickness values are derived from them in the setters.
        /// </summary>
        private int _imageMargin;
        private int _textMargin;
        private bool _showImageAfterText;

        /// <summary>
        /// Initialises a new instance of the <see cref="ImageTextButton"/> class.
        /// </summary>
        public ImageTextButton()
            : base()
        {
            // Changes default stretching mode for image
            this.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            // Stretching the content lets the inner panel fill the button instead of taking only
            // its desired size.
            this.VerticalContentAlignment = VerticalAlignment.Stretch;
            _panel = ControlFactories.CreateStackPanel(Orientation.Horizontal);
            _image = ControlFactories.CreateImage();
            // Fill scales the image to whatever Width and Height it is given, ignoring the
            // source's aspect ratio.
            _image.Stretch = System.Windows.Media.Stretch.Fill;
            _textBlock = ControlFactories.CreateTextBlock(string.Empty);
            _panel.Children.Add(_image);
            // The image is added first, which matches the default ShowImageAfterText value of
            // false.
            _panel.Children.Add(_textBlock);

            // Assigned through the setter so the text block gets a 5-unit gap on its left and
            // right.
            TextMargin = 5;

            this.Content = _panel;
            // FindResource throws when a key is not found, so construction fails if these
            // resources are not reachable from this element.
            this.Template = (ControlTemplate)this.FindResource("MorphToolbarButton");
            this.FocusVisualStyle = (Style)this.FindResource("MorphFocusVisual");
            this.IsEnabledChanged += control_IsEnabledChanged;
        }

        private void control_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // When disabled, the image uses the base class's DisabledButtonOpacity and the text
            // uses DisabledTextBrush; re-enabling restores full opacity and ControlTextBrush.
            _image.Opacity = this.IsEnabled ? 1.0d : DisabledButtonOpacity;
            _textBlock.Foreground = this.IsEnabled ? (Brush)this.FindResource("ControlTextBrush") : (Brush)this.FindResource("DisabledTextBrush");
        }

        /// <summary>
        /// The image itself.
        /// </summary>
        public ImageSource Image
        {
            get { return _image.Source; }
            set { _image.Source = value; }
        }

        /// <summary>
        /// The width of the image.
        /// </summary>
        public double ImageWidth
        {
            get { return _image.Width; }
            set { _image.Width = value; }
        }

        /// <summary>
        /// The height of the image.
        /// </summary>
        public double ImageHeight
        {
            get { return _image.Height; }
            set { _image.Height = value; }
        }

        /// <summary>
        /// Text of the button.
        /// </summary>
        public string Text
        {
            get { return _textBlock.Text; }
            set { _textBlock.Text = value; }
        }

        /// <summary>
        /// Image margin.
        /// </summary>
        public int ImageMargin
        {
            get
            {
                return _imageMargin;
            }

            set
            {
                _imageMargin = value;
                // The margin goes on the leading edge for the current layout: left when
                // horizontal, top when vertical. A later Orientation change does not recompute it.
                if (this.Orientation == Orientation.Horizontal)
                {
                    _image.Margin = new Thickness(_imageMargin, 0, 0, 0);
                }
                else
                {
                    _image.Margin = new Thickness(0, _imageMargin, 0, 0);
                }
            }
        }

        /// <summary>
        /// Text margin.
        /// </summary>
        public int TextMargin
        {
            get
            {
                return _textMargin;
            }
            set
            {
                _textMargin = value;
                // The text gets equal space on both sides whatever the orientation, e.g.
                // TextMargin 5 gives Thickness(5, 0, 5, 0).
                _textBlock.Margin = new Thickness(_textMargin, 0, _textMargin, 0);
            }
        }

        /// <summary>
        /// Orientation of the inner image and text.
        /// </summary>
        public Orientation Orientation
        {
            get
            {
                return _panel.Orientation;
            }

            set
            {
                _panel.Orientation = value;
                if (value == Orientation.Horizontal)
                {
                    _image.HorizontalAlignment = HorizontalAlignment.Left;
                    _image.VerticalAlignment = VerticalAlignment.Center;
                    _textBlock.TextAlignment = TextAlignment.Left;
                }
                else
                {
                    _image.HorizontalAlignment = HorizontalAlignment.Center;
                    _image.VerticalAlignment = VerticalAlignment.Top;
                    // A vertical layout overwrites the image margin with 2 on every side,
                    // discarding any earlier ImageMargin value.
                    _image.Margin = new Thickness(2);
                    _textBlock.TextAlignment = TextAlignment.Center;
                }
            }
        }

        /// <summary>
        /// Get or set a boolean indicating if we should show the text before or after the image.
        /// </summary>
        public bool ShowImageAfterText
        {
            get
            {
                return _showImageAfterText;
            }

            set
            {
                // An unchanged value returns early so the children are not reordered for nothing.
                if (_showImageAfterText == value)
                {
                    return;
                }

                _showImageAfterText = value;
                if (_showImageAfterText)
                {
                    // Remove then Add moves the image behind the text; Remove then Insert at 0 in
                    // the other branch puts it back in front.
                    _panel.Children.Remove(_image);
                    _panel.Children.Add(_image);
                }
                else
                {
                    _panel.Children.Remove(_image);
                    _panel.Children.Insert(0, _image);
                }
            }
        }

        /// <summary>
        /// Get or set the font size of the label.
        /// </summary>
        public double FontSize
        {
            get
            {
                return _textBlock.FontSize;
            }

            set
            {
                // Only the inner text block changes. This member hides the inherited FontSize, so
                // a call through a Control reference sets the button's own font size instead.
                _textBlock.FontSize = value;
            }
        }
    }
}
