/*
 * Wraps a FixedWidthTextView in a scrolling container and exposes the text view's text, navigation
 * and scroll operations as plain methods. Each public method forwards to a single textView member,
 * and the wrapper keeps no text state of its own. Content changes reported by the text view are
 * raised again as this control's ContentChanged event, with the wrapper as sender.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;

namespace Views
{
    internal sealed class FixedWidthListView : UserControl
    {
        private FixedWidthTextView textView;
        private EmptyStatePanel scrollViewer;

        public FixedWidthListView()
        {
            // The wrapper itself takes no keyboard focus when tabbing.
            base.IsTabStop = false;
            textView = new FixedWidthTextView();
            textView.flw(OnTextViewContentChanged);
            scrollViewer = ControlFactory.prh(textView, true, null, ScrollBarVisibility.Auto, ScrollBarVisibility.Auto, null);
            // Setting ScrollOwner links the text view back to the container built around it by
            // ControlFactory.prh.
            textView.ScrollOwner = scrollViewer;
            base.Content = scrollViewer;
            // FindResource throws ResourceNotFoundException if "TextBoxBackground" cannot be found
            // from this control.
            base.Background = (Brush)base.FindResource("TextBoxBackground");
        }
        
        public void AppendText(string filePath)
        {
            textView.flb(filePath);
        }
        
        public void AppendLine(string text)
        {
            textView.flc(text);
        }
        
        public void ClearContent()
        {
            textView.fle();
        }
        
        public void SelectAll()
        {
            textView.flf();
        }
        
        public int GetLineCount()
        {
            return textView.flh();
        }
        
        public int GetCurrentLine()
        {
            return textView.flu();
        }
        
        /// <summary>
        /// Null is an allowed value both ways and is passed straight through to the text view.
        /// </summary>
        public Morph.CSContracts.Actions.FixedWidthColumnCollection? Columns
        {
            get
            {
                return textView.Columns;
            }
            set
            {
                textView.Columns = value;
            }
        }
        
        public int GetScrollOffset()
        {
            return textView.fkv();
        }
        
        public void SetScrollOffset(int lineNumber)
        {
            textView.fkw(lineNumber);
        }
        
        private void OnTextViewContentChanged(object? sender, EventArgs e)
        {
            OnContentChanged();
        }

        public void MoveFirst()
        {
            textView.flm();
        }

        public void MoveLast()
        {
            textView.fln();
        }

        public void RefreshView()
        {
            textView.flo();
        }

        public bool HasPrevious()
        {
            return textView.flj();
        }

        public bool HasNext()
        {
            return textView.fll();
        }

        public bool IsEmpty()
        {
            return textView.flk();
        }
        
        public event EventHandler? ContentChanged;
        
        /// <summary>
        /// The event is raised with this control as sender rather than the inner text view, and it
        /// does nothing when there are no subscribers.
        /// </summary>
        protected void OnContentChanged()
        {
            ContentChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
