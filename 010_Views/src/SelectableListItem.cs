#pragma warning disable

using Morph.CSContracts;
using Morph.CSContracts.Actions;
using Morph.CSContracts.Catalog;
using Morph.CSContracts.Commands;
using Morph.CSContracts.DataConnectors;
using Morph.CSContracts.Logging;
using Morph.CSContracts.PdfReporting;
using Morph.CSContracts.Util;
using Morph.DataConnectors;
using Morph.FileBrowser;
using Morph.Wpf.Common.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;
using Views;
using FileSystemActionHelper = Morph.Workflow.FileSystemActionHelper;
using Size = Morph.CSContracts.Configuration.Size;

internal sealed class SelectableListItem : global::System.Windows.Controls.Border
{
    private readonly global::System.Windows.Controls.Grid grid;
    private readonly global::System.Windows.Controls.Image image;
    private readonly global::System.Windows.Controls.TextBlock textBlock;
    private readonly ImageButtonPair buttonPair;

    private bool isSelected;
    private Nullable<global::System.Windows.Point> dragStartPoint;

    private event MouseEventHandler dragStarted;
    private event EventHandler selectionChanged;
    private event EventHandler buttonPressed;
    private event EventHandler valueChanging;
    private event EventHandler valueChanged;

    public SelectableListItem()
    {
        AllowDrop = true;
        base.Background = (Brush)FindResource("EmptyValueBackground");
        base.BorderThickness = new Thickness(1);
        base.CornerRadius = new CornerRadius(2);
        base.BorderBrush = (Brush)FindResource("ControlBorderBrush");
        this.grid = new Grid
        {
            AllowDrop = true
        };
        // The columns are the image (Auto), the text (fills the rest) and the button pair (fixed
        // at 58).
        WpfUtil.AddGridColumns(grid, GridLength.Auto, new GridLength(1, GridUnitType.Star), new GridLength(58));
        base.Child = grid;
        this.image = ControlFactory.CreateImage(null, 16, 16, new Thickness(5, 5, 0, 5),
            global::System.Windows.HorizontalAlignment.Left,
            global::System.Windows.VerticalAlignment.Center, null);
        image.AllowDrop = true;
        WpfUtil.AddToGrid(image, grid, 0, 0);
        this.textBlock = ControlFactory.CreateTextBlock(string.Empty, new Thickness(5),
            global::System.Windows.HorizontalAlignment.Stretch,
            global::System.Windows.VerticalAlignment.Center,
            false,
            true,
            false,
            null, null);
        textBlock.AllowDrop = true;
        WpfUtil.AddToGrid(textBlock, grid, 1, 0);
        ImageButtonPair pair = new ImageButtonPair();
        pair.SetOrientation(global::System.Windows.Controls.Orientation.Horizontal);
        pair.Margin = new Thickness(5);
        this.buttonPair = pair;
        // The preview events select the row before the button's own click handlers run, so those
        // handlers see a selected row.
        buttonPair.PreviewMouseDown += (s, e) => { IsSelected = true; };
        buttonPair.PreviewGotKeyboardFocus += (s, e) => { IsSelected = true; };
        buttonPair.PrimaryClicked += (s, e) => { OnButtonPressed(e); };
        buttonPair.SecondaryClicked += (s, e) => { OnValueChanging(e); };
        buttonPair.ButtonMouseDown += (s, e) => { OnValueChanged(e); };
        WpfUtil.AddToGrid(buttonPair, grid, 2, 0);
        // Assigning null here hides the image, so the Auto column collapses until an image is set.
        Image = null;
    }

    public ImageSource Image
    {
        get { return image.Source; }
        set
        {
            image.Source = value;
            WpfUtil.SetVisibility(image.Source != null, image);
        }
    }

    public object ImageToolTip
    {
        get { return image.ToolTip; }
        set { image.ToolTip = value; }
    }

    public string Text
    {
        get { return textBlock.Text; }
        set { textBlock.Text = value; }
    }

    public Brush GetTextForeground()
    {
        return textBlock.Foreground;
    }

