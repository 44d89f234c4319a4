using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

/// <summary>
/// The text, look, selection and handler members of an item border (written from ReorderableItemsPanel, which
/// builds one border per item): its first button moves the item up, its second down, and a drag on the border or
/// its buttons asks the panel to drag it.
/// </summary>
internal sealed partial class DraggableItemBorder
{
    public void SetText(string value)
    {
        text.Text = value;
    }

    public void SetToolTip(object value)
    {
        ToolTip = value;
    }

    public void SetTextForeground(Brush value)
    {
        text.Foreground = value;
    }

    public void SetFontStyle(FontStyle value)
    {
        text.FontStyle = value;
    }

    public void AddMouseDragHandler(MouseEventHandler handler)
    {
        dragStartedHandler += handler;
    }

    public void AddSelectedHandler(EventHandler handler)
    {
        activatedHandler += handler;
    }

    public void AddMoveUpHandler(EventHandler handler)
    {
        firstActionHandler += handler;
    }

    public void AddMoveDownHandler(EventHandler handler)
    {
        secondActionHandler += handler;
    }

    public void AddDragRequestedHandler(EventHandler handler)
    {
        thirdActionHandler += handler;
    }

    /// <summary>
    /// Shows the border as selected or not, without telling the panel.
    /// </summary>
    public void SetSelected(bool value)
    {
        isActive = value;
        BorderBrush = value ? SystemColors.HighlightBrush : (Brush)FindResource("itemBorderBrush");
    }

    /// <summary>
    /// The argument order is down, then up.
    /// </summary>
    public void SetMoveButtonsEnabled(bool canMoveDown, bool canMoveUp)
    {
        buttons.SetSecondEnabled(canMoveDown);
        buttons.SetFirstEnabled(canMoveUp);
    }

    public void FocusMoveUp()
    {
        buttons.FocusFirst();
    }

    public void FocusMoveDown()
    {
        buttons.FocusSecond();
    }

    /// <summary>
    /// Selects the border and tells the panel, which deselects the others.
    /// </summary>
    private void SetActive(bool value)
    {
        SetSelected(value);
        if (value)
        {
            activatedHandler?.Invoke(this, EventArgs.Empty);
        }
    }

    private void StartDrag(MouseEventArgs e)
    {
        dragStartedHandler?.Invoke(this, e);
    }

    private void OnButtonsPreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        SetActive(true);
    }

    private void OnButtonsPreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
        SetActive(true);
    }

    private void OnFirstButtonClick(object sender, EventArgs e)
    {
        firstActionHandler?.Invoke(this, e);
    }

    private void OnSecondButtonClick(object sender, EventArgs e)
    {
        secondActionHandler?.Invoke(this, e);
    }

    private void OnThirdButtonClick(object sender, EventArgs e)
    {
        thirdActionHandler?.Invoke(this, e);
    }
}
