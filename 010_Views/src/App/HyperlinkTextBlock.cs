/*
 * Shows one clickable link inside a text block and turns the link's mouse and keyboard input into
 * events raised by the block itself. The constructor builds the inline tree once: the block holds
 * one Hyperlink, which holds one Run with the visible text. LinkText feeds that Run through its
 * change callback. Click, key-down and drag-started handlers sit in private delegate fields that
 * the raise methods invoke with this block as sender. A nullable start point, set by a left press
 * and cleared by a release or a raised drag, tracks a pending drag.
 */
namespace App {
  internal sealed class HyperlinkTextBlock : System.Windows.Controls.TextBlock
  {
    private System.Windows.Documents.Hyperlink hyperlink;
    private System.Windows.Documents.Run linkRun;
    /// <summary>
    /// Null means no left press is pending, so mouse moves cannot start a drag.
    /// </summary>
    private System.Nullable<System.Windows.Point> dragStartPoint;
    private System.Windows.Input.MouseEventHandler dragStarted;
    private System.Windows.RoutedEventHandler click;
    private System.Windows.Input.KeyEventHandler keyDown;
    
    public HyperlinkTextBlock()
    {
      Padding = new System.Windows.Thickness(0d);
      hyperlink = new System.Windows.Documents.Hyperlink();
      // Hyperlink clicks are re-raised through RaiseClick, so Click subscribers get this block as
      // sender, not the Hyperlink.
      hyperlink.Click += new System.Windows.RoutedEventHandler((object e, System.Windows.RoutedEventArgs s) => { RaiseClick(s); return; });
      hyperlink.KeyDown += new System.Windows.Input.KeyEventHandler(OnLinkKeyDown);
      hyperlink.PreviewMouseDown += new System.Windows.Input.MouseButtonEventHandler(OnLinkPreviewMouseDown);
      hyperlink.PreviewMouseUp += new System.Windows.Input.MouseButtonEventHandler(OnLinkPreviewMouseUp);
      hyperlink.PreviewMouseMove += new System.Windows.Input.MouseEventHandler(OnLinkPreviewMouseMove);
      // The resource text shows until LinkText first changes.
      linkRun = new System.Windows.Documents.Run(ResourceStrings.auk(-1152325625));
      hyperlink.Inlines.Add(linkRun);
      Inlines.Add(hyperlink);
    }

    /// <summary>
    /// Binds two-way by default with a null default value, and each change is copied into the Run
    /// by OnLinkTextChanged. SetDisplayText writes only the Run, so LinkText and the shown text can
    /// differ afterwards.
    /// </summary>
    public static readonly System.Windows.DependencyProperty LinkTextProperty = System.Windows.DependencyProperty.Register(ResourceStrings.auk(-1152325614), typeof(string), typeof(HyperlinkTextBlock), new System.Windows.FrameworkPropertyMetadata(null, System.Windows.FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new System.Windows.PropertyChangedCallback(OnLinkTextChanged)));

    public void FocusLink()
    {
      hyperlink.Focus();
    }

    public System.Windows.Style LinkStyle {
      get {
        return hyperlink.Style;
      }
      set {
        hyperlink.Style = value;
      }
    }

