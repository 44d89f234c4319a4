/*
 * A Border that acts as a two-state button, showing one of two geometries in a centred Path and
 * swapping its tooltip when the state changes. Mouse-up, Return and Space all go through
 * SetChecked. SetChecked is the single place that updates the icon and tooltip and raises Checked
 * or Unchecked. Subclasses supply the two geometries and call UpdateIcon to draw them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Morph.CSContracts.Util;

namespace Views
{
  abstract class IconToggleButton : Border
  {
    string uncheckedToolTip = string.Empty;
    string checkedToolTip = string.Empty;
    protected Geometry UncheckedGeometry;
    protected Geometry CheckedGeometry;
    Path iconPath;
    bool isChecked;
    /// <summary>
    /// Saved on mouse enter so that mouse leave can restore it after the hover brush has been
    /// applied.
    /// </summary>
    Brush previousBackground;
    EventHandler checkedHandler;
    EventHandler uncheckedHandler;

    /// <summary>
    /// The brushes and focus style come from resources looked up by keys from ResourceStrings.hzz,
    /// and FindResource throws if a key is not found. The state starts checked, but the Path has no
    /// Data until UpdateIcon runs, and no tooltip is set until a state or tooltip change.
    /// </summary>
    public IconToggleButton()
    {
      iconPath = new Path
      {
        Margin = new Thickness(2)
        , Fill = (Brush)FindResource(ResourceStrings.hzz(-1197718922))
        , VerticalAlignment = VerticalAlignment.Center
        , HorizontalAlignment = HorizontalAlignment.Center
      };
      Child = iconPath;
      Background = (Brush)FindResource(ResourceStrings.hzz(-1197718807));
      BorderThickness = new Thickness(0);
      Focusable = true;
      FocusVisualStyle = (Style)FindResource(ResourceStrings.hzz(-1197669673));
      isChecked = true;
    }

    #region Keyboard and mouse events.

    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
      // Only Return or Space toggles, and only while this element itself has keyboard focus.
      // Marking the event handled keeps the key from reaching the bubbling KeyDown.
      if (e.Key.IsOneOf(Key.Return, Key.Space) && IsKeyboardFocused)
      {
        SetChecked(!GetChecked());
        e.Handled = true;
      }
      base.OnPreviewKeyDown(e);
    }

    protected override void OnMouseDown(MouseButtonEventArgs e)
    {
      // After a click the element holds focus, so Return and Space then toggle it.
      Focus();
      base.OnMouseDown(e);
    }

    protected override void OnMouseUp(MouseButtonEventArgs e)
    {
      // The state toggles on every mouse-up over the element, whatever the button.
      SetChecked(!GetChecked());
      base.OnMouseUp(e);
    }

    protected override void OnMouseEnter(MouseEventArgs e)
    {
      previousBackground = Background;
      Background = (Brush)FindResource(ResourceStrings.hzz(-1197662739));
      base.OnMouseEnter(e);
    }

    protected override void OnMouseLeave(MouseEventArgs e)
    {
      Background = previousBackground;
      base.OnMouseLeave(e);
    }

    #endregion

    protected void UpdateIcon()
    {
      iconPath.Data = isChecked ? CheckedGeometry : UncheckedGeometry;
    }

    public bool GetChecked()
    {
      return isChecked;
    }

    public void SetChecked(bool value)
    {
      // Setting the current value again returns here, so there is no icon update, tooltip change
      // or event.
      if (isChecked == value)
        return;
      isChecked = value;
      UpdateIcon();
      if (isChecked)
      {
        // An empty or null tooltip string becomes null, so no tooltip shows.
        ToolTip = string.IsNullOrEmpty(checkedToolTip) ? null : checkedToolTip;
        OnChecked();
      }
      else
      {
        ToolTip = string.IsNullOrEmpty(uncheckedToolTip) ? null : uncheckedToolTip;
        OnUnchecked();
      }
    }

    public string UncheckedToolTip
    {
      get => uncheckedToolTip;
      set
      {
        uncheckedToolTip = value;
        // The text is always stored but shown only while unchecked. For example, a value set while
        // checked appears on the next SetChecked(false).
        if (!isChecked)
          ToolTip = string.IsNullOrEmpty(uncheckedToolTip) ? null : uncheckedToolTip;
      }
    }

    public string CheckedToolTip
    {
      get => checkedToolTip;
      set
      {
        checkedToolTip = value;
        if (isChecked)
          ToolTip = string.IsNullOrEmpty(checkedToolTip) ? null : checkedToolTip;
      }
    }

    public event EventHandler Checked
    {
      add
      {
        EventHandler current, original;
        current = checkedHandler;
        // This is a lock-free add. If another thread swaps the handler between the read and
        // CompareExchange, the returned value differs from original and the loop retries with it.
        do
        {
          original = current;
          EventHandler combined = (EventHandler)Delegate.Combine(original, value);
          current = System.Threading.Interlocked.CompareExchange(ref checkedHandler, combined, original);
        }
        while (current != original);
      }
      remove
      {
        EventHandler current, original;
        current = checkedHandler;
        do
        {
          original = current;
          EventHandler combined = (EventHandler)Delegate.Remove(original, value);
          current = System.Threading.Interlocked.CompareExchange(ref checkedHandler, combined, original);
        }
        while (current != original);
      }
    }

    protected virtual void OnChecked()
    {
      // The ?. reads the field once, so a handler removed at the same moment cannot lead to a call
      // on null.
      checkedHandler?.Invoke(this, EventArgs.Empty);
    }

    public event EventHandler Unchecked
    {
      add
      {
        EventHandler current, original;
        current = uncheckedHandler;
        do
        {
          original = current;
          EventHandler combined = (EventHandler)Delegate.Combine(original, value);
          current = System.Threading.Interlocked.CompareExchange(ref uncheckedHandler, combined, original);
        }
        while (current != original);
      }
      remove
      {
        EventHandler current, original;
        current = uncheckedHandler;
        do
        {
          original = current;
          EventHandler combined = (EventHandler)Delegate.Remove(original, value);
          current = System.Threading.Interlocked.CompareExchange(ref uncheckedHandler, combined, original);
        }
        while (current != original);
      }
    }

    protected virtual void OnUnchecked()
    {
      uncheckedHandler?.Invoke(this, EventArgs.Empty);
    }
  }
}
