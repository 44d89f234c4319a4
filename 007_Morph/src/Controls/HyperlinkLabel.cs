/*
 * Shows one clickable link inside a TextBlock by nesting a Hyperlink that holds a single Run,
 * whose text is what the user sees. Setting LinkText, directly or through a binding, reaches the
 * Run through OnLinkTextChanged and SetLinkText. Click and KeyDown from the inner Hyperlink are
 * re-raised as this control's own events, with the label as sender. The preview mouse handlers
 * share _ptStartMove: a left press stores a start point, release clears it, and a move far enough
 * from it raises BigMouseMove.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Morph.Util;

namespace Morph.Controls
{
  /// <summary>
  /// WPF TextBlock with embedded Hyperlink
  /// </summary>
  internal class HyperlinkLabel : TextBlock
  {
    #region PUBLIC STATIC

    /// <summary>
    /// Binds two-way by default, and each change is copied into the Run by OnLinkTextChanged.
    /// </summary>
    public static readonly DependencyProperty LinkTextProperty =
      DependencyProperty.Register("LinkText", typeof(string), typeof(HyperlinkLabel),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
          OnLinkTextChanged));

    #endregion

    #region CTOR

    /// <summary>
    /// CTOR
    /// </summary>
    public HyperlinkLabel()
    {
      Padding = new Thickness(0.0);

      // create the hyperlink controls
      _hyperlink = new Hyperlink();
      _hyperlink.Click += (sender, e) => OnClick(e);
      _hyperlink.KeyDown += (sender, e) => OnKeyDown(e);
      _hyperlink.PreviewMouseDown += hyperlink_PreviewMouseDown;
      _hyperlink.PreviewMouseUp += hyperlink_PreviewMouseUp;
      _hyperlink.PreviewMouseMove += hyperlink_PreviewMouseMove;

      // create & populate link text holder
      _run = new System.Windows.Documents.Run("HyperlinkLabel");
      _hyperlink.Inlines.Add(_run);
      Inlines.Add(_hyperlink);
    }

    #endregion

    #region PUBLIC

    /// <summary>
    /// Set the input focus
    /// </summary>
    public new void Focus()
    {
      _hyperlink.Focus();
    }

    /// <summary>
    /// Controls the link style
    /// </summary>
    public Style LinkStyle
    {
      get => _hyperlink.Style;
      set => _hyperlink.Style = value;
    }

    public string LinkText
    {
      get => (string) GetValue(LinkTextProperty);
      set => SetValue(LinkTextProperty, value);
    }

    /// <summary>
    /// Writes only the Run and leaves LinkText unchanged, so after a direct call LinkText and
    /// GetLinkText can differ.
    /// </summary>
    public void SetLinkText(string value)
    {
      _run.Text = value;
    }

    public string GetLinkText()
    {
      return _run.Text;
    }

    public event RoutedEventHandler Click;
    public event KeyEventHandler KeyDown;
    public event MouseEventHandler BigMouseMove;

    #endregion

    #region PROTECTED

    protected virtual void OnClick(RoutedEventArgs e)
    {
      Click?.Invoke(this, e);
    }

    protected virtual void OnKeyDown(KeyEventArgs e)
    {
      KeyDown?.Invoke(this, e);
    }

    protected virtual void OnBigMouseMove(MouseEventArgs e)
    {
      BigMouseMove?.Invoke(this, e);
    }

    #endregion

    #region PRIVATE STATIC

    private static void OnLinkTextChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
    {
      ((HyperlinkLabel) obj).SetLinkText((string) args.NewValue);
    }

    #endregion

    #region PRIVATE

    private void hyperlink_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
      if (e.LeftButton == MouseButtonState.Pressed)
        _ptStartMove = e.GetPosition(_hyperlink);
    }

    private void hyperlink_PreviewMouseUp(object sender, MouseButtonEventArgs e)
    {
      // Dropping the start point on release stops a later move from raising BigMouseMove without a
      // new press.
      _ptStartMove = null;
    }

    private void hyperlink_PreviewMouseMove(object sender, MouseEventArgs e)
    {
      if (e.LeftButton == MouseButtonState.Pressed && _ptStartMove != null &&
          ControlsUtil.IsBigMouseMove(_ptStartMove.Value, e.GetPosition(this), BigMouseMoveDelta, BigMouseMoveDelta))
      {
        // Cleared before raising the event, so one drag raises BigMouseMove at most once until the
        // next left press.
        _ptStartMove = null;
        OnBigMouseMove(e);
      }
    }

    #endregion

    #region DATA

    /// <summary>
    /// Passed twice to ControlsUtil.IsBigMouseMove, once for each of its two threshold arguments.
    /// </summary>
    public const int BigMouseMoveDelta = 20;
    private readonly Hyperlink _hyperlink;
    private readonly System.Windows.Documents.Run _run;
    private Point? _ptStartMove;

    #endregion
  }
}
