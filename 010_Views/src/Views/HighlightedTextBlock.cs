using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Controls;

namespace Views
{

    /// <summary>
    /// A TextBlock that highlights a range of its text.
    /// </summary>
    internal sealed class HighlightedTextBlock : TextBlock
    {
        /// <summary>
        /// Properties storing the start and end index of the highlighted range in the text.
        /// </summary>
        public static readonly DependencyProperty StartIndexProperty = DependencyProperty.Register(nameof(StartIndex), typeof(int?), typeof(HighlightedTextBlock));
        public static readonly DependencyProperty EndIndexProperty = DependencyProperty.Register(nameof(EndIndex), typeof(int?), typeof(HighlightedTextBlock));

        /// <summary>
        /// Called when this element is initialized.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // get the text of the TextBlock.
            var text = this.Text;
            // clear the text.
            this.Text = string.Empty;
            // The inlines are emptied so only the runs added below remain.
            this.Inlines.Clear();
            if (StartIndex == null || EndIndex == null)
            {
                this.Inlines.Add(new Run { Text = text });
            }
            // split the text at the range and highlight it.
            if (StartIndex != null)
            {
                // The text is only split when both indices are set; otherwise it is shown
                // as a single plain run above.
                if (EndIndex != null)
                {
                    var beginning = text.Substring(0, StartIndex.Value);
                    // EndIndex is inclusive. For example, "abcdef" with start 1 and end 3 gives
                    // "a", "bcd" highlighted, and "ef".
                    var matchString = text.Substring(StartIndex.Value, EndIndex.Value - StartIndex.Value + 1);
                    // Indices outside the text make Substring throw.
                    var ending = text.Substring(EndIndex.Value + 1);
                    this.Inlines.Add(new Run { Text = beginning });
                    this.Inlines.Add(new Run { Text = matchString, Background = Brushes.Yellow });
                    this.Inlines.Add(new Run { Text = ending });
                }
            }
        }

        /// <summary>
        /// Gets/Sets the start index of the highlighted range in the text.
        /// </summary>
        public int? StartIndex
        {
            get => (int?)GetValue(StartIndexProperty);
            set => SetValue(StartIndexProperty, value);
        }

        /// <summary>
        /// Gets/Sets the end index of the highlighted range in the text.
        /// </summary>
        public int? EndIndex {
            get => (int?)GetValue(EndIndexProperty);
            set => SetValue(EndIndexProperty, value);
        }
    }
}
