/*
 * Wraps a TextCore editing surface in a scroll host and exposes it as a WPF ContentControl,
 * handing document, selection, clipboard, undo, caret and font operations to the core. The
 * constructor links the core's change, changing and error callbacks to this control's TextChanged,
 * TextChanging and ErrorOccurred events, so subscribers receive core events re-raised with this
 * control as sender. A context menu is built once and attached to the core. Each time it opens,
 * its items are enabled or disabled from the Can* queries. In design mode the constructor returns
 * first, so the core and scroll host are never created.
 */
namespace Views
{
   using Morph.Wpf.Common.Utils;
   using System;
   using System.Windows;
   using System.Windows.Controls;
   using System.Windows.Input;
   using Key = System.Windows.Input.Key;
   using Morph.CSContracts;
   using System.Windows.Media;
   using System.IO;

   internal sealed class TextEditor : ContentControl
   {
      private ContextMenu contextMenu;
      /// <summary>
      /// Each menu item is kept in a field so OnContextMenuOpened can set its enabled state on
      /// every open.
      /// </summary>
      private MenuItem undoMenuItem, redoMenuItem, cutMenuItem, copyMenuItem, pasteMenuItem, deleteMenuItem, selectAllMenuItem;
      /// <summary>
      /// Readonly and assigned only in the constructor outside design mode; nearly every public
      /// member of this class goes straight to it.
      /// </summary>
      private readonly TextCore editor;
      private readonly ScrollHost scrollHost;

      public TextEditor()
      {
         if (WpfUtil.IsDesignMode()) return;

         // The wrapper itself never takes keyboard focus; FocusEditor and ValidateText focus the
         // inner core instead.
         Focusable = false;
         editor = new TextCore();
         // Core callbacks are subscribed before the scroll host is built, so every later core
         // event reaches this control's events.
         editor.juz(OnEditorTextChanged);
         editor.jvb(OnEditorTextChanging);
         editor.jvd((sender, args) => RaiseErrorOccurred(args));
         scrollHost = ControlFactory.huz(editor, true, null, ScrollBarVisibility.Auto, ScrollBarVisibility.Auto, null);
         // The host wraps the core, and the core is given the same host as its ScrollOwner,
         // linking the two in both directions.
         editor.ScrollOwner = scrollHost;
         Content = scrollHost;
         // FindResource throws if the key cannot be resolved, so construction fails when the
         // background resource is missing.
         Background = (Brush)FindResource(ResourceStrings.hzz(-1197611309));

         SizeChanged += OnSizeChanged;
         BuildContextMenu();
      }

      private void OnSizeChanged(object sender, SizeChangedEventArgs e)
      {
         if (editor.jss().mka()) editor.jua();
      }

      /// <summary>
      /// Returns an empty string rather than null when no document is installed.
      /// </summary>
      public string Text
      {
         get
         {
            return GetDocument() != null ? GetDocument().ToString() : string.Empty;
         }
         set
         {
            // The setter always installs a new document, but raises TextChanged only when the text
            // actually differs: assigning "abc" over "abc" replaces the document and raises
            // nothing.
            string old = Text;
            SetDocument(new TextDocument(value));
            if (old != Text) RaiseTextChanged(EventArgs.Empty);
         }
      }

      /// <summary>
      /// Assigning the empty string raises TextChanged only if there was text; ResetDocument then
      /// always calls NotifyChanged.
      /// </summary>
      public void ClearText()
      {
         Text = string.Empty;
         ResetDocument();
      }

      /// <summary>
      /// File.ReadAllText reads the whole file at once, and any I/O exception reaches the caller.
      /// This method raises no TextChanged event of its own.
      /// </summary>
      public void LoadFile(string path)
      {
         string s = File.ReadAllText(path);
         SetDocument(new TextDocument(s));
      }
      /// <summary>
      /// Writes nothing when no document is installed; otherwise File.WriteAllText replaces any
      /// existing file at the path.
      /// </summary>
      public void SaveFile(string path)
      {
         if (GetDocument() != null)
         {
            string s = GetDocument().ToString();
            File.WriteAllText(path, s);
         }
      }
      public TextDocument GetDocument()
      {
         return editor.jss();
      }
      public void SetDocument(TextDocument document)
      {
         editor.jst(document);
      }

