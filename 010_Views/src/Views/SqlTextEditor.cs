using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.CSContracts.Localization;

namespace Views
{
    /// <summary>
    /// The SQL statement box of the query window (the custom SQL panel's statement, the query builder's custom
    /// WHERE and HAVING conditions, the text of a calculated field in the query expression dialog) and the text box
    /// of the parameterized text dialog: a multi-line text box in a fixed-width font that takes returns and tabs.
    /// The panel inserts column names at the caret, clears it, requires a statement before a run, and learns of a
    /// failed drop on it through OperationException.
    /// </summary>
    internal class SqlTextEditor : TextBox
    {
        public SqlTextEditor()
        {
            AcceptsReturn = true;
            AcceptsTab = true;
            TextWrapping = TextWrapping.NoWrap;
            FontFamily = new FontFamily("Consolas, Courier New");
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        }

        public void ClearText()
        {
            Clear();
        }

        /// <summary>
        /// The parameterized text dialog's "Wrap lines" box: long lines wrap at the box's edge.
        /// </summary>
        public bool WrapLines
        {
            get { return TextWrapping != TextWrapping.NoWrap; }
            set { TextWrapping = value ? TextWrapping.Wrap : TextWrapping.NoWrap; }
        }

        /// <summary>
        /// The parameterized text dialog shows its preview (parameters put in) read-only and edits the text again
        /// after it.
        /// </summary>
        public void SetReadOnly(bool readOnly)
        {
            IsReadOnly = readOnly;
        }

        /// <summary>
        /// Forgets every undo step (switching undo off empties the box's undo stack), so the text set or inserted
        /// till now cannot be undone.
        /// </summary>
        public void ResetUndoHistory()
        {
            IsUndoEnabled = false;
            IsUndoEnabled = true;
        }

        /// <summary>
        /// Puts the text in place of the selection (at the caret when nothing is selected) and moves the caret
        /// behind it.
        /// </summary>
        public void InsertText(string text)
        {
            if (string.IsNullOrEmpty(text))
                return;
            int start = SelectionStart;
            SelectedText = text;
            CaretIndex = start + text.Length;
            Focus();
        }

        /// <summary>
        /// As InsertText: the query expression dialog puts a double-clicked column or parameter in place of the
        /// selection, or at the caret.
        /// </summary>
        public void ReplaceCaretSelection(string text)
        {
            InsertText(text);
        }

        /// <summary>
        /// As ValidateText (the query expression dialog's name for it).
        /// </summary>
        public bool ValidateNotEmpty(string fieldName, bool allowWhitespace, Action onEmpty)
        {
            return ValidateText(fieldName, allowWhitespace, onEmpty);
        }

        /// <summary>
        /// Returns false when the text is empty, or blank unless whitespace is allowed: onEmpty runs, the box
        /// takes the focus and the message of fieldName is shown.
        /// </summary>
        public bool ValidateText(string fieldName, bool allowWhitespace, Action onEmpty)
        {
            if (string.IsNullOrEmpty(allowWhitespace ? Text : Text.Trim()))
            {
                onEmpty?.Invoke();
                Focus();
                MessageDialogs.ShowError(Localizer.Localize(fieldName), this);
                return false;
            }

            return true;
        }

        protected override void OnDrop(DragEventArgs e)
        {
            try
            {
                base.OnDrop(e);
            }
            catch (Exception ex)
            {
                OnOperationException(new ExceptionEventArgs2(ex));
            }
        }

        public event ErrorEventHandler OperationException;

        protected virtual void OnOperationException(ExceptionEventArgs2 e)
        {
            OperationException?.Invoke(this, e);
        }
    }
}
