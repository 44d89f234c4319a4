/*
 * A toggle button that shows an optional icon and an optional label in a stack panel, swapping the
 * icon and label brush as the checked state changes. Separate images for the checked, unchecked
 * and hover states are kept in fields. Mouse enter shows the hover image, and mouse leave restores
 * the current state's image, falling back to the other state's image. The image stays hidden until
 * any of the three is set, and the label is hidden while its text is empty. Disabling dims the
 * icon and switches the label to resource brushes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ToggleControlBase = System.Windows.Controls.Primitives.ToggleButton;
using System.Windows.Media;
using Morph.CSContracts.Util;

namespace App
{
    internal sealed class IconToggle : ToggleControlBase
    {
        private Image _image;
        private TextBlock _textBlock;
        private StackPanel _stackPanel;

        /// <summary>
        /// Any of these may be null. A null image for a state leaves whatever image is current when
        /// that state is entered.
        /// </summary>
        private ImageSource _checkedImageSource;
        private ImageSource _uncheckedImageSource;
        private ImageSource _mouseOverImageSource;

        private Brush _checkedTextBrush = Brushes.Black;
        private Brush _uncheckedTextBrush = Brushes.Black;

        public IconToggle()
        {
            HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
            VerticalContentAlignment = VerticalAlignment.Stretch;

            _stackPanel = new StackPanel { Orientation = Orientation.Horizontal };

            _image = new Image
            {
                Stretch = Stretch.Fill,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Center
            };

            _textBlock = ControlFactory.CreateTextBlock(string.Empty, null, System.Windows.HorizontalAlignment.Stretch, VerticalAlignment.Center, true, true, false, null);

            _stackPanel.Children.Add(_image);
            _stackPanel.Children.Add(_textBlock);
            Content = _stackPanel;

            Template = (ControlTemplate)FindResource("MenuItemGenericTemplate");
            FocusVisualStyle = (Style)FindResource("NoFocusVisual");

            // Runs the Text setter so the empty label starts hidden.
            Text = string.Empty;
            IsEnabledChanged += _isEnabledChanged;
        }

        protected override void OnChecked(RoutedEventArgs e)
        {
            if (_checkedImageSource != null)
            {
                _image.Source = _checkedImageSource;
            }

            _textBlock.Foreground = _checkedTextBrush;
            base.OnChecked(e);
        }

        protected override void OnUnchecked(RoutedEventArgs e)
        {
            if (_uncheckedImageSource != null)
            {
                _image.Source = _uncheckedImageSource;
            }

            _textBlock.Foreground = _uncheckedTextBrush;
            base.OnUnchecked(e);
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            if (_mouseOverImageSource != null)
            {
                _image.Source = _mouseOverImageSource;
            }

            base.OnMouseEnter(e); 
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            // IsChecked.Value requires IsChecked to hold a value. In the null state of a
            // three-state toggle, this line and the icon and brush setters would throw.
            if (IsChecked.Value)
            {
                // Example: with only an unchecked image set, a checked toggle still shows that
                // image after the pointer leaves.
                _image.Source = _checkedImageSource ?? _uncheckedImageSource;
            }
            else
            {
                _image.Source = _uncheckedImageSource ?? _checkedImageSource;
            }

            base.OnMouseLeave(e);
        }

        private void _isEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // An opacity of 0.3 dims the icon while disabled. The resource brush replaces the
            // checked or unchecked label brush until the next check change sets it again.
            _image.Opacity = IsEnabled ? 1.0 : 0.3;
            _textBlock.Foreground = IsEnabled ? (Brush)this.FindResource("TextBlockDefaultForeground") : (Brush)this.FindResource("ControlDisabledForeground");
        }

        public double IconWidth
        {
            get { return _image.Width; }
            set { _image.Width = value; }
        }

        public double IconHeight
        {
            get { return _image.Height; }
            set { _image.Height = value; }
        }

        public string Text
        {
            get { return _textBlock.Text; }
            set
            {
                _textBlock.Text = value;
                // A null or empty text hides the label through WpfUtil.SetVisibility.
                WpfUtil.SetVisibility(!string.IsNullOrEmpty(_textBlock.Text), _textBlock);
            }
        }

        public Orientation LayoutOrientation
        {
            get { return _stackPanel.Orientation; }
            set
            {
                _stackPanel.Orientation = value;
                // Horizontal puts the icon left of left-aligned text. Vertical centres the icon
                // above centred text with a 2-unit margin.
                if (value == Orientation.Horizontal)
                {
                    _image.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    _image.VerticalAlignment = VerticalAlignment.Center;
                    _image.Margin = new Thickness(0.0);
                    _textBlock.TextAlignment = TextAlignment.Left;
                }
                else
                {
                    _image.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                    _image.VerticalAlignment = VerticalAlignment.Top;
                    _image.Margin = new Thickness(2.0);
                    _textBlock.TextAlignment = TextAlignment.Center;
                }
            }
        }

        public double LabelFontSize
        {
            get { return _textBlock.FontSize; }
            set { _textBlock.FontSize = value; }
        }

        public ImageSource GetCheckedIcon()
        {
            return _checkedImageSource;
        }

        public void SetCheckedIcon(ImageSource value)
        {
            _checkedImageSource = value;
            // The shown image changes now only if the toggle is already checked; otherwise the new
            // image appears at the next check.
            if (IsChecked.Value)
            {
                _image.Source = _checkedImageSource;
            }

            WpfUtil.SetVisibility(HasAnyIcon(), _image);
        }

        public ImageSource UncheckedIcon
        {
            get { return _uncheckedImageSource; }
            set
            {
                _uncheckedImageSource = value;
                if (!IsChecked.Value)
                {
                    _image.Source = _uncheckedImageSource;
                }

                WpfUtil.SetVisibility(HasAnyIcon(), _image);
            }
        }

        public ImageSource GetHoverIcon()
        {
            return _mouseOverImageSource;
        }

        public void SetHoverIcon(ImageSource value)
        {
            // The hover image is not applied now; it appears on the next mouse enter.
            _mouseOverImageSource = value;
            WpfUtil.SetVisibility(HasAnyIcon(), _image);
        }

        public Brush GetCheckedBrush()
        {
            return _checkedTextBrush;
        }

        public void SetCheckedBrush(Brush value)
        {
            _checkedTextBrush = value;
            // The brush is applied at once only when it matches the current state; otherwise
            // OnChecked applies it later.
            if (IsChecked.Value)
            {
                if(_textBlock != null)
                {
                    _textBlock.Foreground = _checkedTextBrush;
                }
            }
        }

        public Brush GetUncheckedBrush()
        {
            return _uncheckedTextBrush;
        }

        public void SetUncheckedBrush(Brush value)
        {
            _uncheckedTextBrush = value;
            if(!IsChecked.Value)
            {
                if(_textBlock != null)
                {
                    _textBlock.Foreground = _uncheckedTextBrush;
                }
            }
        }

        private bool HasAnyIcon()
        {
            return _checkedImageSource != null || _uncheckedImageSource != null || _mouseOverImageSource != null;
        }
    }
}
