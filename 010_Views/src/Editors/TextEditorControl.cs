/*
 * Wraps a TextEditorCore in a scroll host and exposes it as a content control with a text
 * property, file load and save, editing commands and a context menu. Most members pass straight
 * through to the core. The core's TextChanged, Canceling and ErrorRaised events are re-raised from
 * this control, with this control as sender. Each time the context menu opens, its items are
 * enabled or disabled by asking the core which commands apply.
 */
using Morph.CSContracts;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Editors;
using Morph.CSContracts.Util;

namespace Editors
{
    internal sealed class TextEditorControl : ContentControl
    {
        TextEditorCore textEditor;
        ScrollHost scrollHost;

        ContextMenu contextMenu;
        MenuItem commentMenuItem;
        MenuItem uncommentMenuItem;
        MenuItem cutMenuItem;
        MenuItem copyMenuItem;
        MenuItem pasteMenuItem;
        MenuItem deleteMenuItem;
        MenuItem selectAllMenuItem;

        public TextEditorControl()
        {
            // Returns before any field is set, so in the designer no core, scroll host, context
            // menu or size handler exists.
            if (WpfUtil.IsDesignMode()) { return; }

            // The wrapper itself takes no focus; the Focus method below passes focus on to the
            // core.
            Focusable = false;

            textEditor = new TextEditorCore();
            textEditor.TextChanged += OnEditorTextChanged;
            textEditor.Canceling += OnEditorCanceling;
            textEditor.ErrorRaised += OnEditorErrorRaised;
            scrollHost = ControlFactory.CreateScrollHost(textEditor, true, null, ScrollBarVisibility.Auto, ScrollBarVisibility.Auto);
            // The host wraps the core, and the core's ScrollOwner points back at that host.
            textEditor.ScrollOwner = scrollHost;
            Content = scrollHost;

            // The brush key is read through ResourceStrings; FindResource throws if no resource
            // has that key.
            Background = (Brush)FindResource(ResourceStrings.GetString(167720407));
            SizeChanged += OnSizeChanged;

            this.CreateContextMenu();
        }

        private void OnSizeChanged(object _, SizeChangedEventArgs E)
        {
            // Only wrapped text depends on the control's width, so a resize reformats nothing in
            // other cases.
            if (textEditor.GetDocument().IsWordWrapped())
            {
                textEditor.Reformat();
            }
        }

        public string Text
        {
            // With no document, the text is the empty string, never null.
            get { return this.GetDocument() == null ? string.Empty : this.GetDocument().ToString(); }
            set
            {
                // The old text is captured first so TextChanged is raised only when the new
                // document's text differs; setting the same text again raises nothing from here.
                var text = this.Text;
                this.SetDocument(new TextDocument(value));
                if (text != this.Text)
                {
                    this.OnTextChanged(EventArgs.Empty);
                }
            }
        }

        public void ClearText()
        {
            // The text is emptied first, then ResetText resets the core and refreshes state
            // through UpdateState.
            this.Text = string.Empty;
            this.ResetText();
        }

        public void LoadFile(string path)
        {
            // ReadAllText detects the encoding from a byte order mark and uses UTF-8 otherwise,
            // and file errors pass to the caller. Unlike the Text setter, this replaces the
            // document without comparing texts or raising TextChanged from this class.
            var text = File.ReadAllText(path);
            this.SetDocument(new TextDocument(text));
        }

        public void SaveFile(string path)
        {
            // With no document, nothing is written and no file is created.
            if (this.GetDocument() == null)
            {
                return;
            }
            var text = this.GetDocument().ToString();
            // WriteAllText creates or overwrites the file and writes UTF-8 without a byte order
            // mark.
            File.WriteAllText(path, text);
        }

        public TextDocument GetDocument()
        {
            return this.textEditor.GetDocument();
        }

        public void SetDocument(TextDocument document)
        {
            this.textEditor.SetDocument(document);
        }

        public bool IsLineNumbered
        {
            get { return this.textEditor.GetLineNumbered(); }
            set { this.textEditor.SetLineNumbered(value); }
        }

        public bool IsHighlightEnabled
        {
            get { return this.textEditor.GetHighlightEnabled(); }
            set { this.textEditor.SetHighlightEnabled(value); }
        }

