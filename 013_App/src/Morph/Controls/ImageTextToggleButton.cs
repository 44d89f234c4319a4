/*
 * Builds a toolbar-styled toggle button whose image and text colour follow its state, with
 * separate image sources for checked, unchecked and hovered, and separate text brushes for checked
 * and unchecked. OnChecked and OnUnchecked swap in the matching image and brush when one is set.
 * OnMouseEnter shows the hover image, and OnMouseLeave restores the image for the current state.
 * The image setters recompute the image element's visibility from HasImage, and the Text setter
 * does the same for the text block from whether it has text. Several members read IsChecked.Value,
 * so the button must not enter the indeterminate (null) state, where that read throws.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Morph.CSContracts.Util;
using Morph.Util;

namespace Morph.Controls
{
    /// <summary>
    /// Togglebutton that display an image and some text.
    /// </summary>
    [SuppressMessage("Microsoft.StyleCop.CSharp.MaintainabilityRules", "SA1401:FieldsMustBePrivate", Justification = "Validated procedural constructs, thanks.")]
    [SuppressMessage("Microsoft.StyleCop.CSharp.OrderingRules", "SA1204:StaticElementsMustAppearBeforeInstanceElements", Justification = "Validated procedural constructs, thanks.")]
    [SuppressMessage("Microsoft.StyleCop.CSharp.DocumentationRules", "SA1642:ConstructorSummaryDocumentationMustBeginWithStandardText", Justification = "Validated procedural constructs, thanks.")]
    [SuppressMessage("Microsoft.StyleCop.CSharp.DocumentationRules", "SA1611:ElementParametersMustBeDocumented", Justification = "Validated procedural constructs, thanks.")]
    [SuppressMessage("Microsoft.StyleCop.CSharp.DocumentationRules", "SA1606:ElementDocumentationMustHaveSummaryText", Justification = "Validated procedural constructs, thanks.")]
    [SuppressMessage("Microsoft.StyleCop.CSharp.DocumentationRules", "SA1615:ElementReturnValueMustBeDocumented", Justification = "Validated procedural constructs, thanks.")]
    [SuppressMessage("Microsoft.StyleCop.CSharp.ReadabilityRules", "SA1106:CodeMustNotContainEmptyStatements", Justification = "Validated procedural constructs, thanks.")]
    [SuppressMessage("Microsoft.StyleCop.CSharp.ReadabilityRules", "CodeMustNotContainEmptyStatements", Justification = "Validated procedural constructs, thanks.")]
    internal class ImageTextToggleButton : ToggleButtonEx
    {
        private Image _image;
        private TextBlock _textBlock;
        private StackPanel _panel;

        /// <summary>
        /// Any of the three sources may stay null; HasImage and the fallbacks in OnMouseLeave cope
        /// with the missing ones.
        /// </summary>
        private ImageSource _imgsrcChecked;
        private ImageSource _imgsrcUnchecked;
        private ImageSource _imgsrcHovered;
        /// <summary>
        /// Applied when a foreground property is set and, once set, on check changes; until then the
        /// text keeps the theme foreground.
        /// </summary>
        private Brush _foregroundChecked;
        private Brush _foregroundUnchecked;

        /// <summary>
        /// Initialises a new instance of the <see cref="ImageTextToggleButton"/> class.
        /// </summary>
        public ImageTextToggleButton()
            : base()
        {
            // Changes default stretching mode for image
            this.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            this.VerticalContentAlignment = VerticalAlignment.Stretch;
            _panel = new StackPanel() { Orientation = Orientation.Horizontal };
            // The horizontal alignments are set directly here and match what the Orientation
            // setter applies for Horizontal.
            _image = new Image { Stretch = Stretch.Fill, HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Center }; ;
            _textBlock = ControlFactories.CreateTextBlock(string.Empty);
            _panel.Children.Add(_image);
            _panel.Children.Add(_textBlock);
            this.Content = _panel;
            this.Template = (ControlTemplate)this.FindResource("MorphToolbarButton");
            this.FocusVisualStyle = (Style)this.FindResource("MorphFocusVisual");

            // Assigned through the Text setter so the text block's visibility is set for empty
            // text from the start.
            this.Text = string.Empty;
            this.IsEnabledChanged += control_IsEnabledChanged;
        }

        protected override void OnChecked(RoutedEventArgs e)
        {
            // With no checked image, the current source stays in place, e.g. the hover image if
            // the mouse is over the button when it is checked.
            if (_imgsrcChecked != null)
            {
                _image.Source = _imgsrcChecked;
            }
            if (_foregroundChecked != null)
            {
                _textBlock.Foreground = _foregroundChecked;
            }
            base.OnChecked(e);
        }

        protected override void OnUnchecked(RoutedEventArgs e)
        {
            if (_imgsrcUnchecked != null)
            {
                _image.Source = _imgsrcUnchecked;
            }
            if (_foregroundUnchecked != null)
            {
                _textBlock.Foreground = _foregroundUnchecked;
            }
            base.OnUnchecked(e);
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            // The hover image replaces whatever is shown; with none set, the state image stays.
            if (_imgsrcHovered != null)
            {
                _image.Source = _imgsrcHovered;
            }
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            // Toggle image
            if (IsChecked.Value)
            {
                // Falls back to the other state's image when the matching one is null, and with
                // both null the source becomes null. Example: only UncheckedImage and HoveredImage
                // set and the button checked, so leaving shows the unchecked image.
                _image.Source = _imgsrcChecked == null ? _imgsrcUnchecked : _imgsrcChecked;
            }
            else
            {
                _image.Source = _imgsrcUnchecked == null ? _imgsrcChecked : _imgsrcUnchecked;
            }
            base.OnMouseLeave(e);
        }

        private void control_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Disabling fades the image to 0.3 opacity. Re-enabling assigns ControlTextBrush, so a
            // CheckedForeground or UncheckedForeground shows again only after the next check
            // change or reassignment.
            _image.Opacity = this.IsEnabled ? 1.0d : 0.3d;
            _textBlock.Foreground = this.IsEnabled ? (Brush)this.FindResource("ControlTextBrush") : (Brush)this.FindResource("DisabledTextBrush");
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
            set
            {
                _textBlock.Text = value;
                // Visibility is recomputed from whether the text is non-empty, so an image-only
                // button can simply leave Text empty.
                WpfUtil.SetVisibility(!string.IsNullOrEmpty(_textBlock.Text), _textBlock);
            }
        }

        /// <summary>
        /// Orientation of the inner image and text.
        /// </summary>
        public Orientation Orientation
        {
            get { return _panel.Orientation; }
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
                    // The vertical layout puts a 2-unit margin around the image, and switching
                    // back to horizontal leaves that margin in place.
                    _image.Margin = new Thickness(2);
                    _textBlock.TextAlignment = TextAlignment.Center;
                }
            }
        }

        /// <summary>
        /// Get or set the font size of the label.
        /// </summary>
        public double FontSize
        {
            get { return _textBlock.FontSize; }
            set { _textBlock.FontSize = value; }
        }

        /// <summary>
        /// Image when the button is clicked.
        /// </summary>
        public ImageSource CheckedImage
        {
            get
            {
                return _imgsrcChecked;
            }
            set
            {
                _imgsrcChecked = value;
                // The new image is shown right away only when the button is currently checked;
                // otherwise OnChecked shows it later.
                if (IsChecked.Value)
                {
                    _image.Source = _imgsrcChecked;
                }

                // After every image change, the image element's visibility is recomputed from
                // HasImage.
                WpfUtil.SetVisibility(HasImage, _image);
            }
        }

        /// <summary>
        /// Image when the button is not clicked.
        /// </summary>
        public ImageSource UncheckedImage
        {
            get
            {
                return _imgsrcUnchecked;
            }
            set
            {
                _imgsrcUnchecked = value;
                if (!IsChecked.Value)
                {
                    _image.Source = _imgsrcUnchecked;
                }

                WpfUtil.SetVisibility(HasImage, _image);
            }
        }

        /// <summary>
        /// Image when the mouse is over the button.
        /// </summary>
        public ImageSource HoveredImage
        {
            get
            {
                return _imgsrcHovered;
            }
            set
            {
                // Setting the hover image does not change the shown source even if the mouse is
                // already over the button; it appears on the next OnMouseEnter.
                _imgsrcHovered = value;
                WpfUtil.SetVisibility(HasImage, _image);
            }
        }

        /// <summary>
        /// Get/set foreground for checked state
        /// </summary>
        public Brush CheckedForeground
        {
            get
            {
                return _foregroundChecked;
            }
            set
            {
                _foregroundChecked = value;
                // The brush is applied at once only when the button is currently checked;
                // otherwise OnChecked applies it on the next check.
                if (IsChecked.Value && _textBlock != null)
                {
                    _textBlock.Foreground = _foregroundChecked;
                }
            }
        }

        /// <summary>
        /// Get/set foreground for unchecked state
        /// </summary>
        public Brush UncheckedForeground
        {
            get
            {
                return _foregroundUnchecked;
            }
            set
            {
                _foregroundUnchecked = value;
                if (!IsChecked.Value && _textBlock != null)
                {
                    _textBlock.Foreground = _foregroundUnchecked;
                }
            }
        }

        private bool HasImage
        {
            get
            {
                // True when any one source is set. For example, with only HoveredImage set the
                // image element counts as having an image but shows no source until hovered.
                return _imgsrcChecked != null || _imgsrcUnchecked != null || _imgsrcHovered != null;
            }
        }
    }
}
