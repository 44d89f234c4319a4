/*
 * Puts a TextDocumentView inside an AutoScrollViewer and exposes the view's text, caret, column,
 * indent, selection and undo methods by forwarding each call to it. Content changes in the view
 * are raised again as ContentChanged, with this control as sender.
 */
using System;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts.Transformations;

namespace Views
{
    internal sealed class S3FileListControl : UserControl
    {
        private TextDocumentView m_listControl;
        private AutoScrollViewer m_scrollViewer;

        /// <summary>
        /// Initializes a new instance of the <see cref="S3FileListControl"/> class.
        /// </summary>
        public S3FileListControl()
        {
            // This control and the scroller take no focus, so keyboard focus goes to the inner
            // view.
            IsTabStop = false;

            m_listControl = new TextDocumentView();
            m_listControl.AddContentChangedHandler(new EventHandler(ValueChangedHandler));

            m_scrollViewer = new AutoScrollViewer()
                             {
                                 HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
                                 VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                                 CanContentScroll = true,
                                 Focusable = false,
                                 Content = m_listControl
                             };
            // ScrollOwner links the view back to the scroller that holds it.
            m_listControl.ScrollOwner = m_scrollViewer;
            base.Content = m_scrollViewer;
            // FindResource throws if the brush key cannot be found.
            this.Background = (Brush)this.FindResource("MaterialDesignToolBarBackground");
        }

        public void InsertLine(string text)
        {
            m_listControl.InsertLine(text);
        }

        public void AppendLine(string text)
        {
            m_listControl.AppendLine(text);
        }

        public void ClearContent()
        {
            m_listControl.ClearContent();
        }

        public void ResetLayout()
        {
            m_listControl.ResetLayout();
        }

        public int GetLineCount()
        {
            return m_listControl.GetLineCount();
        }

        public int GetCaretPosition()
        {
            return m_listControl.GetCaretPosition();
        }

        public FixedWidthColumnCollection GetColumns()
        {
            return m_listControl.GetColumns();
        }

        public void SetColumns(FixedWidthColumnCollection columns)
        {
            m_listControl.SetColumns(columns);
        }

        public int GetIndent()
        {
            return m_listControl.GetIndent();
        }

        public void SetIndent(int indent)
        {
            m_listControl.SetIndent(indent);
        }

        private void ValueChangedHandler(object sender, EventArgs e)
        {
            OnContentChanged();
        }

        public void Undo()
        {
            m_listControl.Undo();
        }

        public void Redo()
        {
            m_listControl.Redo();
        }

        public void SelectAll()
        {
            m_listControl.SelectAll();
        }

        public bool CanUndo()
        {
            return m_listControl.CanUndo();
        }

        public bool CanRedo()
        {
            return m_listControl.CanRedo();
        }

        public bool HasSelection()
        {
            return m_listControl.HasSelection();
        }

        public event EventHandler ContentChanged;

        protected void OnContentChanged()
        {
            // The null-conditional call makes raising the event without subscribers a no-op.
            ContentChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