    public void SetTextForeground(Brush value)
    {
        textBlock.Foreground = value;
    }

    public global::System.Windows.FontStyle GetTextFontStyle()
    {
        return textBlock.FontStyle;
    }

    public void SetTextFontStyle(global::System.Windows.FontStyle value)
    {
        textBlock.FontStyle = value;
    }

    public void ConfigureDivider(bool navigateTo, bool fullPathVisible)
    {
        buttonPair.SetButtonVisibility(navigateTo, fullPathVisible);
    }

    public void ShowDivider()
    {
        buttonPair.FocusPrimaryButton();
    }

    public void HideDivider()
    {
        buttonPair.FocusSecondaryButton();
    }

    public bool IsSelected
    {
        get { return isSelected; }
        set
        {
            // The early return stops the brush swap and SelectionChanged from repeating when the
            // row is selected again.
            if (isSelected == value)
                return;

            isSelected = value;

            grid.Background = isSelected
                ? (Brush)FindResource("SelectedBrush")
                : (Brush)FindResource("EmptyValueBackground");

            // SelectionChanged is raised only when the row becomes selected, never when it is
            // deselected.
            if (isSelected)
            {
                ShowDivider();
                OnSelectionChanged(System.EventArgs.Empty);
            }
        }
    }

    protected override void OnMouseDown(MouseButtonEventArgs e)
    {
        base.OnMouseDown(e);
        IsSelected = true;
        if (e.LeftButton == MouseButtonState.Pressed)
        {
            // A drag can only start from a left-button press, because the start point is recorded
            // only then.
            dragStartPoint = e.GetPosition(this);
        }
        // The press is marked handled so it does not bubble to parent containers.
        e.Handled = true;
    }

    protected override void OnMouseUp(MouseButtonEventArgs e)
    {
        dragStartPoint = null;
        base.OnMouseUp(e);
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
        if (e.LeftButton == MouseButtonState.Pressed && dragStartPoint.HasValue)
        {
            if (WpfHelpers.IsDragBeyondThreshold(e.GetPosition(this), dragStartPoint.Value, null, null))
            {
                // The start point is cleared once the drag begins, so one press starts at most one
                // drag. OnMouseUp also clears it when no drag happened.
                dragStartPoint = null;
                OnDragStarted(e);
            }
        }
    }

    public void AddDragStartedHandler(MouseEventHandler handler)
    {
        dragStarted += handler;
    }

    public void RemoveDragStartedHandler(MouseEventHandler handler)
    {
        dragStarted -= handler;
    }

    protected void OnDragStarted(MouseEventArgs e)
    {
        dragStarted?.Invoke(this, e);
    }

    public void AddSelectionChangedHandler(EventHandler handler)
    {
        selectionChanged += handler;
    }

    public void RemoveSelectionChangedHandler(EventHandler handler)
    {
        selectionChanged -= handler;
    }

    public void AddButtonPressedHandler(EventHandler handler)
    {
        buttonPressed += handler;
    }

    public void RemoveButtonPressedHandler(EventHandler handler)
    {
        buttonPressed -= handler;
    }

    public void AddValueChangingHandler(EventHandler handler)
    {
        valueChanging += handler;
    }

    public void RemoveValueChangingHandler(EventHandler handler)
    {
        valueChanging -= handler;
    }

    public void AddValueChangedHandler(EventHandler handler)
    {
        valueChanged += handler;
    }

    public void RemoveValueChangedHandler(EventHandler handler)
    {
        valueChanged -= handler;
    }

    protected void OnSelectionChanged(System.EventArgs e)
    {
        selectionChanged?.Invoke(this, e);
    }

    protected void OnButtonPressed(System.EventArgs e)
    {
        buttonPressed?.Invoke(this, e);
    }

    protected void OnValueChanging(System.EventArgs e)
    {
        valueChanging?.Invoke(this, e);
    }

    protected void OnValueChanged(System.EventArgs e)
    {
        valueChanged?.Invoke(this, e);
    }
}