      public bool IsReadOnly
      {
         get { return editor.jsu(); }
         set { editor.jsv(value); }
      }

      public bool IsUndoEnabled
      {
         get { return editor.jsf(); }
         set { editor.jsg(value); }
      }
      public bool HasUndoHistory()
      {
         return editor.jsw();
      }

      public void SetOverwriteMode(bool overwrite)
      {
         editor.jsx(overwrite);
      }
      public void NotifyChanged()
      {
         editor.jtn();
      }
      public void Undo()
      {
         editor.jua();
      }
      public void Redo()
      {
         editor.jub();
      }
      public void Cut()
      {
         editor.juh();
      }
      public void Copy()
      {
         editor.jui();
      }
      public void Paste()
      {
         editor.juj();
      }
      public void InsertText(string text)
      {
         editor.juk(text);
      }
      public void DeleteSelection()
      {
         editor.jul();
      }
      public void SelectAll()
      {
         editor.jur();
      }
      public void Indent()
      {
         editor.jus();
      }
      public void ResetUndo()
      {
         editor.juw();
      }
      public void Outdent()
      {
         editor.jux();
      }

      /// <summary>
      /// With allowWhitespace false, the text "   " trims to "" and fails; with true, the same text
      /// passes. On failure the callback runs first, then focus moves to the core, then the message
      /// names the field.
      /// </summary>
      public bool ValidateText(string fieldName, bool allowWhitespace, Action onEmpty)
      {
         if (string.IsNullOrEmpty(allowWhitespace ? Text : Text.Trim()))
         {
            if (onEmpty != null) onEmpty();
            editor.Focus();
            MessageDisplay.jdc(fieldName + ResourceStrings.hzz(-1197694964), this);
            return false;
         }

         return true;
      }

      public string GetSelectedText()
      {
         return editor.jtv();
      }
      public string GetCurrentLine()
      {
         return editor.jtw();
      }
      public void MoveCaret(int offset)
      {
         editor.jtl(offset);
      }
      public void ResetCaret()
      {
         editor.jth();
      }

      /// <summary>
      /// Keys the core does not accept are ignored. For accepted keys, NotifyChanged runs only when
      /// the core reports through the out flag that the key changed something.
      /// </summary>
      public void HandleKey(Key key, bool shift, bool control)
      {
         if (!editor.jtf(key)) return;

         editor.jtk(key, shift, control, out bool changed);

         if (changed) NotifyChanged();
      }

      public void SelectRange(int start, int length)
      {
         editor.jtx(start, length);
      }
      /// <summary>
      /// After the core reset, NotifyChanged runs so listeners on the core learn of it.
      /// </summary>
      public void ResetDocument()
      {
         editor.jty();
         NotifyChanged();
      }
      public void FocusEditor()
      {
         editor.Focus();
      }

      public string GetFontFamily()
      {
         return editor.jsn();
      }
      public void SetFontFamily(string fontFamily)
      {
         editor.jso(fontFamily);
      }
      public double ZoomLevel
      {
         get { return editor.jsp(); }
         set { editor.jsq(value); }
      }

      public bool CanUndo()
      {
         return editor.juu();
      }

      public bool CanRedo()
      {
         return editor.juv();
      }

      public bool CanCut()
      {
         return editor.juc();
      }

      public bool CanCopy()
      {
         return editor.jud();
      }

      public bool CanPaste()
      {
         return editor.jue();
      }
      public bool CanDelete()
      {
         return editor.juf();
      }