        public bool GetModified()
        {
            return this.textEditor.GetModified();
        }

        public void SetModified(bool modified)
        {
            this.textEditor.SetModified(modified);
        }

        public void UpdateState()
        {
            this.textEditor.UpdateState();
        }

        public void Reformat()
        {
            this.textEditor.Reformat();
        }

        public void Undo()
        {
            this.textEditor.Undo();
        }

        public void Cut()
        {
            this.textEditor.Cut();
        }

        public void Copy()
        {
            this.textEditor.Copy();
        }

        public void Paste()
        {
            this.textEditor.Paste();
        }

        public void InsertText(string text)
        {
            this.textEditor.InsertText(text);
        }

        public void Delete()
        {
            this.textEditor.Delete();
        }

        public void SelectAll()
        {
            this.textEditor.SelectAll();
        }

        public void Indent()
        {
            this.textEditor.Indent();
        }

        public void Comment()
        {
            this.textEditor.Comment();
        }

        public void Uncomment()
        {
            this.textEditor.Uncomment();
        }

        public bool ValidateNotEmpty(string fieldName, bool allowWhitespace, Action onEmpty)
        {
            // With allowWhitespace false, text such as "  " trims to empty and fails. With
            // allowWhitespace true, the same text passes and only truly empty text fails.
            if (string.IsNullOrEmpty(allowWhitespace ? this.Text : this.Text.Trim()))
            {
                if (onEmpty != null)
                {
                    // On failure, the callback runs first, then focus moves to the editor, then
                    // the warning names the field and the method returns false.
                    onEmpty();
                }
                this.textEditor.Focus();
                Dialogs.ShowWarning(fieldName + ResourceStrings.GetString(167757498), this);
                return false;
            }
            return true;
        }

        public string GetSelectedText()
        {
            return this.textEditor.GetSelectedText();
        }

        public string GetLineText()
        {
            return this.textEditor.GetLineText();
        }

        public void SetCaretLine(int line)
        {
            this.textEditor.SetCaretLine(line);
        }

        public void ClearSelection()
        {
            this.textEditor.ClearSelection();
        }

        public void HandleKey(Key key, bool shift, bool control)
        {
            // Keys that the core reports it cannot handle are ignored, and no state refresh
            // happens.
            if (this.textEditor.CanHandleKey(key) == false)
            {
                return;
            }
            bool boolean;
            // The core uses the out flag to report whether state needs refreshing, and UpdateState
            // runs only then.
            this.textEditor.HandleKey(key, shift, control, out boolean);
            if (boolean)
            {
                this.UpdateState();
            }
        }

        public void SetSelection(int start, int length)
        {
            this.textEditor.SetSelection(start, length);
        }

        public void ResetText()
        {
            this.textEditor.ResetText();
            this.UpdateState();
        }

        /// <summary>
        /// Hides the base Focus with new so calls on this type reach the core; a call through a
        /// UIElement reference still reaches the base method.
        /// </summary>
        public new void Focus()
        {
            this.textEditor.Focus();
        }

        public string GetSyntaxName()
        {
            return this.textEditor.GetSyntaxName();
        }

        public void SetSyntaxName(string syntaxName)
        {
            this.textEditor.SetSyntaxName(syntaxName);
        }

        public double ZoomLevel
        {
            get { return this.textEditor.GetZoomLevel(); }
            set { this.textEditor.SetZoomLevel(value); }
        }

        /// <summary>
        /// Raised from the core's events of the same names through the On... methods below.
        /// </summary>
        public event EventHandler TextChanged;
        public event CancelObjectEventHandler Canceling;
        public event ErrorEventHandler ErrorRaised;

