using System;
using System.Windows.Controls;
using System.Windows.Media;

namespace App.Views
{
    /// <summary>
    /// An interaction logic for the fixed-width column editor.
    /// </summary>
    internal sealed class TextEditorHost : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Editor that contains columns and rows.
        /// </summary>
        private LineEditor lineEditor;

        /// <summary>
        /// ScrollViewer that contains the editor.
        /// </summary>
        private ContentHost scrollHost;

        /// <summary>
        /// Fire when the editor reports a change.
        /// </summary>
        public event EventHandler Changed;

        /// <summary>
        /// Initializes a new instance of the <see cref="TextEditorHost"/> class.
        /// </summary>
        public TextEditorHost()
        {
            this.IsTabStop = false;

            //Init grid.
            lineEditor = new LineEditor();
            // Edits inside the line editor are forwarded through OnChanged, so subscribers of
            // Changed never attach to the inner editor directly.
            lineEditor.flr((e, s) => OnChanged());

            //Init scroll viewer.
            scrollHost = ControlFactory.dca(lineEditor, true, null, ScrollBarVisibility.Auto, ScrollBarVisibility.Auto);
            // The editor is given the host as its ScrollOwner so that it can drive scrolling
            // itself, which the scroll methods below delegate to.
            lineEditor.ScrollOwner = scrollHost;

            //Add the content to the screen.
            Content = scrollHost;
            // FindResource throws if the key is not found anywhere up the resource lookup, so
            // construction fails instead of falling back to a default brush.
            this.Background = (Brush)this.FindResource(ResourceStrings.bcp(1620361212));
        }

        public void InsertText(string index)
        {
            lineEditor.fkx(index);
        }

        public void DeleteText(string index)
        {
            lineEditor.fky(index);
        }

        public void ClearText()
        {
            lineEditor.fkz();
        }


        public void SelectAll()
        {
            lineEditor.fla();
        }


        public int GetLineCount()
        {
            return lineEditor.flc();
        }

        public int GetCursorPosition()
        {
            return lineEditor.flp();
        }

        /// <summary>
        /// Get a fw column collection, that is defined in a grid.
        /// </summary>
        /// <returns>A fw column collection, that is defined in a grid.</returns>
        public Morph.CSContracts.Actions.FixedWidthColumnCollection GetColumns()
        {
            return lineEditor.fkc();
        }


        /// <summary>
        /// Set a fw column collection, that is to be defined in a grid.
        /// </summary>
        /// <param name="columns">A fw column collection, that is to be defined in a grid.</param>
        public void SetColumns(Morph.CSContracts.Actions.FixedWidthColumnCollection columns)
        {
            lineEditor.fkd(columns);
        }


        public int GetIndent()
        {
            return lineEditor.fkr();
        }

        public void SetIndent(int indent)
        {
            lineEditor.fks(indent);
        }

        public void ScrollToTop()
        {
            lineEditor.flh();
        }


        public void ScrollToEnd()
        {
            lineEditor.fli();
        }


        public void ResetView()
        {
            lineEditor.flj();
        }

        public bool CanUndo()
        {
            return lineEditor.fle();
        }


        public bool CanRedo()
        {
            return lineEditor.flg();
        }


        public bool IsDirty()
        {
            return lineEditor.flf();
        }

        /// <summary>
        /// The null check keeps the raise from throwing when nothing has subscribed yet.
        /// </summary>
        protected void OnChanged()
        {
            if (Changed != null)
                Changed(this, EventArgs.Empty);
        }
    }
}
