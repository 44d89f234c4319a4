/*
 * Wraps a ScrollingCanvas, whose model is a GraphCanvasRenderer, in a scroll host built by
 * ControlFactory, and tracks one selected object. A mouse press first raises ObjectSelecting;
 * unless a handler cancels it, the selection is cleared. Each real change of selection raises
 * ContentChanged. The canvas is re-rendered to a bitmap on resize or on request, and GetSnapshot
 * returns that bitmap.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Morph.CSContracts;
using Morph.Wpf.Common.Utils;
using Views;

// Hosts a scrollable chart canvas and keeps track of the selected item.
internal sealed class ScrollHostControl : UserControl
{
    private GraphCanvasRenderer _renderer;
    private readonly ScrollingCanvas _canvas;
    private readonly ScrollHost _scrollHost;
    private object _selectedItem;

    private event CancelObjectEventHandler ObjectSelecting;

    private event EventHandler ContentChanged;

    public ScrollHostControl()
    {
        // The renderer is set first because the canvas takes it as its model just below.
        SetViewport(new GraphCanvasRenderer());

        ScrollingCanvas canvas = new ScrollingCanvas();
        canvas.SetModel(GetViewport());
        _canvas = canvas;

        _scrollHost = ControlFactory.CreateContentScroller(_canvas, true, null, ScrollBarVisibility.Auto, ScrollBarVisibility.Auto, null);
        _scrollHost.Focusable = true;
        _scrollHost.FocusVisualStyle = null;

        // Links the canvas back to the host that scrolls it.
        _canvas.ScrollOwner = _scrollHost;

        Content = _scrollHost;
        Background = (Brush)FindResource(ResourceStrings.ResolveString(548603395));
        IsTabStop = false;
        SizeChanged += ScrollHostControl_SizeChanged;
    }

    public GraphCanvasRenderer GetViewport()
    {
        return _renderer;
    }

    private void SetViewport(GraphCanvasRenderer renderer)
    {
        _renderer = renderer;
    }

    protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
    {
        CancelObjectEventArgs args = new CancelObjectEventArgs(null);
        OnObjectSelecting(args);

        // If any handler sets Cancel, the press is marked as handled and the current selection is
        // kept.
        e.Handled = args.Cancel;

        if (!e.Handled)
        {
            SetSelectedItem(null);
        }

        base.OnPreviewMouseDown(e);
    }

    private void ScrollHostControl_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        if (!WpfUtil.IsDesignMode())
        {
            _canvas.RenderToBitmap();
        }
    }

    public object GetSelectedItem()
    {
        return _selectedItem;
    }

    public void SetSelectedItem(object item)
    {
        // The comparison is by reference, so setting the same object again raises nothing.
        if (_selectedItem != item)
        {
            _selectedItem = item;
            OnContentChanged();
        }
    }

    public void RefreshScroll()
    {
        _canvas.RenderToBitmap();
    }

    public void ScrollToStart()
    {
        // A vertical renderer scrolls by the horizontal offset; the other layout scrolls by the
        // vertical one.
        if (GetViewport().IsVertical())
        {
            _canvas.SetHorizontalOffset(0);
            return;
        }

        _canvas.SetVerticalOffset(0);
    }

    public void ScrollToEnd()
    {
        if (GetViewport().IsVertical())
        {
            // The last page starts at the sample count minus the page size: 100 samples with a
            // page of 20 give offset 80. With fewer samples than a page, the value passed is
            // negative.
            _canvas.SetHorizontalOffset(GetViewport().GetSampleCount() - GetViewport().GetPageSize());
            return;
        }

        _canvas.SetVerticalOffset(GetViewport().GetSampleCount() - GetViewport().GetPageSize());
    }

    public void DisableScrolling()
    {
        // Scrolling is turned off on both axes, and the host's scroll bars are refreshed to match.
        _canvas.CanVerticallyScroll = false;
        _canvas.CanHorizontallyScroll = false;
        _scrollHost.RefreshScrollBars();
    }

    public void FocusHost()
    {
        _scrollHost.Focus();
    }

    public BitmapSource GetSnapshot()
    {
        return _canvas.GetRenderedBitmap();
    }

    public void AddObjectSelecting(CancelObjectEventHandler handler)
    {
        ObjectSelecting += handler;
    }

    public void RemoveObjectSelecting(CancelObjectEventHandler handler)
    {
        ObjectSelecting -= handler;
    }

    public void AddContentChanged(EventHandler handler)
    {
        ContentChanged += handler;
    }

    public void RemoveContentChanged(EventHandler handler)
    {
        ContentChanged -= handler;
    }

    protected void OnObjectSelecting(CancelObjectEventArgs e)
    {
        ObjectSelecting?.Invoke(this, e);
    }

    protected void OnContentChanged()
    {
        ContentChanged?.Invoke(this, EventArgs.Empty);
    }
}