    private void OnLinkPreviewMouseDown(object e, System.Windows.Input.MouseButtonEventArgs s)
    {
      // Only a left press records a start point; other buttons leave the field as it was.
      if(s.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
      {
        dragStartPoint = new System.Nullable<System.Windows.Point>(s.GetPosition(hyperlink));
      }
    }
    
    private void OnLinkPreviewMouseUp(object e, System.Windows.Input.MouseButtonEventArgs s)
    {
      // A release of any button clears the pending drag.
      dragStartPoint = default(System.Nullable<System.Windows.Point>);
    }
    
    private void OnLinkPreviewMouseMove(object e, System.Windows.Input.MouseEventArgs s)
    {
      // A drag starts only while the left button is still held and a press was recorded on the
      // link; ControlsUtil.IsBigMouseMove is given the start point, the current point and 20 for both axes.
      if(s.LeftButton == System.Windows.Input.MouseButtonState.Pressed && dragStartPoint.HasValue && Morph.Util.ControlsUtil.IsBigMouseMove(dragStartPoint.Value, s.GetPosition(this), new System.Nullable<double>(20), new System.Nullable<double>(20)))
      {
        // Cleared before raising, so one press gives at most one drag-started event.
        dragStartPoint = default(System.Nullable<System.Windows.Point>);
        RaiseDragStarted(s);
      }
    }
    
    /// <summary>
    /// Lock-free add: combine into a new delegate and publish it with CompareExchange; if another
    /// thread changed the field meanwhile, the returned value differs and the loop retries with it.
    /// </summary>
    public void AddDragStartedHandler(System.Windows.Input.MouseEventHandler e)
    {
      System.Windows.Input.MouseEventHandler s = dragStarted;
      System.Windows.Input.MouseEventHandler v;
      do
      {
        v = s;
        System.Windows.Input.MouseEventHandler @as = (System.Windows.Input.MouseEventHandler) System.Delegate.Combine(v, e);
        s = System.Threading.Interlocked.CompareExchange(ref dragStarted, @as, v);
      } while (s != v);
    }
    
    /// <summary>
    /// Same retry loop with Delegate.Remove; removing the last handler leaves the field null, which
    /// the raise method skips.
    /// </summary>
    public void RemoveDragStartedHandler(System.Windows.Input.MouseEventHandler e)
    {
      System.Windows.Input.MouseEventHandler s = dragStarted;
      System.Windows.Input.MouseEventHandler v;
      do
      {
        v = s;
        System.Windows.Input.MouseEventHandler @as = (System.Windows.Input.MouseEventHandler) System.Delegate.Remove(v, e);
        s = System.Threading.Interlocked.CompareExchange(ref dragStarted, @as, v);
      } while (s != v);
    }
    
    protected void RaiseDragStarted(System.Windows.Input.MouseEventArgs e)
    {
      dragStarted?.Invoke(this, e);
    }
    
    /// <summary>
    /// Casts the owner to HyperlinkTextBlock, the type the property is registered on, and copies
    /// the new string, possibly null, into the Run.
    /// </summary>
    private static void OnLinkTextChanged(System.Windows.DependencyObject e, System.Windows.DependencyPropertyChangedEventArgs s)
    {
      ((HyperlinkTextBlock) e).SetDisplayText((string) s.NewValue);
    }
    
    public string LinkText {
      get {
        return (string) this.GetValue(LinkTextProperty);
      }
      set {
        this.SetValue(LinkTextProperty, value);
      }
    }
    
    public void SetDisplayText(string e)
    {
      linkRun.Text = e;
    }
    
    public string GetDisplayText()
    {
      return linkRun.Text;
    }
    
    public event System.Windows.RoutedEventHandler Click {
      add {
        System.Windows.RoutedEventHandler e = click;
        System.Windows.RoutedEventHandler s;
        do
        {
          s = e;
          System.Windows.RoutedEventHandler v = (System.Windows.RoutedEventHandler) System.Delegate.Combine(s, value);
          e = System.Threading.Interlocked.CompareExchange(ref click, v, s);
        } while (e != s);
      }
      remove {
        System.Windows.RoutedEventHandler e = click;
        System.Windows.RoutedEventHandler s;
        do
        {
          s = e;
          System.Windows.RoutedEventHandler v = (System.Windows.RoutedEventHandler) System.Delegate.Remove(s, value);
          e = System.Threading.Interlocked.CompareExchange(ref click, v, s);
        } while (e != s);
      }
    }
    
    public void AddKeyDownHandler(System.Windows.Input.KeyEventHandler e)
    {
      System.Windows.Input.KeyEventHandler s = keyDown;
      System.Windows.Input.KeyEventHandler v;
      do
      {
        v = s;
        System.Windows.Input.KeyEventHandler @as = (System.Windows.Input.KeyEventHandler) System.Delegate.Combine(v, e);
        s = System.Threading.Interlocked.CompareExchange(ref keyDown, @as, v);
      } while (s != v);
    }
    
    public void RemoveKeyDownHandler(System.Windows.Input.KeyEventHandler e)
    {
      System.Windows.Input.KeyEventHandler s = keyDown;
      System.Windows.Input.KeyEventHandler v;
      do
      {
        v = s;
        System.Windows.Input.KeyEventHandler @as = (System.Windows.Input.KeyEventHandler) System.Delegate.Remove(v, e);
        s = System.Threading.Interlocked.CompareExchange(ref keyDown, @as, v);
      } while (s != v);
    }
    
    protected void RaiseClick(System.Windows.RoutedEventArgs e)
    {
      click?.Invoke(this, e);
    }
    
    /// <summary>
    /// Space raises Click with the KeyEventArgs and marks them handled. Enter or any other key goes
    /// only to the keyDown handlers and stays unhandled unless one of them sets Handled.
    /// </summary>
    protected void RaiseKeyDownOrClick(System.Windows.Input.KeyEventArgs e)
    {
      if(e.Key == System.Windows.Input.Key.Space)
      {
        RaiseClick(e);
        e.Handled = true;
      }
      else
      {
        keyDown?.Invoke(this, e);
      }
    }
    
    private void OnLinkKeyDown(object e, System.Windows.Input.KeyEventArgs s)
    {
      RaiseKeyDownOrClick(s);
    }
  }
}