        /// <summary>
        /// Built once from the constructor and attached to the core rather than to this control,
        /// with the comment commands, the clipboard and delete commands, and select all split into
        /// three groups by separators.
        /// </summary>
        void CreateContextMenu()
        {
            this.contextMenu = new ContextMenu();
            this.contextMenu.Opened += this.OnContextMenuOpened;
            this.commentMenuItem = ControlFactory.CreateMenuItem(ResourceStrings.GetString(167641550), (sender, e) => { this.Comment(); }, null, null);
            this.contextMenu.Items.Add(this.commentMenuItem);
            this.uncommentMenuItem = ControlFactory.CreateMenuItem(ResourceStrings.GetString(167641403), (sender, e) => { this.Uncomment(); }, null, null);
            this.contextMenu.Items.Add(this.uncommentMenuItem);
            this.contextMenu.Items.Add(new Separator());
            this.cutMenuItem = ControlFactory.CreateMenuItem(ResourceStrings.GetString(167641392), this.OnCutClick, null, null);
            this.contextMenu.Items.Add(this.cutMenuItem);
            this.copyMenuItem = ControlFactory.CreateMenuItem(ResourceStrings.GetString(167766807), this.OnCopyClick, null, null);
            this.contextMenu.Items.Add(this.copyMenuItem);
            this.pasteMenuItem = ControlFactory.CreateMenuItem(ResourceStrings.GetString(167641390), this.OnPasteClick, null, null);
            this.contextMenu.Items.Add(this.pasteMenuItem);
            this.deleteMenuItem = ControlFactory.CreateMenuItem(ResourceStrings.GetString(167641370), this.OnDeleteClick, null, null);
            this.contextMenu.Items.Add(this.deleteMenuItem);
            this.contextMenu.Items.Add(new Separator());
            this.selectAllMenuItem = ControlFactory.CreateMenuItem(ResourceStrings.GetString(167641365), (sender, e) => { this.SelectAll(); }, null, null);
            this.contextMenu.Items.Add(this.selectAllMenuItem);
            this.textEditor.ContextMenu = this.contextMenu;
        }

        protected void OnTextChanged(EventArgs e)
        {
            // The delegate is copied to a local before the null check, so a handler removed
            // between the check and the call can't lead to a null invocation.
            EventHandler eventHandler = this.TextChanged;
            if (eventHandler != null)
            {
                eventHandler(this, e);
            }
        }

        protected void OnCanceling(CancelObjectEventArgs e)
        {
            CancelObjectEventHandler cancelObjectEventHandler = this.Canceling;
            if (cancelObjectEventHandler != null)
            {
                cancelObjectEventHandler(this, e);
            }
        }

        protected void OnErrorRaised(ErrorEventArgs e)
        {
            ErrorEventHandler errorEventHandler = this.ErrorRaised;
            if (errorEventHandler != null)
            {
                errorEventHandler(this, e);
            }
        }

        /// <summary>
        /// Wraps the exception and message in ErrorEventArgs and raises ErrorRaised through the
        /// overload above.
        /// </summary>
        protected void OnErrorRaised(Exception exception, string message)
        {
            this.OnErrorRaised(new ErrorEventArgs(exception, message));
        }

        void OnEditorTextChanged(object _, EventArgs E)
        {
            // Passes the core's event args on unchanged; only the sender becomes this control.
            this.OnTextChanged(E);
        }

        void OnEditorCanceling(object _, CancelObjectEventArgs E)
        {
            this.OnCanceling(E);
        }

        void OnEditorErrorRaised(object _, ErrorEventArgs E)
        {
            this.OnErrorRaised(E);
        }

        void OnContextMenuOpened(object _, RoutedEventArgs E)
        {
            // Each item's state is recomputed on every open because it depends on the core's state
            // at that moment.
            this.commentMenuItem.IsEnabled = this.textEditor.CanComment();
            this.uncommentMenuItem.IsEnabled = this.textEditor.CanUncomment();
            this.cutMenuItem.IsEnabled = this.textEditor.CanCut();
            this.copyMenuItem.IsEnabled = this.textEditor.CanCopy();
            this.pasteMenuItem.IsEnabled = this.textEditor.CanPaste();
            this.deleteMenuItem.IsEnabled = this.textEditor.CanDelete();
            this.selectAllMenuItem.IsEnabled = this.textEditor.CanSelectAll();
        }

        void OnCutClick(object _, RoutedEventArgs E)
        {
            this.Cut();
        }

        void OnCopyClick(object _, RoutedEventArgs E)
        {
            this.Copy();
        }

        void OnPasteClick(object _, RoutedEventArgs E)
        {
            this.Paste();
        }

        void OnDeleteClick(object _, RoutedEventArgs E)
        {
            this.Delete();
        }
    }
}
