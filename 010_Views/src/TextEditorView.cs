/*
 * Shows and edits a TextDocument on a WPF canvas laid out as a grid of fixed-size character cells.
 * The view is its own IScrollInfo, so the scroll offset, extent and viewport are counted in rows
 * and columns, not pixels. Mouse, keyboard and text-composition input move a CaretLocator and a
 * CellRange selection. Each edit goes through the document, is recorded in NavigationHistory for
 * undo and redo, and then the view refreshes its metrics, scrolls the caret into view and raises
 * the document-changed handlers. OnRender paints only the rows and columns that
 * UpdateViewportBounds computed, so any change to the offset or content must update those metrics
 * before the next paint. Most operations catch their exceptions and pass them to the error
 * handlers instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Morph.CSContracts;
using Morph.CSContracts.Util;
using Morph.Wpf.Common.Utils;
using Views;

#pragma warning disable CS0108

/// <summary>
/// Элемент формула как редактор.
/// </summary>
internal sealed class TextEditorView : AutoSizeCanvas, IScrollInfo
{
    #region Поля

    /// <summary>
    /// When true, Enter appends spaces equal to the current row's leading whitespace, but only on
    /// rows that begin with the auto-indent resource prefix (see OnKeyDown).
    /// </summary>
    private bool autoIndent;

    private bool readOnly;

    private bool wordWrap;

    private string fontFamily;

    private double fontSize;

    /// <summary>
    /// Pixel height of one row, measured from a sample string in UpdateFontMetrics; every
    /// conversion between pixels and row numbers divides or multiplies by it.
    /// </summary>
    private double lineHeight;

    /// <summary>
    /// Pixel width of one column, also set by UpdateFontMetrics; used for hit testing, caret
    /// placement, selection rectangles and the wrap width.
    /// </summary>
    private double charWidth;

    /// <summary>
    /// Number of whole rows that fit in the viewport (the floor of ViewportHeight); PageUp and
    /// PageDown move the caret by this many rows.
    /// </summary>
    private int viewportRowCount;

    /// <summary>
    /// Number of whole columns that fit in the viewport; EnsureCaretVisible and auto-scroll use it
    /// to find the right edge.
    /// </summary>
    private int viewportColumnCount;

    /// <summary>
    /// Row shown at the top, which is the vertical offset truncated to an integer; recomputed by
    /// UpdateViewportBounds.
    /// </summary>
    private int firstVisibleRow;

    /// <summary>
    /// Last fully visible row, clamped to the last document row, so it is -1 for an empty document.
    /// </summary>
    private int lastVisibleRow;

    /// <summary>
    /// Column shown at the left edge; OnRender starts every row's text at this column.
    /// </summary>
    private int firstVisibleColumn;

    /// <summary>
    /// Column at the right edge, clamped to the longest line length minus one.
    /// </summary>
    private int lastVisibleColumn;

    /// <summary>
    /// Last row that OnRender paints; it can be one past lastVisibleRow so that a partly visible
    /// bottom row is still drawn.
    /// </summary>
    private int lastRenderedRow;

    /// <summary>
    /// Number of columns painted per row; it is one more than viewportColumnCount when the viewport
    /// ends in a partial column.
    /// </summary>
    private int renderedColumnCount;

    /// <summary>
    /// Scroll position in cells: X is a column and Y is a row. It may hold a fractional value after
    /// ScrollTo clamps it to the extent.
    /// </summary>
    private Point scrollOffset = new Point(0, 0);

    /// <summary>
    /// Scrollable size in cells: the longest line plus one by the line count plus one (see
    /// UpdateExtent).
    /// </summary>
    private Size extent = new Size(0, 0);

    /// <summary>
    /// Visible size in cells, derived in MeasureOverride from the available pixel size and the cell
    /// size.
    /// </summary>
    private Size viewport = new Size(0, 0);

    private TextDocument document = null;

    /// <summary>
    /// Current caret; edits and navigation change it in place or replace it with a new locator.
    /// </summary>
    private CaretLocator caret = null;

    /// <summary>
    /// Current selection. When nothing is selected it is a single-cell range at the caret, which is
    /// why so many checks call IsSingleCell instead of testing for null.
    /// </summary>
    private CellRange selection = null;

    /// <summary>
    /// Extra ranges drawn as thin underlines. Every edit, undo and redo clears them.
    /// </summary>
    private List<CellRange> highlights = new List<CellRange>();

    /// <summary>
    /// Toggles the caret adorner's visibility on each tick to make the caret blink; UpdateCaret
    /// restarts it.
    /// </summary>
    private readonly System.Windows.Threading.DispatcherTimer caretTimer;

    private VerticalLineAdorner caretAdorner;

    /// <summary>
    /// While it runs during a mouse drag or a drag-over, each tick scrolls one cell in the
    /// directions held in autoScrollVertical and autoScrollHorizontal.
    /// </summary>
    private System.Windows.Threading.DispatcherTimer autoScrollTimer;

    /// <summary>
    /// Vertical auto-scroll step per tick: -1, 0 or +1, set by UpdateAutoScroll from the pointer
    /// position.
    /// </summary>
    private int autoScrollVertical;

    private int autoScrollHorizontal;

    /// <summary>
    /// Undo and redo stack; the commands recorded in it receive this view together with the scroll
    /// offsets before and after the edit.
    /// </summary>
    private readonly NavigationHistory history;

    private bool canVerticallyScroll = false;

    private bool canHorizontallyScroll = false;

    /// <summary>
    /// ScrollViewer hosting the view; WPF sets it through the IScrollInfo.ScrollOwner property.
    /// </summary>
    private ScrollViewer scrollOwner = null;

    /// <summary>
    /// Fill used for the selected part of each row in OnRender.
    /// </summary>
    private Brush selectionBrush;

    private Brush highlightBrush;

    private Brush backgroundBrush;

    private Brush readOnlyBackgroundBrush;

    /// <summary>
    /// Multicast delegate for document changes; AddDocumentChangedHandler and
    /// RemoveDocumentChangedHandler update it atomically.
    /// </summary>
    private EventHandler documentChanged = null;

    /// <summary>
    /// Handlers called before typed text is inserted; any of them can cancel the insertion through
    /// CancelObjectEventArgs.
    /// </summary>
    private CancelObjectEventHandler textInserting = null;

    private ErrorEventHandler error = null;
    #endregion

    #region Конструкторы

    /// <summary>
    /// Создание.
    /// </summary>
    public TextEditorView()
    {
        // In the designer the constructor stops here, so the view has no timers, no history and no
        // document.
        if (WpfUtil.IsDesignMode())
        {
            return;
        }

        // Typed characters arrive through this handler rather than OnKeyDown; OnKeyDown only
        // handles keys that edit or navigate.
        TextCompositionManager.AddTextInputHandler(this, OnTextComposition);
        {
            // The element must be focusable to receive keyboard input; OnMouseDown gives it focus.
            base.Focusable = true;
            base.FocusVisualStyle = null;
            // Needed for the OnDragEnter, OnDragOver and OnDragLeave handlers to be called.
            base.AllowDrop = true;
            base.SnapsToDevicePixels = true;
            base.UseLayoutRounding = true;
        }
        TextOptions.SetTextRenderingMode(this, TextRenderingMode.Auto);
        TextOptions.SetTextFormattingMode(this, TextFormattingMode.Display);
        TextOptions.SetTextHintingMode(this, TextHintingMode.Fixed);
        fontFamily = ResourceStrings.ResolveString(548628703);
        fontSize = 16;

        // Must run before anything converts between pixels and cells, since the cell size starts
        // at zero.
        UpdateFontMetrics();
        LoadBrushes();

        // The scroll owner is wired up on Loaded because it is not yet assigned while the
        // constructor runs.
        Loaded += OnLoaded;
        caretTimer = ControlFactory.CreateTimer(500, false, OnCaretTimer);
        autoScrollTimer = ControlFactory.CreateTimer(100, false, OnAutoScrollTimer);

        // History is created before SetDocument because SetDocument clears it.
        history = new NavigationHistory(this);

        // Starting with an empty document means the document, caret and selection are not null
        // once construction finishes.
        SetDocument(new TextDocument(string.Empty));
    }
    #endregion

    #region Свойства

    /// <summary>
    /// Автоматический отступ новой строки.
    /// </summary>
    public bool GetAutoIndent()
    {
        return autoIndent;
    }
    public void SetAutoIndent(bool value)
    {
        autoIndent = value;
    }

    public double GetLineHeight()
    {
        return lineHeight;
    }
    private void SetLineHeight(double value)
    {
        lineHeight = value;
    }

    public double GetCharWidth()
    {
        return charWidth;
    }
    private void SetCharWidth(double value)
    {
        charWidth = value;
    }

    /// <summary>
    /// Семейство шрифтов.
    /// </summary>
    public string GetFontFamily()
    {
        return fontFamily;
    }
    public void SetFontFamily(string value)
    {
        fontFamily = value;
        // Recomputes the cell size; the new size is used in pixel conversions from the next
        // measure or render onward.
        UpdateFontMetrics();
    }

    /// <summary>
    /// Размер шрифта.
    /// </summary>
    public double GetFontSize()
    {
        return fontSize;
    }
    public void SetFontSize(double value)
    {
        fontSize = value;
        UpdateFontMetrics();
    }

    /// <summary>
    /// Measures a sample string with a 1000 by 1000 limit. Its height becomes the row height and
    /// its full width becomes the column width, so the sample's width counts as one column.
    /// </summary>
    private void UpdateFontMetrics()
    {
        FormattedText sample = CreateFormattedText(ResourceStrings.ResolveString(548628688), GetFontFamily(), GetFontSize(), 1000, 1000, Brushes.Black);
        SetLineHeight(sample.Height);
        SetCharWidth(sample.Width);
    }

    public TextDocument GetDocument()
    {
        return document;
    }
    public void SetDocument(TextDocument value)
    {
        // A null value is stored but nothing else is reset, and most members then fail on the null
        // document.
        document = value;
        if (document != null)
        {
            // The document carries the wrap flag itself, so it has to match the view's mode before
            // reflowing.
            document.SetIsWrapped(IsWordWrap());
            // Commands recorded for the previous document are discarded so that undo cannot apply
            // them to the new one.
            history.ClearHistory();
            caret = new CaretLocator(document);
            // The selection collapses to the caret, which a new CaretLocator places at the start.
            selection = new CellRange(document, caret.GetRowIndex(), caret.GetColumnIndex());
            // Scrolling back to the origin resets both offsets and recomputes the visible rows.
            ScrollTo(0, 0);
            UpdateCaret(true);
            if (document.GetIsWrapped())
            {
                // Wrapped documents are re-split to the viewport width. ReflowDocument returns
                // early until the viewport has a width, and OnLoaded retries then.
                ReflowDocument();
            }
            else
            {
                RefreshView();
            }
        }
    }

    public bool IsWordWrap()
    {
        return wordWrap;
    }
    public void SetWordWrap(bool value)
    {
        // Setting the same value does nothing, so no reflow or unwrap happens.
        if (wordWrap == value)
        {
            return;
        }
        wordWrap = value;
        if (GetDocument() != null)
        {
            // The document flag is changed first, because ReflowDocument returns when the flag is
            // off and UnwrapDocument returns when it is on.
            GetDocument().SetIsWrapped(wordWrap);
        }
        if (wordWrap)
        {
            ReflowDocument();
        }
        else
        {
            UnwrapDocument();
        }
    }

    /// <summary>
    /// Режим только для чтения.
    /// </summary>
    public bool IsReadOnly()
    {
        return readOnly;
    }
    public void SetReadOnly(bool value)
    {
        readOnly = value;
        // A repaint is needed because OnRender chooses the background brush from the read-only
        // flag.
        base.InvalidateVisual();
    }
    #endregion

    #region Обработчики событий UI

    /// <summary>
    /// Обработка события загрузки элемента.
    /// </summary>
    private void OnLoaded(object sender, EventArgs e)
    {
        // Since offsets are counted in cells, a small change of 1 scrolls exactly one row or one
        // column.
        GetScrollOwnerAdapter().VerticalSmallChange = 1;
        GetScrollOwnerAdapter().HorizontalSmallChange = 1;

        // Unsubscribing before subscribing keeps the handler attached only once if Loaded is
        // raised again.
        GetScrollOwnerAdapter().ScrollChanged -= OnScrollOwnerScrollChanged;
        GetScrollOwnerAdapter().ScrollChanged += OnScrollOwnerScrollChanged;

        // The caret goes back to the start, but the selection is left as it was.
        caret = new CaretLocator(GetDocument(), 0, 0);

        UpdateCaret(false);

        // The viewport width is known after layout, so a pending wrap can now be applied.
        if (wordWrap)
        {
            ReflowDocument();
        }
    }

    private void OnScrollOwnerScrollChanged(object scrollSender, ScrollChangedEventArgs args)
    {
        InvalidateVisual();
        // The caret adorner's position depends on the first visible row and column, so it is
        // rebuilt after every scroll.
        UpdateCaret(true);
    }

    private CaretLocator GetCaretFromPoint(Point point)
    {
        // An empty document has no row to clamp to, so a default locator is returned.
        if (GetLineCount() == 0)
        {
            return new CaretLocator(GetDocument());
        }

        // The row uses floor and the column uses round, so a click on the right half of a
        // character places the caret after it. Example: with a 20-pixel row height, an 8-pixel
        // column width and offsets (3, 100.4), the point (13, 45) gives row 2 + 100.4, truncated
        // to 102, and column round(1.625) + 3 = 5.
        int row = (int)(Math.Floor(point.Y / GetLineHeight()) + VerticalOffset);
        int column = (int)(Math.Round(point.X / GetCharWidth()) + HorizontalOffset);

        // Clicks below the last row land on the last row, and clicks above the first row land on
        // row 0.
        Morph.CSContracts.Util.NumberUtil.MakeBetween(ref row, 0, GetLineCount() - 1);

        TextSegmentList segment = GetDocument().GetSegments()[row];

        // The column may equal the row length, which puts the caret after the last character.
        Morph.CSContracts.Util.NumberUtil.MakeBetween(ref column, 0, segment.GetTotalLength());

        return new CaretLocator(GetDocument(), row, column);
    }

    /// <summary>
    /// Обработка события таймера автоскроллинга при перетаскивании выделения.
    /// </summary>
    private void OnAutoScrollTimer(object sender, EventArgs e)
    {
        // The timer keeps ticking while the pointer is inside the viewport, but it does nothing
        // until a direction is set.
        if (autoScrollVertical == 0 && autoScrollHorizontal == 0)
        {
            return;
        }

        if (autoScrollVertical != 0)
        {
            // Each step goes through ScrollTo, so scrolling stops at the edges of the extent.
            SetVerticalOffset(VerticalOffset + autoScrollVertical);
        }

        if (autoScrollHorizontal != 0)
        {
            SetHorizontalOffset(HorizontalOffset + autoScrollHorizontal);
        }
    }

    private void UpdateAutoScroll(Point point)
    {
        // The scroll bands are one row high at the top and bottom. Example: with a 20-pixel row
        // height and viewportRowCount 10, y < 20 scrolls up, y > 180 scrolls down, and anything
        // between stops vertical scrolling.
        if (point.Y < GetLineHeight())
        {
            autoScrollVertical = -1;
        }
        else if (point.Y > (viewportRowCount - 1) * GetLineHeight())
        {
            autoScrollVertical = +1;
        }
        else
        {
            autoScrollVertical = 0;
        }

        // The horizontal bands are two columns wide on the left and start two columns before
        // viewportColumnCount on the right.
        if (point.X < (GetCharWidth() * 2))
        {
            autoScrollHorizontal = -1;
        }
        else if (point.X > (viewportColumnCount - 2) * GetCharWidth())
        {
            autoScrollHorizontal = 1;
        }
        else
        {
            autoScrollHorizontal = 0;
        }
    }

    /// <summary>
    /// Обработка события нажатия кнопки мыши.
    /// </summary>
    protected override void OnMouseDown(MouseButtonEventArgs e)
    {
        // Focus is taken first so that later key presses reach OnKeyDown.
        base.Focus();

        bool isShift = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);

        if (e.LeftButton == MouseButtonState.Pressed)
        {
            Point position = e.GetPosition(this);
            // The caret position before the click is kept as the anchor for a Shift-click
            // selection.
            CaretLocator previousCaret = caret.Clone();

            caret = GetCaretFromPoint(position);

            if (e.ClickCount == 1)
            {
                // Capturing the mouse lets OnMouseMove keep extending the selection when the
                // pointer leaves the element. OnMouseUp releases the capture and stops the
                // auto-scroll timer.
                CaptureMouse();
                autoScrollTimer.Start();

                if (isShift)
                {
                    // Shift-click selects from the old caret to the clicked cell. The ends are
                    // kept in the order they were given.
                    selection = new CellRange(GetDocument(), previousCaret.GetRowIndex(), previousCaret.GetColumnIndex(), caret.GetRowIndex(), caret.GetColumnIndex());
                    selection.GetNormalized();
                }
                else
                {
                    selection = new CellRange(GetDocument(), caret.GetRowIndex(), caret.GetColumnIndex());
                }

                UpdateCaret(true);
                RefreshView();
            }
            else if (e.ClickCount == 2)
            {
                // A double click follows a single click that has already moved the caret, so the
                // word is taken at the clicked position.
                SelectWordAtCaret();
            }
        }

        base.OnMouseDown(e);
    }

    /// <summary>
    /// Обработка события перемещения мыши.
    /// </summary>
    protected override void OnMouseMove(MouseEventArgs e)
    {
        // Only a drag that started with a single click in this view has the mouse captured, so
        // plain hovering does nothing.
        if (e.LeftButton == MouseButtonState.Pressed && base.IsMouseCaptured)
        {
            Point position = e.GetPosition(this);
            caret = GetCaretFromPoint(position);

            UpdateCaret(true);

            // The selection keeps its anchor and moves only its end to the pointer's cell.
            if (selection.GetStartColumn() > -1 && selection.GetStartRow() > -1)
            {
                selection.SetEndRow(caret.GetRowIndex());
                selection.SetEndColumn(caret.GetColumnIndex());
                selection.UnlockEnds();
            }

            InvalidateVisual();
            // The auto-scroll direction follows the pointer, so dragging near an edge keeps
            // scrolling while the timer ticks.
            UpdateAutoScroll(position);
        }

        base.OnMouseMove(e);
    }

    /// <summary>
    /// Обработка события отпускания кнопки мыши.
    /// </summary>
    protected override void OnMouseUp(MouseButtonEventArgs e)
    {
        ReleaseMouseCapture();
        autoScrollTimer.Stop();

        // Both directions are reset so that a later drag-enter or mouse-down does not start
        // scrolling immediately.
        autoScrollHorizontal = 0;
        autoScrollVertical = 0;

        InvalidateVisual();

        base.OnMouseUp(e);
    }

    /// <summary>
    /// Обработка события нажатия клавиши клавиатуры.
    /// </summary>
    protected override void OnKeyDown(KeyEventArgs e)
    {
        // Ctrl becomes byToken and Shift becomes extendSelection for navigation keys.
        bool isControl = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
        bool isShift = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
        bool refresh;
        Key key;

        key = e.Key;

        // For a dead key the real key is read from DeadCharProcessedKey, so it is matched like a
        // normal key.
        if (key == Key.DeadCharProcessed)
        {
            key = e.DeadCharProcessedKey;
        }

        // The order of checks matters. Clipboard shortcuts and Ctrl commands are handled before
        // navigation, so for example Ctrl+Insert copies instead of falling through to the key
        // branches below.
        if (IsShortcutKey(key))
        {
            ApplyShortcutKey(key);
            e.Handled = true;
            return;
        }
        if (IsCommandKey(key))
        {
            ApplyCommandKey(key);
            e.Handled = true;
            return;
        }
        if (IsNavigationKey(key))
        {
            ApplyNavigationKey(key, isShift, isControl, out refresh);

            if (refresh)
            {
                RefreshView();
            }

            e.Handled = true;
            return;
        }
        // Backspace or Delete with a non-empty selection removes the whole selection instead of
        // one character.
        if (IsDeleteSelectionKey(key))
        {
            DeleteSelection();
            e.Handled = true;
            return;
        }
        // Modifier, Caps Lock and Escape keys return without being handled and without calling the
        // base handler.
        if (IsIgnoredKey(key))
        {
            return;
        }

        if (key == Key.Delete)
        {
            DeleteNextCharacter();
            e.Handled = true;
        }
        else if (key == Key.Back)
        {
            DeletePreviousCharacter();
            e.Handled = true;
        }
        else if (key == Key.Tab)
        {
            if (!isShift)
            {
                // Tab inserts the tab resource text when the selection is a single cell or
                // IsSameSheet is true. Otherwise every selected line is indented.
                if (selection.IsSingleCell() || selection.IsSameSheet())
                {
                    InsertText(ResourceStrings.ResolveString(548538600));
                }
                else
                {
                    IndentSelection();
                }
            }
            else
            {
                // Shift+Tab always outdents, even when nothing is selected; OutdentSelection then
                // works on the caret's line.
                OutdentSelection();
            }
            e.Handled = true;
        }
        else if (key == Key.Enter)
        {
            // The line-break text comes from resources. Auto-indent appends spaces only when the
            // current row starts with the indent-prefix resource string.
            string text = ResourceStrings.ResolveString(548604065);
            if (GetAutoIndent())
            {
                TextSegmentList segment = GetDocument().GetSegments()[caret.GetRowIndex()];
                if (segment.Text.StartsWith(ResourceStrings.ResolveString(548604189)))
                {
                    text += new string(' ', GetIndentDepth(segment.Text));
                }
            }
            InsertText(text);
            e.Handled = true;
        }

        // The base handler still runs after Delete, Backspace, Tab and Enter, and for any key not
        // matched above, such as letters whose text comes through OnTextComposition.
        base.OnKeyDown(e);
    }

    private void OnTextComposition(object sender, TextCompositionEventArgs e)
    {
        // Control characters below space, such as those produced by Enter, Tab and Backspace, are
        // swallowed here because OnKeyDown already handles those keys.
        if (e.Text.Any(s => s < ' '))
        {
            e.Handled = true;
            return;
        }

        string value = e.Text;

        CancelObjectEventArgs insertingArgs = new CancelObjectEventArgs(value);
        // Text-inserting handlers see the text first and can cancel it. Paste and programmatic
        // InsertText calls skip this step.
        OnTextInserting(insertingArgs);

        if (!insertingArgs.Cancel)
        {
            InsertText(value);
        }

        e.Handled = true;
    }

    private int GetIndentDepth(string text)
    {
        // The number of leading whitespace characters. Example: "   x" gives 4 - 1 = 3.
        return text.Length - text.TrimStart().Length;
    }
    #endregion

    #region Тестирование нажатий

    private bool IsShortcutKey(Key key)
    {
        bool ctrl = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
        bool shift = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
        // Any Ctrl+Shift combination is excluded, so Ctrl+Shift+V, for example, falls through to
        // the later checks.
        if (ctrl & shift)
        {
            return false;
        }

        // Ctrl+X, Ctrl+C, Ctrl+V and Ctrl+Insert are the clipboard shortcuts; Shift+Delete and
        // Shift+Insert are also accepted below.
        if (ctrl && (key == Key.X || key == Key.C || key == Key.V || key == Key.Insert))
        {
            return true;
        }
        if (shift && (key == Key.Delete || key == Key.Insert))
        {
            return true;
        }

        return false;
    }

    private bool IsCommandKey(Key key)
    {
        bool ctrl = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);

        // Ctrl+A, Ctrl+Z and Ctrl+Y count as commands whether or not Shift is held.
        if (ctrl && (key == Key.A || key == Key.Z || key == Key.Y))
        {
            return true;
        }

        return false;
    }

    public bool IsNavigationKey(Key key)
    {
        if (key == Key.Right || key == Key.Left || key == Key.Up || key == Key.Down || key == Key.PageDown || key == Key.PageUp || key == Key.Home || key == Key.End)
        {
            return true;
        }

        return false;
    }

    private bool IsIgnoredKey(Key key)
    {
        if (key == Key.LeftShift || key == Key.RightShift || key == Key.LeftCtrl || key == Key.RightCtrl || key == Key.LeftAlt || key == Key.RightAlt)
        {
            return true;
        }

        if (key == Key.CapsLock || key == Key.Escape)
        {
            return true;
        }

        return false;
    }
    #endregion

    #region Выполнение действий с нажатиями

    public void EnsureCaretVisible()
    {
        // A value of -1 means that axis does not need to scroll.
        double horizontal = -1;
        double vertical = -1;

        // A caret at or left of the first visible column becomes the left edge; a caret at or past
        // the right edge scrolls so that it is viewportColumnCount columns from the left. Example:
        // 40 columns and caret column 50 give offset 10.
        if (caret.GetColumnIndex() <= firstVisibleColumn)
        {
            horizontal = caret.GetColumnIndex();
        }
        else if (caret.GetColumnIndex() >= lastVisibleColumn)
        {
            horizontal = caret.GetColumnIndex() - viewportColumnCount;
        }

        if (caret.GetRowIndex() < firstVisibleRow)
        {
            vertical = caret.GetRowIndex();
        }
        else if (caret.GetRowIndex() > lastVisibleRow)
        {
            // A caret below the viewport becomes the last full row. Example: 20 visible rows and
            // caret row 25 give offset 6, so rows 6 to 25 are shown.
            vertical = caret.GetRowIndex() - viewportRowCount + 1;
        }

        // Both axes are combined into one ScrollTo call, which rounds the offsets and clamps them
        // to the extent.
        if (horizontal > -1 && vertical > -1)
        {
            ScrollTo(horizontal, vertical);
        }
        else if (horizontal > -1)
        {
            SetHorizontalOffset(horizontal);
        }
        else if (vertical > -1)
        {
            SetVerticalOffset(vertical);
        }

        // The caret adorner is rebuilt after scrolling because its pixel position depends on the
        // new first visible row and column.
        caret.ComputeCaretOffset();
        UpdateCaret(true);
    }

    private void ApplyShortcutKey(Key key)
    {
        bool ctrl = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
        bool shift = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
        // This repeats the exclusion in IsShortcutKey, so Ctrl+Shift never reaches the ctrl or
        // shift branches here.
        if (ctrl & shift)
        {
            return;
        }

        if (ctrl)
        {
            if (key == Key.X)
            {
                CutSelection();
            }
            else if (key == Key.C || key == Key.Insert)
            {
                CopySelection();
            }
            else if (key == Key.V)
            {
                PasteFromClipboard();
            }
        }
        // Ctrl together with Shift has already returned, so at most one of the two branches runs.
        if (shift)
        {
            if (key == Key.Delete)
            {
                CutSelection();
            }
            else if (key == Key.Insert)
            {
                PasteFromClipboard();
            }
        }
    }

    private void ApplyCommandKey(Key key)
    {
        bool ctrl = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
        if (ctrl)
        {
            if (key == Key.A)
            {
                // Ctrl+A selects the whole document through RestoreSelection.
                RestoreSelection();
            }
            else if (key == Key.Z)
            {
                Undo();
            }
            else if (key == Key.Y)
            {
                Redo();
            }
        }
    }

    /// <summary>
    /// Moves the caret for one navigation key. extendSelection keeps the selection anchor and moves
    /// its end; byToken jumps by tokens for Left and Right. refresh tells the caller whether a
    /// repaint is needed.
    /// </summary>
    public void ApplyNavigationKey(Key key, bool extendSelection, bool byToken, out bool refresh)
    {
        refresh = false;
        try
        {
            TextSegmentList segment = null;

            // Moving without Shift drops an existing selection. ApplyHighlight is called on it and
            // a repaint is requested, because the range is replaced below.
            if (!extendSelection && !selection.IsSingleCell())
            {
                selection.ApplyHighlight();
                refresh = true;
            }
            switch (key)
            {
                case Key.Right:
                    if (!byToken)
                    {
                        // Moving right past the end of a row goes to column 0 of the next row. On
                        // the last row the caret stays at the row's end. The document's
                        // GetTotalLength is its row count.
                        caret.SetColumnIndex(caret.GetColumnIndex() + 1);
                        segment = GetDocument().GetSegments()[caret.GetRowIndex()];
                        if (caret.GetColumnIndex() > segment.GetTotalLength())
                        {
                            if (caret.GetRowIndex() == GetDocument().GetTotalLength() - 1)
                            {
                                caret.SetColumnIndex(segment.GetTotalLength());
                            }
                            else
                            {
                                caret.SetColumnIndex(0);
                                caret.SetRowIndex(caret.GetRowIndex() + 1);
                            }
                        }
                    }
                    else
                    {
                        // By token: first jump to the end of the current token; if the caret is
                        // already there, jump to the end of the next token; if there is none, go
                        // to the start of the next row.
                        TextBuffer token = caret.GetCurrentToken();
                        if (token != null)
                        {
                            int tokenEnd = token.GetContext().GetEndOffset(token);

                            if (caret.GetColumnIndex() != tokenEnd)
                            {
                                caret.SetColumnIndex(tokenEnd);
                            }
                            else
                            {
                                token = token.GetContext().GetNextSegment(token);

                                if (token != null)
                                {
                                    //след. элемент
                                    caret.SetColumnIndex(token.GetContext().GetEndOffset(token));
                                }
                                else if (caret.GetRowIndex() < GetDocument().GetTotalLength() - 1)
                                {
                                    caret.SetColumnIndex(0);
                                    caret.SetRowIndex(caret.GetRowIndex() + 1);
                                }
                            }
                        }
                        else if (caret.GetRowIndex() < GetDocument().GetTotalLength() - 1)
                        {
                            caret.SetColumnIndex(0);
                            caret.SetRowIndex(caret.GetRowIndex() + 1);
                        }
                    }

                    break;
                case Key.Left:
                    if (!byToken)
                    {
                        // Moving left before column 0 goes to the end of the previous row. On row
                        // 0 the caret stays at column 0.
                        caret.SetColumnIndex(caret.GetColumnIndex() - 1);
                        if (caret.GetColumnIndex() < 0)
                        {
                            if (caret.GetRowIndex() == 0)
                            {
                                caret.SetColumnIndex(0);
                            }
                            else
                            {
                                caret.SetRowIndex(caret.GetRowIndex() - 1);
                                segment = GetDocument().GetSegments()[caret.GetRowIndex()];
                                caret.SetColumnIndex(segment.Text.Length);
                            }
                        }
                    }
                    else
                    {
                        // By token, mirroring Right: first the current token's start, then the
                        // previous token's start, then the end of the previous row.
                        TextBuffer token = caret.GetCurrentToken();
                        if (token != null)
                        {
                            int tokenStart = token.GetContext().GetOffset(token);

                            if (caret.GetColumnIndex() != tokenStart)
                            {
                                caret.SetColumnIndex(tokenStart);
                            }
                            else
                            {
                                token = token.GetContext().GetPreviousSegment(token);

                                if (token != null)
                                {
                                    //пред. элемент
                                    caret.SetColumnIndex(token.GetContext().GetOffset(token));
                                }
                                else if (caret.GetRowIndex() > 0)
                                {
                                    caret.SetRowIndex(caret.GetRowIndex() - 1);
                                    segment = GetDocument().GetSegments()[caret.GetRowIndex()];
                                    caret.SetColumnIndex(segment.Text.Length);
                                }
                            }
                        }
                        else if (caret.GetRowIndex() > 0)
                        {
                            caret.SetRowIndex(caret.GetRowIndex() - 1);
                            segment = GetDocument().GetSegments()[caret.GetRowIndex()];
                            caret.SetColumnIndex(segment.Text.Length);
                        }
                    }

                    break;
                case Key.Down:

                    // Down clamps the row to the last row and the column to the new row's length,
                    // so moving down from a long row onto a short one lands at the short row's
                    // end.
                    caret.SetRowIndex(caret.GetRowIndex() + 1);
                    if (caret.GetRowIndex() > GetDocument().GetTotalLength() - 1)
                    {
                        caret.SetRowIndex(GetDocument().GetTotalLength() - 1);
                    }
                    segment = GetDocument().GetSegments()[caret.GetRowIndex()];
                    if (caret.GetColumnIndex() > segment.GetTotalLength())
                    {
                        caret.SetColumnIndex(segment.GetTotalLength());
                    }
                    EnsureCaretVisible();

                    break;
                case Key.Up:

                    caret.SetRowIndex(caret.GetRowIndex() - 1);
                    if (caret.GetRowIndex() < 0)
                    {
                        caret.SetRowIndex(0);
                    }
                    segment = GetDocument().GetSegments()[caret.GetRowIndex()];
                    if (caret.GetColumnIndex() > segment.GetTotalLength())
                    {
                        caret.SetColumnIndex(segment.GetTotalLength());
                    }

                    break;
                case Key.PageDown:

                    // PageDown moves by whole visible rows. Example: caret row 15 with 20 visible
                    // rows in a 30-row document gives 35, clamped to 29.
                    caret.SetRowIndex(caret.GetRowIndex() + viewportRowCount);
                    if (caret.GetRowIndex() > GetDocument().GetTotalLength() - 1)
                    {
                        caret.SetRowIndex(GetDocument().GetTotalLength() - 1);
                    }
                    segment = GetDocument().GetSegments()[caret.GetRowIndex()];
                    if (caret.GetColumnIndex() > segment.GetTotalLength())
                    {
                        caret.SetColumnIndex(segment.GetTotalLength());
                    }

                    break;
                case Key.PageUp:

                    caret.SetRowIndex(caret.GetRowIndex() - viewportRowCount);
                    if (caret.GetRowIndex() < 0)
                    {
                        caret.SetRowIndex(0);
                    }
                    segment = GetDocument().GetSegments()[caret.GetRowIndex()];
                    if (caret.GetColumnIndex() > segment.GetTotalLength())
                    {
                        caret.SetColumnIndex(segment.GetTotalLength());
                    }

                    break;
                case Key.Home:

                    // Home goes to column 0 of the current row; in wrapped mode that is the start
                    // of the wrapped row, not of the paragraph.
                    caret.SetColumnIndex(0);

                    break;
                case Key.End:

                    // End goes to the last wrapped row of the paragraph that owns the current row,
                    // so in wrapped mode it can move the caret down several rows.
                    segment = GetDocument().GetSegments()[caret.GetRowIndex()];
                    Paragraph paragraph = segment.GetOwner();
                    caret.SetRowIndex(GetDocument().GetSegments().IndexOf(paragraph.GetLastLine()));
                    caret.SetColumnIndex(paragraph.GetLastLine().GetTotalLength());

                    break;
            }

            // The caret's offset is recomputed from its new row and column before scrolling and
            // before the selection reads it.
            caret.ComputeCaretOffset();

            EnsureCaretVisible();

            // Without Shift the selection collapses at the caret. With Shift the anchor stays and
            // only the end follows the caret, which always needs a repaint.
            if (!extendSelection)
            {
                selection = new CellRange(GetDocument(), caret.GetRowIndex(), caret.GetColumnIndex());
            }
            else
            {
                selection.SetEndRow(caret.GetRowIndex());
                selection.SetEndColumn(caret.GetColumnIndex());

                refresh = true;
            }

            selection.UnlockEnds();
        }
        catch (Exception exc)
        {
            OnError(exc, ResourceStrings.ResolveString(548597038));
        }
    }
    #endregion

    #region Служебные методы

    public void UpdateCaret(bool visible)
    {
        // The caret can be null before a document is set, and then there is nothing to draw.
        if (caret == null)
        {
            return;
        }

        try
        {
            // The blink timer is stopped while the adorner is rebuilt and started again
            // afterwards, so each update restarts the blink cycle.
            caretTimer.Stop();

            System.Windows.Documents.AdornerLayer layer =
                System.Windows.Documents.AdornerLayer.GetAdornerLayer(this);

            // There is no adorner layer until the element sits under an adorner decorator; the
            // method then returns with the timer stopped.
            if (layer == null)
            {
                return;
            }

            if (caretAdorner != null)
            {
                layer.Remove(caretAdorner);
            }

            // The caret position is relative to the first visible cell. Example: caret column 12,
            // first visible column 4 and an 8-pixel column width give left = 64.
            double left = (caret.GetColumnIndex() - firstVisibleColumn) * GetCharWidth();
            double top = (caret.GetRowIndex() - firstVisibleRow) * GetLineHeight();

            caretAdorner = new VerticalLineAdorner(this, left, top, GetLineHeight());

            WpfUtil.SetVisibility(visible, new UIElement[] { caretAdorner });
            layer.Add(caretAdorner);

            caretTimer.Start();
        }
        catch (Exception exc)
        {
            OnError(exc, ResourceStrings.ResolveString(548596948));
        }
    }

    public void MoveCaret(int offset)
    {
        // The caret moves to an absolute document offset and the selection collapses there. The
        // view is not scrolled.
        caret.MoveToOffset(offset);
        selection = new CellRange(GetDocument(), caret.GetRowIndex(), caret.GetColumnIndex());
        UpdateCaret(true);
    }

    private void OnCaretTimer(object sender, EventArgs e)
    {
        // Without keyboard focus the caret is hidden and stays hidden on later ticks.
        if (!IsKeyboardFocusWithin)
        {
            if (caretAdorner.Visibility == Visibility.Visible)
            {
                caretAdorner.Visibility = Visibility.Collapsed;
            }
            return;
        }

        if (caretAdorner.Visibility == Visibility.Visible)
        {
            caretAdorner.Visibility = Visibility.Collapsed;
            return;
        }

        caretAdorner.Visibility = Visibility.Visible;
    }

    public void RefreshView()
    {
        // The old extent is compared with the recomputed one. If it changed, the ScrollViewer
        // remeasures so the scrollbars update, which also leads to a new arrange and render.
        // Otherwise a repaint is enough.
        Size previousExtent = extent;

        UpdateMetrics();

        if (ScrollOwner != null && previousExtent != extent)
        {
            ScrollOwner.InvalidateMeasure();
            ScrollOwner.InvalidateScrollInfo();
        }
        else
        {
            InvalidateVisual();
        }
    }

    private void UpdateMetrics()
    {
        UpdateExtent();
        UpdateViewportBounds();
    }

    /// <summary>
    /// content line count
    /// </summary>
    public int GetLineCount()
    {
        // GetTotalLength on the document is its row count, so this is 0 when there is no document.
        if (GetDocument() != null)
        {
            return GetDocument().GetTotalLength();
        }

        return 0;
    }

    /// <summary>
    /// максимум длины строк
    /// </summary>
    public int GetMaxLineLength()
    {
        if (GetDocument() != null)
        {
            return GetDocument().GetMaxLength();
        }

        return 0;
    }

    private void UpdateExtent()
    {
        // One extra cell on each axis leaves room for the caret after the longest line and below
        // the last row. Example: 120 rows whose longest is 80 characters give an extent of 81 by
        // 121.
        double width = GetMaxLineLength() + 1;
        double height = GetLineCount() + 1;

        extent = new Size(width, height);
    }

    private void UpdateViewportBounds()
    {
        // Example: ViewportHeight 20.6 and vertical offset 10.4 give 20 whole rows, first row 10
        // and last row 29 (clamped to the last document row).
        viewportRowCount = (int)Math.Floor(ViewportHeight);
        firstVisibleRow = (int)VerticalOffset;
        lastVisibleRow = firstVisibleRow + viewportRowCount - 1;

        if (lastVisibleRow > GetLineCount() - 1)
        {
            lastVisibleRow = GetLineCount() - 1;
        }

        viewportColumnCount = (int)Math.Floor(ViewportWidth);
        firstVisibleColumn = (int)HorizontalOffset;
        // The right edge is first + count without subtracting one, then clamped to the longest
        // line length minus one.
        lastVisibleColumn = firstVisibleColumn + viewportColumnCount;

        if (lastVisibleColumn > GetMaxLineLength() - 1)
        {
            lastVisibleColumn = GetMaxLineLength() - 1;
        }

        lastRenderedRow = lastVisibleRow;

        // A fractional viewport height means a partly visible row, which is painted when a further
        // document row exists. Example: 20.6 rows → ceiling 21 > 20, so row 30 is also painted.
        if (viewportRowCount < (int)Math.Ceiling(ViewportHeight) && lastVisibleRow < GetLineCount() - 1)
        {
            lastRenderedRow++;
        }

        renderedColumnCount = viewportColumnCount;

        // A partial column at the right edge likewise adds one painted column.
        if (viewportColumnCount < (int)Math.Ceiling(ViewportWidth))
        {
            renderedColumnCount++;
        }
    }

    public void ScrollTo(double horizontal, double vertical)
    {
        bool changed = false;

        // Requests are rounded to whole cells before clamping. Only an axis whose rounded value
        // differs from the current one is clamped and stored.
        horizontal = Math.Round(horizontal);
        vertical = Math.Round(vertical);

        if (scrollOffset.X != horizontal)
        {
            changed = true;

            // An offset becomes 0 if it is negative or if all content fits. If the viewport would
            // run past the end, the offset becomes extent minus viewport. Example: extent height
            // 121, viewport height 20.6 and a request of 110 give 100.4.
            if (horizontal < 0 || viewport.Width >= extent.Width)
            {
                horizontal = 0;
            }
            else if (horizontal + viewport.Width >= extent.Width)
            {
                horizontal = extent.Width - viewport.Width;
            }

            scrollOffset.X = horizontal;
        }

        if (scrollOffset.Y != vertical)
        {
            changed = true;

            if (vertical < 0 || viewport.Height >= extent.Height)
            {
                vertical = 0;
            }
            else if (vertical + viewport.Height >= extent.Height)
            {
                vertical = extent.Height - viewport.Height;
            }

            scrollOffset.Y = vertical;
        }

        if (changed)
        {
            // The metrics are updated right away so that hit testing and caret placement use the
            // new first visible row and column before the next layout pass runs.
            InvalidateArrange();
            UpdateMetrics();
        }
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
        int row;
        int column;
        int length;
        double top;
        string text;

        // The background brush is looked up on every render from the same resource keys that
        // LoadBrushes uses.
        Brush background = IsReadOnly() ?
            (Brush)FindResource(ResourceStrings.ResolveString(548552561)) :
            (Brush)FindResource(ResourceStrings.ResolveString(548603395));

        // Only the viewport area, in whole cell units times the cell size, is filled.
        drawingContext.DrawRectangle(background, null, new Rect(0, 0, ViewportWidth * GetCharWidth(), ViewportHeight * GetLineHeight()));

        if (GetDocument() == null)
        {
            return;
        }

        top = 0;
        // Rows are painted from the first visible row through lastRenderedRow, each one row height
        // below the previous one.
        for (row = firstVisibleRow; row <= lastRenderedRow; row++)
        {
            text = GetDocument().GetSegmentText(row);
            column = firstVisibleColumn;
            // The number of characters to draw, starting at the first visible column. Example: a
            // 50-character row, first column 10 and 41 rendered columns give 10 + 41 ≥ 50, so 40
            // characters. A row shorter than the first column gives a negative value and nothing
            // is painted for it, including selection and highlights.
            length = (column + renderedColumnCount < text.Length) ? renderedColumnCount : text.Length - column;

            if (length > 0)
            {
                FormattedText formattedText;

                // A selected row is filled across its visible text. On the selection's first row
                // the fill starts at the minimum column and on its last row it ends at the maximum
                // column, both shifted by the first visible column. A width of zero or less draws
                // nothing.
                if (!selection.IsSingleCell() && selection.Contains(row))
                {
                    double start = 0;
                    double end = length;

                    if (selection.IsAtStart(row))
                    {
                        start = selection.GetMinColumn() - firstVisibleColumn;
                    }
                    if (selection.IsAtEnd(row))
                    {
                        end = selection.GetMaxColumn() - firstVisibleColumn;
                    }

                    double width = (end - start) * GetCharWidth();

                    if (width > 0)
                    {
                        drawingContext.DrawRectangle(selectionBrush, null, new Rect(start * GetCharWidth(), top, width, GetLineHeight()));
                    }
                }

                // Highlights use the same column clipping but are drawn as a 2-pixel bar along the
                // bottom of the row; single-cell highlights are skipped.
                foreach (var highlight in highlights.Where(s => !s.IsSingleCell()))
                {
                    if (highlight.Contains(row))
                    {
                        double start = 0;
                        double end = length;

                        if (highlight.IsAtStart(row))
                        {
                            start = highlight.GetMinColumn() - firstVisibleColumn;
                        }
                        if (highlight.IsAtEnd(row))
                        {
                            end = highlight.GetMaxColumn() - firstVisibleColumn;
                        }

                        double width = (end - start) * GetCharWidth();

                        if (width > 0)
                        {
                            drawingContext.DrawRectangle(highlightBrush, null, new Rect(start * GetCharWidth(), top + GetLineHeight() - 2, width, 2));
                        }
                    }
                }

                // Only the visible slice of the row is formatted and drawn, starting at x = 0.
                text = text.Substring(column, length);

                formattedText = CreateFormattedText(text, GetFontFamily(), GetFontSize(), ViewportWidth * (GetCharWidth() + 1), GetLineHeight(), Brushes.Black);
                drawingContext.DrawText(formattedText, new Point(0, top));
            }

            top += GetLineHeight();
        }
    }

    private FormattedText CreateFormattedText(string text, string family, double size, double maxWidth, double maxHeight, Brush foreground)
    {
        // Every call formats with the same fixed flags and left alignment; only the text, font,
        // size, bounds and brush vary.
        return WpfUtil.FormatText(text, family, size, false, false, maxWidth, maxHeight, TextAlignment.Left, foreground, false);
    }
    #endregion

    #region Действия с текстом

    /// <summary>
    /// правый символ от каретки
    /// </summary>
    public string GetNextCharacter()
    {
        caret.ComputeCaretOffset();

        // The caret offset within its paragraph is recomputed first. At the paragraph's end the
        // substring is empty and an empty string is returned.
        string text = caret.GetParagraph().Text.Substring(caret.GetCaretOffset());

        if (!string.IsNullOrEmpty(text))
        {
            text = text.Substring(0, 1);
        }

        return text;
    }

    /// <summary>
    /// левый символ от каретки
    /// </summary>
    public string GetPreviousCharacter()
    {
        caret.ComputeCaretOffset();

        Paragraph paragraph = caret.GetParagraph();
        string text = string.Empty;

        // At offset 0 there is no previous character and an empty string is returned.
        if (caret.GetCaretOffset() > 0)
        {
            text = paragraph.Text.Substring(caret.GetCaretOffset() - 1);
        }

        if (!string.IsNullOrEmpty(text))
        {
            text = text.Substring(0, 1);
        }

        return text;
    }

    /// <summary>
    /// Добавление фрагмента, который может обновляться.
    /// </summary>
    public void AddHighlight(int startOffset, int endOffset)
    {
        // Both offsets are absolute, and the end locator is placed one past endOffset, so
        // endOffset itself is included. Example: AddHighlight(5, 9) covers offsets 5 through 9.
        CaretLocator start = new CaretLocator(document);
        start.MoveToOffset(startOffset);

        CaretLocator end = new CaretLocator(document);
        end.MoveToOffset(endOffset + 1);

        highlights.Add(new CellRange(start, end));
    }

    /// <summary>
    /// Удаление фрагмента, который может обновляться
    /// </summary>
    public void ClearHighlights()
    {
        highlights.Clear();
    }
    #endregion

    #region Служебные методы

    /// <summary>
    ///  Обработка события расчета размеров.
    /// </summary>
    protected override Size MeasureOverride(Size availableSize)
    {
        // The available pixel size is turned into cells. Example: 800 by 410 pixels with 8 by 20
        // cells give a viewport of 100 by 20.5.
        viewport = new Size(availableSize.Width / GetCharWidth(), availableSize.Height / GetLineHeight());

        UpdateExtent();

        double width = viewport.Width;

        // When the content now fits, or the old offset would show space past the end, the offset
        // is pulled back. This keeps the view filled after a resize or after text is removed.
        if (width >= extent.Width)
        {
            SetHorizontalOffset(0);
        }
        else if (scrollOffset.X + width >= extent.Width)
        {
            SetHorizontalOffset(extent.Width - width);
        }

        double height = viewport.Height;

        if (height >= extent.Height)
        {
            SetVerticalOffset(0);
        }
        else if (scrollOffset.Y + height >= extent.Height)
        {
            SetVerticalOffset(extent.Height - height);
        }

        // The bounds are recomputed after any offset change so that the render that follows uses
        // them.
        UpdateViewportBounds();

        return base.MeasureOverride(availableSize);
    }

    /// <summary>
    /// Обработка события упорядочивания элементов.
    /// </summary>
    protected override Size ArrangeOverride(Size finalSize)
    {
        UpdateMetrics();

        // ScrollOwner must already be set by the time the element is arranged, because it is used
        // here without a null check.
        ScrollOwner.InvalidateScrollInfo();

        return base.ArrangeOverride(finalSize);
    }

    public void SetHorizontalOffset(double offset)
    {
        // An IScrollInfo member; offsets are in columns, and ScrollTo rounds and clamps them.
        ScrollTo(offset, scrollOffset.Y);
    }

    public void SetVerticalOffset(double offset)
    {
        ScrollTo(scrollOffset.X, offset);
    }

    public Rect MakeVisible(Visual visual, Rect rectangle)
    {
        // The rectangle is returned unchanged and the view does not scroll to it.
        return rectangle;
    }

    /// <summary>
    /// Прокручиваемость вертикально.
    /// </summary>
    public bool CanVerticallyScroll
    {
        get { return canVerticallyScroll; }
        set { canVerticallyScroll = value; }
    }

    /// <summary>
    /// Прокручиваемость горизонтально.
    /// </summary>
    public bool CanHorizontallyScroll
    {
        get { return canHorizontallyScroll; }
        set { canHorizontallyScroll = value; }
    }

    /// <summary>
    /// Ширина расширения.
    /// </summary>
    public double ExtentWidth
    {
        get { return extent.Width; }
    }

    /// <summary>
    /// Высота расширения.
    /// </summary>
    public double ExtentHeight
    {
        get { return extent.Height; }
    }

    /// <summary>
    /// Ширина области просмотра.
    /// </summary>
    public double ViewportWidth
    {
        get { return viewport.Width; }
    }

    /// <summary>
    /// Высота области просмотра.
    /// </summary>
    public double ViewportHeight
    {
        get { return viewport.Height; }
    }

    /// <summary>
    /// Ширина смещения.
    /// </summary>
    public double HorizontalOffset
    {
        get { return scrollOffset.X; }
    }

    /// <summary>
    /// Высота смещения.
    /// </summary>
    public double VerticalOffset
    {
        get { return scrollOffset.Y; }
    }

    /// <summary>
    /// Владелец скроллинга.
    /// </summary>
    public ScrollViewer ScrollOwner
    {
        get { return scrollOwner; }
        set { scrollOwner = value; }
    }

    public void LineDown()
    {
        // Line commands scroll one cell and mouse-wheel commands scroll three; ScrollTo clamps
        // both.
        SetVerticalOffset(VerticalOffset + 1);
    }

    public void LineLeft()
    {
        SetHorizontalOffset(HorizontalOffset - 1);
    }

    public void LineRight()
    {
        SetHorizontalOffset(HorizontalOffset + 1);
    }

    public void LineUp()
    {
        SetVerticalOffset(VerticalOffset - 1);
    }

    public void MouseWheelDown()
    {
        SetVerticalOffset(VerticalOffset + 3);
    }

    public void MouseWheelLeft()
    {
        SetHorizontalOffset(HorizontalOffset - 3);
    }

    public void MouseWheelRight()
    {
        SetHorizontalOffset(HorizontalOffset + 3);
    }

    public void MouseWheelUp()
    {
        SetVerticalOffset(VerticalOffset - 3);
    }

    public void PageDown()
    {
        // Page commands scroll by the viewport size in cells, which may be fractional; ScrollTo
        // rounds it.
        SetVerticalOffset(VerticalOffset + ViewportHeight);
    }

    public void PageLeft()
    {
        SetHorizontalOffset(HorizontalOffset - ViewportWidth);
    }

    public void PageRight()
    {
        SetHorizontalOffset(HorizontalOffset + ViewportWidth);
    }

    public void PageUp()
    {
        SetVerticalOffset(VerticalOffset - ViewportHeight);
    }

    public ScrollHost GetScrollOwnerAdapter()
    {
        // A plain cast, so a ScrollOwner that is not a ScrollHost throws InvalidCastException, for
        // example in OnLoaded.
        return (ScrollHost)ScrollOwner;
    }

    public void ReflowDocument()
    {
        if (GetDocument() == null || !GetDocument().GetIsWrapped())
        {
            return;
        }

        // Before the first measure the viewport width is zero and there is nothing to wrap to, so
        // the reflow waits for OnLoaded or the next SetWordWrap call.
        if (ViewportWidth == 0)
        {
            return;
        }

        try
        {
            // The caret's character offset is captured before the rows change, and its row and
            // column are recomputed from that offset afterwards, so it stays on the same
            // character. The selection ends are released and locked again around the same step.
            caret?.ComputeCaretOffset();
            selection?.UnlockEnds();

            // The wrap width is the number of whole visible columns. Example: ViewportWidth 100.7
            // gives 100.
            GetDocument().SetWrapWidth((int)ViewportWidth);
            GetDocument().ApplyWrapWidth();

            caret?.ComputeColumnFromCaretOffset();
            UpdateCaret(true);

            selection?.LockEnds();

            if (!CollectionUtil.IsListNullOrEmpty(highlights))
            {
                foreach (var highlight in highlights)
                {
                    highlight.LockEnds();
                }
            }

            RefreshView();
        }
        catch (Exception exc)
        {
            OnError(exc, ResourceStrings.ResolveString(548596932));
        }
    }

    public void UnwrapDocument()
    {
        // Returns while the document is still marked as wrapped; SetWordWrap clears that flag
        // before calling this method.
        if (GetDocument().GetIsWrapped())
        {
            return;
        }

        try
        {
            caret?.ComputeCaretOffset();
            // As in ReflowDocument, the caret keeps its character offset across the change and
            // gets its column back afterwards.
            GetDocument().ClearWrapWidth();

            caret?.ComputeColumnFromCaretOffset();
            selection?.LockEnds();

            RefreshView();
        }
        catch (Exception exc)
        {
            OnError(exc, ResourceStrings.ResolveString(548596985));
        }
    }
    #endregion

    #region Действия с выделением и буфером обмена

    public bool CanCut()
    {
        // Cut and Delete need a non-empty selection and a writable document. Copy needs only the
        // selection, and Paste needs text on the clipboard.
        return !selection.IsSingleCell() && !IsReadOnly();
    }

    public bool CanCopy()
    {
        return !selection.IsSingleCell();
    }

    public bool CanPaste()
    {
        return Clipboard.ContainsText() && !IsReadOnly();
    }

    public bool CanDelete()
    {
        return !selection.IsSingleCell() && !IsReadOnly();
    }

    private bool IsDeleteSelectionKey(Key key)
    {
        // Only Backspace or Delete with a non-empty selection in a writable document qualify;
        // otherwise OnKeyDown deletes one character.
        if (selection == null || selection.IsSingleCell() || !(key == Key.Back || key == Key.Delete))
        {
            return false;
        }

        return !IsReadOnly();
    }

    public void CutSelection()
    {
        if (!CanCut())
        {
            return;
        }

        try
        {
            // The range is normalized so its start comes first. The start's absolute offset is
            // taken before the deletion shifts rows, and the caret returns to that offset
            // afterwards.
            CellRange range = selection.GetNormalized();
            int offset = range.GetStart().GetAbsoluteOffset(true);
            Point offsetBefore = scrollOffset;
            string text = GetDocument().GetTextInRange(range);

            Morph.Util.ClipboardHelper.Copy(text, this);

            GetDocument().DeleteRange(range);

            // The removed text and its offset are recorded with the scroll offsets before and
            // after the edit, so undo can put the text back.
            history.Visit(new TextInsertAction(this, offsetBefore, scrollOffset, offset, text, true));

            caret.MoveToOffset(offset);
            selection = new CellRange(GetDocument(), caret.GetRowIndex(), caret.GetColumnIndex());

            ClearHighlights();
            // RefreshView runs before EnsureCaretVisible so that the bounds reflect the shorter
            // document when the caret is scrolled into view.
            RefreshView();
            EnsureCaretVisible();
            OnDocumentChanged(EventArgs.Empty);
        }
        catch (Exception exc)
        {
            OnError(exc, ResourceStrings.ResolveString(548597001));
        }
    }

    public void CopySelection()
    {
        if (!CanCopy())
        {
            return;
        }

        try
        {
            // The selection is passed as it is, without normalizing, unlike CutSelection.
            Morph.Util.ClipboardHelper.Copy(GetDocument().GetTextInRange(selection), this);
        }
        catch (Exception exc)
        {
            OnError(exc, ResourceStrings.ResolveString(548664008));
        }
    }

    public void PasteFromClipboard()
    {
        if (!CanPaste())
        {
            return;
        }

        try
        {
            string text = Clipboard.GetText();
            // Pasting goes through InsertText, so it replaces any selection and records undo the
            // same way typing does.
            InsertText(text);
        }
        catch (Exception exc)
        {
            OnError(exc, ResourceStrings.ResolveString(548667011));
        }
    }

    public void InsertText(string text)
    {
        if (IsReadOnly())
        {
            return;
        }
        if (string.IsNullOrEmpty(text))
        {
            return;
        }

        try
        {
            caret.Clone();

            int replacedOffset, insertOffset;
            CellRange range;
            string replacedText;
            Point offsetBefore = scrollOffset;


            replacedText = string.Empty;

            replacedOffset = 0;
            insertOffset = 0;

            // A non-empty selection is deleted first and the text goes in at its start. Otherwise
            // the text goes in at the caret, and the replaced text stays empty at offset 0.
            if (CanDelete())
            {
                range = selection.GetNormalized();

                replacedText = GetDocument().GetTextInRange(range);
                replacedOffset = range.GetStart().GetAbsoluteOffset(true);

                GetDocument().DeleteRange(range);

                caret.MoveToOffset(replacedOffset);

                insertOffset = replacedOffset;
            }
            else
            {
                insertOffset = caret.GetAbsoluteOffset(true);
            }

            GetDocument().InsertText(text, caret);

            // One command records both the inserted text and the replaced text, so a single undo
            // reverses a replacement.
            history.Visit(new TextReplacementCommand(this, offsetBefore, scrollOffset, insertOffset, text, replacedOffset, replacedText));

            // The selection collapses at the caret's position after the document has inserted the
            // text.
            selection = new CellRange(GetDocument(), caret.GetRowIndex(), caret.GetColumnIndex());

            ClearHighlights();
            RefreshView();
            EnsureCaretVisible();

            OnDocumentChanged(EventArgs.Empty);
        }
        catch (Exception exc)
        {
            OnError(exc, ResourceStrings.ResolveString(548596972));
        }
    }

    public void DeleteSelection()
    {
        if (!CanDelete())
        {
            return;
        }

        try
        {
            CellRange range = selection.GetNormalized();
            int offset = range.GetStart().GetAbsoluteOffset(true);
            Point offsetBefore = scrollOffset;
            string text = GetDocument().GetTextInRange(range);

            GetDocument().DeleteRange(range);

            history.Visit(new TextInsertAction(this, offsetBefore, scrollOffset, offset, text, true));

            caret.MoveToOffset(offset);
            selection = new CellRange(GetDocument(), caret.GetRowIndex(), caret.GetColumnIndex());

            ClearHighlights();
            RefreshView();
            EnsureCaretVisible();

            OnDocumentChanged(EventArgs.Empty);
        }
        catch (Exception exc)
        {
            OnError(exc, ResourceStrings.ResolveString(548596895));
        }
    }
    #endregion

    #region Удаление символов и отступы

    public void DeleteNextCharacter()
    {
        if (IsReadOnly())
        {
            return;
        }

        try
        {
            caret.ComputeCaretOffset();

            // At the end of the last row there is nothing after the caret.
            if (caret.GetRowIndex() == GetDocument().GetTotalLength() - 1 && caret.GetColumnIndex() == GetDocument().GetSegments()[caret.GetRowIndex()].GetTotalLength())
            {
                return;
            }

            Paragraph paragraph = caret.GetParagraph();
            // At the end of a paragraph the range reaches column 0 of the next row, so the line
            // break is deleted and the two lines join. Otherwise the range covers one column.
            int column = caret.GetCaretOffset() == paragraph.GetLength() ? 0 : caret.GetColumnIndex() + 1;
            int row = caret.GetCaretOffset() == paragraph.GetLength() ? caret.GetRowIndex() + 1 : caret.GetRowIndex();

            if (row > GetDocument().GetTotalLength() - 1)
            {
                return;
            }

            int offset = caret.GetAbsoluteOffset(true);
            Point offsetBefore = scrollOffset;

            CaretLocator end = new CaretLocator(GetDocument(), row, column);
            end.ComputeCaretOffset();

            CellRange range = new CellRange(GetDocument(), caret.GetRowIndex(), caret.GetColumnIndex());
            range.SetEnd(end);

            string text = GetDocument().GetTextInRange(range);

            GetDocument().DeleteRange(range);

            // The caret keeps its character offset, so only its column is recomputed after the
            // deletion.
            caret.ComputeColumnFromCaretOffset();
            UpdateCaret(true);

            // The flag passed here is false, while CutSelection, DeleteSelection and
            // DeletePreviousCharacter pass true.
            history.Visit(new TextInsertAction(this, offsetBefore, scrollOffset, offset, text, false));

            ClearHighlights();
            RefreshView();
            EnsureCaretVisible();

            OnDocumentChanged(EventArgs.Empty);
        }
        catch (Exception exc)
        {
            OnError(exc, ResourceStrings.ResolveString(548658810));
        }
    }

    public void DeletePreviousCharacter()
    {
        if (IsReadOnly())
        {
            return;
        }

        try
        {
            caret.ComputeCaretOffset();

            // At row 0, column 0 there is nothing before the caret.
            if (caret.GetRowIndex() == 0 && caret.GetColumnIndex() == 0)
            {
                return;
            }

            TextSegmentList previousSegment = caret.GetRowIndex() > 0 ? GetDocument().GetSegments()[caret.GetRowIndex() - 1] : null;
            // At column 0 the range starts at the end of the previous row, which removes the break
            // between the rows. Otherwise it starts one column to the left.
            int column = caret.GetColumnIndex() == 0 ? previousSegment.GetTotalLength() : caret.GetColumnIndex() - 1;
            int row = caret.GetColumnIndex() == 0 ? caret.GetRowIndex() - 1 : caret.GetRowIndex();

            CaretLocator end = new CaretLocator(GetDocument(), caret.GetRowIndex(), caret.GetColumnIndex());
            end.ComputeCaretOffset();

            CellRange range = new CellRange(GetDocument(), row, column);
            range.SetEnd(end);

            // The deletion offset is the start of the normalized range, read before the text is
            // removed.
            int offset = range.GetNormalized().GetStart().GetAbsoluteOffset(true);
            Point offsetBefore = scrollOffset;
            string text = GetDocument().GetTextInRange(range);

            GetDocument().DeleteRange(range);

            range.GetStart().ComputeColumnFromCaretOffset();

            // The range's start locator becomes the caret, so the caret ends up where the removed
            // text began.
            caret = range.GetStart();
            selection = new CellRange(GetDocument(), caret.GetRowIndex(), caret.GetColumnIndex());

            ClearHighlights();
            EnsureCaretVisible();
            RefreshView();

            history.Visit(new TextInsertAction(this, offsetBefore, scrollOffset, offset, text, true));

            OnDocumentChanged(EventArgs.Empty);
        }
        catch (Exception exc)
        {
            OnError(exc, ResourceStrings.ResolveString(548596872));
        }
    }

    public void IndentSelection()
    {
        if (IsReadOnly())
        {
            return;
        }

        try
        {
            List<Paragraph> lines = GetDocument().GetLinesInRange(selection);

            // Only selections covering more than one line are indented here; Tab with a
            // single-line selection inserts text instead.
            if (lines.Count > 1)
            {
                int offsetBefore = caret.GetAbsoluteOffset(true);
                Point scrollBefore = scrollOffset;

                // The first and last line indices let the recorded command find the same lines
                // again on undo.
                int firstLine = GetDocument().GetLines().IndexOf(lines[0]);
                int lastLine = GetDocument().GetLines().IndexOf(lines[lines.Count - 1]);

                foreach (var line in lines)
                {
                    // Each line gets the indent resource text as a prefix, is tokenized again, and
                    // is then wrapped to the document's width or merged back into a single row,
                    // depending on the wrap mode.
                    line.Text = ResourceStrings.ResolveString(548538600) + line.Text;
                    line.Tokenize();

                    if (IsWordWrap())
                    {
                        line.WrapLines(GetDocument().GetWrapWidth());
                    }
                    else
                    {
                        line.MergeLines();
                    }
                }

                // The row segments are rebuilt because wrapping may have changed how many rows
                // each line takes.
                GetDocument().InvalidateSegments();

                // The selection ends and the caret each move 4 places along their paragraphs; then
                // the selection locks its ends and the caret's column is recomputed from its
                // offset.
                selection.GetStart().SetCaretOffset(selection.GetStart().GetCaretOffset() + 4);
                selection.GetEnd().SetCaretOffset(selection.GetEnd().GetCaretOffset() + 4);

                selection.LockEnds();

                caret.SetCaretOffset(caret.GetCaretOffset() + 4);
                caret.ComputeColumnFromCaretOffset();

                int offsetAfter = caret.GetAbsoluteOffset(true);

                ClearHighlights();
                EnsureCaretVisible();
                RefreshView();

                history.Visit(new RangeTextEditor(this, scrollBefore, scrollOffset, firstLine, lastLine, offsetBefore, offsetAfter));

                OnDocumentChanged(EventArgs.Empty);
            }
        }
        catch (Exception exc)
        {
            OnError(exc, ResourceStrings.ResolveString(548660705));
        }
    }

    public void OutdentSelection()
    {
        if (IsReadOnly())
        {
            return;
        }

        try
        {
            List<Paragraph> lines = GetDocument().GetLinesInRange(selection);
            var changedRows = new List<System.Tuple<int, int>>();
            // Unlike indenting, outdenting also works when the selection covers a single line.
            if (lines.Count > 0)
            {
                int offsetBefore = caret.GetAbsoluteOffset(true);
                Point scrollBefore = scrollOffset;

                foreach (var line in lines)
                {
                    var rowIndex = GetDocument().GetLines().IndexOf(line);
                    var modified = false;
                    // A line starting with the indent prefix loses 4 characters. Otherwise every
                    // leading copy of the second prefix is removed one character at a time.
                    // Example: a line starting with two copies gives deltaIndex 2, so a caret at
                    // offset 7 moves to 5.
                    if (line.Text.StartsWith(ResourceStrings.ResolveString(548538600)))
                    {
                        line.Text = Morph.CSContracts.Util.StringUtil.RemoveLeft(line.Text, 4);

                        modified = true;

                        changedRows.Add(new System.Tuple<int, int>(rowIndex, 4));

                        // Only endpoints on the changed line are shifted, by the same number of
                        // characters removed from it.
                        if (ReferenceEquals(line, selection.GetStart().GetParagraph()))
                        {
                            selection.GetStart().SetCaretOffset(selection.GetStart().GetCaretOffset() - 4);
                        }
                        if (ReferenceEquals(line, selection.GetEnd().GetParagraph()))
                        {
                            selection.GetEnd().SetCaretOffset(selection.GetEnd().GetCaretOffset() - 4);
                        }
                        if (ReferenceEquals(line, caret.GetParagraph()))
                        {
                            caret.SetCaretOffset(caret.GetCaretOffset() - 4);
                        }
                    }
                    else if (line.Text.StartsWith(ResourceStrings.ResolveString(548604189)))
                    {
                        var deltaIndex = 0;
                        do
                        {
                            line.Text = Morph.CSContracts.Util.StringUtil.RemoveLeft(line.Text, 1);
                            ++deltaIndex;
                        }
                        while (line.Text.StartsWith(ResourceStrings.ResolveString(548604189)));

                        modified = true;

                        if (ReferenceEquals(line, selection.GetStart().GetParagraph()))
                        {
                            selection.GetStart().SetCaretOffset(selection.GetStart().GetCaretOffset() - deltaIndex);
                        }
                        if (ReferenceEquals(line, selection.GetEnd().GetParagraph()))
                        {
                            selection.GetEnd().SetCaretOffset(selection.GetEnd().GetCaretOffset() - deltaIndex);
                        }
                        if (ReferenceEquals(line, caret.GetParagraph()))
                        {
                            caret.SetCaretOffset(caret.GetCaretOffset() - deltaIndex);
                        }

                        // Each entry pairs the line index with the number of characters removed,
                        // so IndentCommand can restore exactly what was taken.
                        changedRows.Add(new System.Tuple<int, int>(rowIndex, deltaIndex));
                    }

                    if (modified)
                    {
                        line.Tokenize();
                        if (IsWordWrap())
                        {
                            line.WrapLines(GetDocument().GetWrapWidth());
                        }
                        else
                        {
                            line.MergeLines();
                        }
                    }
                }

                GetDocument().InvalidateSegments();

                // Shifting can push an offset below zero when an endpoint sat inside the removed
                // prefix, so each one is clamped to 0.
                if (selection.GetStart().GetCaretOffset() < 0)
                {
                    selection.GetStart().SetCaretOffset(0);
                }
                if (selection.GetEnd().GetCaretOffset() < 0)
                {
                    selection.GetEnd().SetCaretOffset(0);
                }
                if (caret.GetCaretOffset() < 0)
                {
                    caret.SetCaretOffset(0);
                }

                selection.LockEnds();
                caret.ComputeColumnFromCaretOffset();

                int offsetAfter = caret.GetAbsoluteOffset(true);

                ClearHighlights();
                EnsureCaretVisible();
                RefreshView();

                history.Visit(new IndentCommand(this, scrollBefore, scrollOffset, changedRows, offsetBefore, offsetAfter));

                OnDocumentChanged(EventArgs.Empty);
            }
        }
        catch (Exception exc)
        {
            OnError(exc, ResourceStrings.ResolveString(548596920));
        }
    }
    #endregion

    #region Действия с выделением

    public bool CanRestoreSelection()
    {
        // An empty document has nothing to select, so Ctrl+A does nothing.
        return !GetDocument().IsEmpty();
    }

    public void RestoreSelection()
    {
        if (!CanRestoreSelection())
        {
            return;
        }

        try
        {
            // The whole document becomes the selection and the caret moves to its end.
            selection = GetDocument().GetFullRange();

            caret = selection.GetEnd().Clone();
            selection.UnlockEnds();

            caret.ComputeCaretOffset();

            EnsureCaretVisible();
            RefreshView();
        }
        catch (Exception exc)
        {
            OnError(exc, ResourceStrings.ResolveString(548597055));
        }
    }

    public void ClearSelection()
    {
        // Collapses the selection the same way navigation without Shift does, and repaints only
        // when a selection existed.
        if (selection != null && !selection.IsSingleCell())
        {
            selection.ApplyHighlight();
            RefreshView();
        }
    }

    public void SelectWordAtCaret()
    {
        try
        {
            // The current token is returned together with the caret's offset inside it; with no
            // token at the caret nothing is selected.
            TextBuffer token = caret.GetCurrentToken(out int offset);

            if (token == null)
            {
                return;
            }

            int start = token.GetContext().GetOffset(token);
            int end = token.GetContext().GetEndOffset(token);

            TextTokenizer tokenizer = token as TextTokenizer;

            // For a tokenizer token, the sub-token at the caret offset is found and its two
            // positions are added to the token's start to give the selection bounds.
            if (tokenizer != null)
            {
                PositionedText position = TextTokenizer.FindTokenAt(tokenizer.Tokenize(), offset);

                int baseOffset = start;

                start = baseOffset + position.GetLineNumber();
                end = baseOffset + position.GetColumnNumber();
            }

            // The selection stays on the caret's row and the caret moves to the end of the
            // selected word.
            selection = new CellRange(GetDocument(), caret.GetRowIndex(), start, caret.GetRowIndex(), end);

            caret.SetColumnIndex(end);
            UpdateCaret(true);

            RefreshView();
        }
        catch (Exception exc)
        {
            OnError(exc, ResourceStrings.ResolveString(548596906));
        }
    }
    #endregion

    #region Отмена и повтор

    public bool CanUndo()
    {
        return history.CanGoBack();
    }

    public bool CanRedo()
    {
        return history.CanGoForward();
    }

    public void Undo()
    {
        if (!CanUndo())
        {
            return;
        }

        try
        {
            // The history applies the command, which is given this view. Highlights are then
            // dropped and handlers are told the document changed.
            history.GoBack();
            ClearHighlights();

            RefreshView();

            OnDocumentChanged(EventArgs.Empty);
        }
        catch (Exception exc)
        {
            OnError(exc, ResourceStrings.ResolveString(548577985));
        }
    }

    public void Redo()
    {
        if (!CanRedo())
        {
            return;
        }

        try
        {
            history.GoForward();
            ClearHighlights();

            RefreshView();

            OnDocumentChanged(EventArgs.Empty);
        }
        catch (Exception exc)
        {
            OnError(exc, ResourceStrings.ResolveString(548578038));
        }
    }
    #endregion

    #region Перетаскивание

    protected override void OnDragEnter(DragEventArgs e)
    {
        // Starting a drag over the view enables auto-scroll with no direction; OnDragOver sets the
        // direction.
        autoScrollVertical = 0;
        autoScrollHorizontal = 0;
        autoScrollTimer.IsEnabled = true;
    }

    protected override void OnDragLeave(DragEventArgs e)
    {
        autoScrollVertical = 0;
        autoScrollHorizontal = 0;
        autoScrollTimer.IsEnabled = false;
    }

    protected override void OnDragOver(DragEventArgs e)
    {
        // Only string data is accepted. For it the caret follows the pointer and auto-scroll
        // follows the edges.
        if (!e.Data.GetDataPresent(typeof(string)))
        {
            return;
        }

        e.Effects = DragDropEffects.Move;

        Point position = e.GetPosition(this);

        caret = GetCaretFromPoint(position);

        UpdateCaret(true);
        UpdateAutoScroll(position);
    }
    #endregion

    #region Указание рисовальщиков и прочих обработчиков
    private void LoadBrushes()
    {
        // FindResource throws if a key cannot be resolved, so these resources must be reachable
        // while the constructor runs.
        selectionBrush = (Brush)FindResource(ResourceStrings.ResolveString(548578715));
        highlightBrush = (Brush)FindResource(ResourceStrings.ResolveString(548571488));
        readOnlyBackgroundBrush = (Brush)FindResource(ResourceStrings.ResolveString(548552561));
        backgroundBrush = (Brush)FindResource(ResourceStrings.ResolveString(548603395));
    }

    public void AddDocumentChangedHandler(EventHandler handler)
    {
        // A lock-free update: the combined delegate is written only if the field still holds the
        // value that was read, and otherwise the loop retries with the newer value.
        EventHandler current = documentChanged;
        while (true)
        {
            EventHandler expected = current;
            EventHandler combined = (EventHandler)Delegate.Combine(expected, handler);
            current = System.Threading.Interlocked.CompareExchange<EventHandler>(ref documentChanged, combined, expected);
            if (ReferenceEquals(current, expected))
            {
                break;
            }
        }
    }
    public void RemoveDocumentChangedHandler(EventHandler handler)
    {
        EventHandler current = documentChanged;
        while (true)
        {
            EventHandler expected = current;
            // Delegate.Remove returns the list unchanged when the handler is not in it, so
            // removing an absent handler does nothing.
            EventHandler combined = (EventHandler)Delegate.Remove(expected, handler);
            current = System.Threading.Interlocked.CompareExchange<EventHandler>(ref documentChanged, combined, expected);
            if (ReferenceEquals(current, expected))
            {
                break;
            }
        }
    }
    public void AddTextInsertingHandler(CancelObjectEventHandler handler)
    {
        CancelObjectEventHandler current = textInserting;
        while (true)
        {
            CancelObjectEventHandler expected = current;
            CancelObjectEventHandler combined = (CancelObjectEventHandler)Delegate.Combine(expected, handler);
            current = System.Threading.Interlocked.CompareExchange<CancelObjectEventHandler>(ref textInserting, combined, expected);
            if (ReferenceEquals(current, expected))
            {
                break;
            }
        }
    }
    public void RemoveTextInsertingHandler(CancelObjectEventHandler handler)
    {
        CancelObjectEventHandler current = textInserting;
        while (true)
        {
            CancelObjectEventHandler expected = current;
            CancelObjectEventHandler combined = (CancelObjectEventHandler)Delegate.Remove(expected, handler);
            current = System.Threading.Interlocked.CompareExchange<CancelObjectEventHandler>(ref textInserting, combined, expected);
            if (ReferenceEquals(current, expected))
            {
                break;
            }
        }
    }

    public void AddErrorHandler(ErrorEventHandler handler)
    {
        ErrorEventHandler current = error;
        while (true)
        {
            ErrorEventHandler expected = current;
            ErrorEventHandler combined = (ErrorEventHandler)Delegate.Combine(expected, handler);
            current = System.Threading.Interlocked.CompareExchange<ErrorEventHandler>(ref error, combined, expected);
            if (ReferenceEquals(current, expected))
            {
                break;
            }
        }
    }
    public void RemoveErrorHandler(ErrorEventHandler handler)
    {
        ErrorEventHandler current = error;
        while (true)
        {
            ErrorEventHandler expected = current;
            ErrorEventHandler combined = (ErrorEventHandler)Delegate.Remove(expected, handler);
            current = System.Threading.Interlocked.CompareExchange<ErrorEventHandler>(ref error, combined, expected);
            if (ReferenceEquals(current, expected))
            {
                break;
            }
        }
    }
    #endregion

    protected void OnDocumentChanged(EventArgs e) //TextChanged
    {
        // Invoking a local copy of the delegate through ?. makes raising the event a no-op when no
        // handler is attached.
        documentChanged?.Invoke(this, e);
    }

    protected void OnTextInserting(CancelObjectEventArgs e) //Writing
    {
        // Handlers run in order on the same CancelObjectEventArgs; OnTextComposition checks its
        // Cancel flag after all of them return.
        textInserting?.Invoke(this, e);
    }

    protected void OnError(ExceptionEventArgs2 e)
    {
        error?.Invoke(this, e);
    }

    protected void OnError(Exception exception, string text)
    {
        // Pairs the exception with a message from resources; the operations catch exceptions and
        // call this instead of throwing.
        OnError(new ExceptionEventArgs2(exception, text));
    }
}

#pragma warning restore CS0108
