/*
 * Hosts a selectable text block inside a border whose background switches between a stored
 * highlight brush and transparent as IsHighlighted changes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Views
{
    internal class HighlightedBorder : Border
    {
        private readonly SelectableTextBlock _textBlock;
        /// <summary>
        /// Kept apart from Background, so the highlight can be switched off and on again without
        /// losing the brush.
        /// </summary>
        private Brush _backgroundBrush;
        private bool _mouseOvered;

        public HighlightedBorder()
        {
            _textBlock = ControlFactory.CreateSelectableTextBlock(string.Empty, new Thickness(5), HorizontalAlignment.Stretch, VerticalAlignment.Center, false, true, false, null);
            Child = _textBlock;
        }

        public string Text { get => _textBlock.Text; set => _textBlock.Text = value; }
        public FontWeight FontWeight { get => _textBlock.FontWeight; set => _textBlock.FontWeight = value; }

        public Brush GetHighlightBrush()
        {
            return _backgroundBrush;
        }

        public void SetHighlightBrush(Brush value)
        {
            _backgroundBrush = value;
            // A new brush appears at once only while the border is highlighted. Otherwise it waits
            // until IsHighlighted is set to true.
            if (IsHighlighted)
                Background = _backgroundBrush;

        }

        public bool IsHighlighted 
        {
            get => _mouseOvered;
            set
            {
                _mouseOvered = value;
                // Transparent rather than null keeps the border hit-testable while it is not
                // highlighted.
                Background = _mouseOvered ? _backgroundBrush : Brushes.Transparent;
            }
        }
    }
}