      public bool CanSelectAll()
      {
         return editor.juq();
      }
      /// <summary>
      /// Items in order are Undo, Redo, a separator, Cut, Copy, Paste, Delete, a separator and
      /// Select All. Each item calls the matching public method, either through a named handler or
      /// a lambda.
      /// </summary>
      private void BuildContextMenu()
      {
         contextMenu = new ContextMenu();
         contextMenu.Opened += OnContextMenuOpened;
         undoMenuItem = ControlFactory.hvd(ResourceStrings.hzz(-1197693045), OnUndoMenuClick, null, null);
         contextMenu.Items.Add(undoMenuItem);
         redoMenuItem = ControlFactory.hvd(ResourceStrings.hzz(-1197693328), OnRedoMenuClick, null, null);
         contextMenu.Items.Add(redoMenuItem);
         contextMenu.Items.Add(new Separator());
         cutMenuItem = ControlFactory.hvd(ResourceStrings.hzz(-1197708222), OnCutMenuClick, null, null);
         contextMenu.Items.Add(cutMenuItem);
         copyMenuItem = ControlFactory.hvd(ResourceStrings.hzz(-1197668591), OnCopyMenuClick, null, null);
         contextMenu.Items.Add(copyMenuItem);
         pasteMenuItem = ControlFactory.hvd(ResourceStrings.hzz(-1197668370), (sender, e) => Paste(), null, null);
         contextMenu.Items.Add(pasteMenuItem);
         deleteMenuItem = ControlFactory.hvd(ResourceStrings.hzz(-1197708216), (sender, e) => DeleteSelection(), null, null);
         contextMenu.Items.Add(deleteMenuItem);
         contextMenu.Items.Add(new Separator());
         selectAllMenuItem = ControlFactory.hvd(ResourceStrings.hzz(-1197708229), (sender, e) => SelectAll(), null, null);
         contextMenu.Items.Add(selectAllMenuItem);

         // The menu is attached to the inner core, the element that receives the user's clicks,
         // not to this wrapper.
         editor.ContextMenu = contextMenu;
      }

      /// <summary>
      /// Enabled states are recomputed on every open, so they match the current selection,
      /// clipboard and undo history at that moment.
      /// </summary>
      private void OnContextMenuOpened(object sender, RoutedEventArgs e)
      {
         undoMenuItem.IsEnabled = CanUndo();
         redoMenuItem.IsEnabled = CanRedo();
         cutMenuItem.IsEnabled = CanCut();
         copyMenuItem.IsEnabled = CanCopy();
         pasteMenuItem.IsEnabled = CanPaste();
         deleteMenuItem.IsEnabled = CanDelete();
         selectAllMenuItem.IsEnabled = CanSelectAll();
      }
      /// <summary>
      /// Undoes the last edit.
      /// </summary>
      private void OnUndoMenuClick(object sender, RoutedEventArgs e)
      {
         Undo();
      }
      private void OnRedoMenuClick(object sender, RoutedEventArgs e)
      {
         // Redoes the last undone edit.
         Redo();
      }
      private void OnCutMenuClick(object sender, RoutedEventArgs e)
      {
         Cut();
      }
      private void OnCopyMenuClick(object sender, RoutedEventArgs e)
      {
         Copy();
      }

      public event EventHandler TextChanged;

      public event CancelObjectEventHandler TextChanging;

      public event BrowserErrorHandler ErrorOccurred;

      protected void RaiseTextChanged(EventArgs e)
      {
         TextChanged?.Invoke(this, e);
      }

      /// <summary>
      /// The same args instance goes to subscribers that the core passed in, so a change a handler
      /// makes to it is visible to the core.
      /// </summary>
      protected void RaiseTextChanging(CancelObjectEventArgs e)
      {
         TextChanging?.Invoke(this, e);
      }

      protected void RaiseErrorOccurred(BrowserErrorArgs args)
      {
         ErrorOccurred?.Invoke(this, args);
      }
      /// <summary>
      /// Convenience overload that packs the exception and message into a BrowserErrorArgs and
      /// raises through the overload above.
      /// </summary>
      protected void RaiseErrorOccurred(Exception exception, string message)
      {
         RaiseErrorOccurred(new BrowserErrorArgs(exception, message));
      }
      private void OnEditorTextChanged(object sender, EventArgs e)
      {
         RaiseTextChanged(e);
      }
      private void OnEditorTextChanging(object sender, CancelObjectEventArgs e)
      {
         RaiseTextChanging(e);
      }
   }
}
