/*
 * A Grid that does its own vertical scrolling through IScrollInfo for a list of items. The item
 * text, detail, image, group and checked state are read through index-based callbacks.
 * SetVerticalOffset clamps the offset to the extent minus the viewport, then tells the owning
 * ScrollViewer and refreshes the visible items. Line, wheel and page commands all go through it.
 * The horizontal commands call SetHorizontalOffset, which has an empty body, so they do not change
 * the offset.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

internal sealed partial class VirtualScrollPanel : Grid, IScrollInfo
{
    private int itemCount;
    private int firstVisibleIndex;
    private int selectedIndex;
    private ContextMenu itemContextMenu;
    /// <summary>
    /// Item data is read through these callbacks by index, not from stored item objects.
    /// </summary>
    private Func<int, bool> isItemChecked;
    private Func<int, string> getItemText;
    private Func<int, string> getItemDetail;
    private Func<int, string> getItemToolTip;
    private Action<int, bool> setItemChecked;
    private Func<int, ImageSource> getItemImage;
    private Func<int, string> getItemGroup;
    private Action<int, bool> setItemExpanded;
    private bool isMouseDown;
    private double itemHeight;
    private double dragStartOffset;
    private bool isDragging;
    private bool canVerticallyScroll;
    private bool canHorizontallyScroll;
    private ScrollViewer scrollOwner;
    /// <summary>
    /// Offset, extent and viewport are the values the owning ScrollViewer reads through the
    /// IScrollInfo properties.
    /// </summary>
    private Point offset = new Point(0d, 0d);
    private Size extent = new Size(0d, 0d);
    private Size viewport = new Size(0d, 0d);

    public VirtualScrollPanel()
    {
        KeyboardNavigation.SetTabNavigation(this, KeyboardNavigationMode.Once);
        InitializePanel();
    }

    public bool CanVerticallyScroll
    {
        get { return canVerticallyScroll; }
        set { canVerticallyScroll = value; }
    }

    public bool CanHorizontallyScroll
    {
        get { return canHorizontallyScroll; }
        set { canHorizontallyScroll = value; }
    }

    public double ExtentWidth
    {
        get { return extent.Width; }
    }

    public double ExtentHeight
    {
        get { return extent.Height; }
    }

    public double ViewportWidth
    {
        get { return viewport.Width; }
    }

    public double ViewportHeight
    {
        get { return viewport.Height; }
    }

    public double HorizontalOffset
    {
        get { return offset.X; }
    }

    public double VerticalOffset
    {
        get { return offset.Y; }
    }

    /// <summary>
    /// Returns the rectangle unchanged and does not scroll to bring it into view.
    /// </summary>
    public Rect MakeVisible(Visual visual, Rect rectangle)
    {
        return rectangle;
    }

    public ScrollViewer ScrollOwner
    {
        get { return scrollOwner; }
        set
        {
            // The ScrollChanged handler moves with the owner, so a replaced owner stops raising
            // events here.
            if (scrollOwner != null)
                scrollOwner.ScrollChanged -= OnScrollOwnerScrollChanged;
            scrollOwner = value;
            if (scrollOwner != null)
                scrollOwner.ScrollChanged += OnScrollOwnerScrollChanged;
        }
    }

    public void SetHorizontalOffset(double value)
    {
    }

    public void SetVerticalOffset(double value)
    {
        if (offset.Y != value)
        {
            // A negative value, or a viewport at least as tall as the extent, puts the offset back
            // at the top.
            if (value < 0d || viewport.Height >= extent.Height)
            {
                value = 0d;
            }
            else if (value + viewport.Height > extent.Height)
            {
                // With an extent of 100 and a viewport of 30, a request for 90 is clamped to 70.
                value = extent.Height - viewport.Height;
            }

            offset.Y = value;
        }

        // These steps run even when the offset did not change.
        scrollOwner.InvalidateScrollInfo();
        InvalidateArrange();
        UpdateVisibleItems();
        RefreshItems();
    }

    public void LineDown()
    {
        // Line and wheel steps move the offset by 1 in extent units, before clamping.
        SetVerticalOffset(VerticalOffset + 1d);
    }

    public void LineUp()
    {
        SetVerticalOffset(VerticalOffset - 1d);
    }

    public void LineLeft()
    {
    }

    public void LineRight()
    {
    }

    public void MouseWheelDown()
    {
        SetVerticalOffset(VerticalOffset + 1d);
    }

    public void MouseWheelUp()
    {
        SetVerticalOffset(VerticalOffset - 1d);
    }

    public void MouseWheelLeft()
    {
        SetHorizontalOffset(HorizontalOffset - 1d);
    }

    public void MouseWheelRight()
    {
        SetHorizontalOffset(HorizontalOffset + 1d);
    }

    public void PageDown()
    {
        // A page step moves the offset by one viewport height, clamped at both ends.
        SetVerticalOffset(VerticalOffset + ViewportHeight);
    }

    public void PageUp()
    {
        SetVerticalOffset(VerticalOffset - ViewportHeight);
    }

    public void PageLeft()
    {
        SetHorizontalOffset(HorizontalOffset - ViewportWidth);
    }

    public void PageRight()
    {
        SetHorizontalOffset(HorizontalOffset + ViewportWidth);
    }
}
