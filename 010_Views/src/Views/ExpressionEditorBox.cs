using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Morph.CSContracts;

namespace Views
{
    /// <summary>
    /// The text area of the expression editor (ExpressionEditor's ExpressionBox): typed text is offered to the
    /// Inserting handlers first, which may take it over, and the parse error's range is underlined in red.
    /// (The built Views.ExpressionTextBox is the one-line box that opens the expression dialog.)
    /// </summary>
    internal sealed class ExpressionEditorBox : TextBox
    {
        private int errorStart = -1;
        private int errorEnd = -1;
        private ErrorMarker marker;

        public ExpressionEditorBox()
        {
            AcceptsReturn = true;
            TextWrapping = TextWrapping.Wrap;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        }

        /// <summary>
        /// Raised with the typed text before it goes in; a handler that sets Cancel has inserted it itself.
        /// </summary>
        public event CancelObjectEventHandler Inserting;

        /// <summary>
        /// Raised when handling typed text fails.
        /// </summary>
        public event ErrorEventHandler Error;

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            try
            {
                var args = new CancelObjectEventArgs(e.Text);
                Inserting?.Invoke(this, args);
                e.Handled = args.Cancel;
            }
            catch (Exception ex)
            {
                Error?.Invoke(this, new ExceptionEventArgs2(ex, string.Empty));
            }
            base.OnPreviewTextInput(e);
        }

        /// <summary>
        /// Replaces the selection with the text and leaves the caret after it.
        /// </summary>
        public void InsertText(string text)
        {
            SelectedText = text ?? string.Empty;
            Select(SelectionStart + SelectionLength, 0);
        }

        public void FocusEditor()
        {
            Focus();
            Keyboard.Focus(this);
        }

        public void ClearSelection()
        {
            Select(CaretIndex, 0);
        }

        public void SetCaretOffset(int offset)
        {
            CaretIndex = Math.Max(0, Math.Min(offset, Text.Length));
        }

        public void ScrollToCaret()
        {
            int line = GetLineIndexFromCharacterIndex(CaretIndex);
            if (line >= 0)
            {
                ScrollToLine(line);
            }
        }

        public void ClearText()
        {
            Clear();
        }

        public new bool CanUndo() => base.CanUndo;

        public new bool CanRedo() => base.CanRedo;

        /// <summary>
        /// Underlines the characters from start up to end (at least one); Redraw shows it.
        /// </summary>
        public void MarkError(int start, int end)
        {
            errorStart = start;
            errorEnd = end;
            if (marker == null && AdornerLayer.GetAdornerLayer(this) is AdornerLayer layer)
            {
                marker = new ErrorMarker(this);
                layer.Add(marker);
            }
        }

        public void ClearErrorMarker()
        {
            errorStart = -1;
            errorEnd = -1;
            Redraw();
        }

        public void Redraw()
        {
            marker?.InvalidateVisual();
        }

        /// <summary>
        /// Draws the red line under the marked characters, from the leading to the trailing edge of each.
        /// </summary>
        private sealed class ErrorMarker : Adorner
        {
            private static readonly Pen LinePen = new Pen(Brushes.Red, 1.5);

            public ErrorMarker(ExpressionEditorBox box) : base(box)
            {
                IsHitTestVisible = false;
            }

            protected override void OnRender(DrawingContext drawingContext)
            {
                var box = (ExpressionEditorBox)AdornedElement;
                if (box.errorStart < 0 || box.errorStart >= box.Text.Length)
                {
                    return;
                }
                int end = Math.Min(Math.Max(box.errorEnd, box.errorStart + 1), box.Text.Length);
                for (int i = box.errorStart; i < end; i++)
                {
                    Rect leading = box.GetRectFromCharacterIndex(i, false);
                    Rect trailing = box.GetRectFromCharacterIndex(i, true);
                    if (leading.IsEmpty || trailing.IsEmpty)
                    {
                        continue;
                    }
                    drawingContext.DrawLine(LinePen, new Point(leading.Left, leading.Bottom), new Point(trailing.Left, leading.Bottom));
                }
            }
        }
    }
}
