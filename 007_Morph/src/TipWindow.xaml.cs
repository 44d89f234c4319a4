using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Morph.Wpf.Common.Utils;

namespace Morph {
  internal partial class TipWindow : Window
  {
    /// <summary>
    /// Set through ShowTipWindow only. When null, the "don't show again" box is hidden.
    /// </summary>
    public Action DontShowAgainCheckedCallback { get; private set; }
    public Action BeforeCloseCallback { get; private set; }
    
    public FrameworkElement TargetElement { get; private set; } = null;
    public FrameworkElement ControlToFocus { get; private set; } = null;
    public bool DownDirection { get; private set; } = false;

    public TipWindow() {
      InitializeComponent();
      // The margin leaves room on the right and bottom for the shadow in this transparent,
      // borderless window.
      bdr.Effect = new DropShadowEffect() { Color = Colors.Black, Opacity = .12, ShadowDepth = 3.0, Direction = 345.0, RenderingBias = RenderingBias.Quality, BlurRadius = 10.0 };
      bdr.Margin = new Thickness(0.0, 0.0, 3.0, 3.0);
    }

    protected override void OnClosed(EventArgs e) {
      // The callback runs only if the box was checked at close, whether closed by OK, Enter or
      // losing focus.
      if(DontShowAgain) {
        DontShowAgainCheckedCallback?.Invoke();
      }
      base.OnClosed(e);
    }

    protected override void OnDeactivated(EventArgs e) {
      // Closing is posted at idle priority rather than done here, so deactivation can finish
      // first. Hiding first removes the tip at once, and activation goes back to the owner if it
      // has lost it. Owner must be set.
      Application.Current.Dispatcher.BeginInvoke(() => {
        Hide();
        if(!Owner.IsActive) {
          Owner.Activate();
          Owner.Focus();
        }
        Close();
      }, System.Windows.Threading.DispatcherPriority.ApplicationIdle);
      base.OnDeactivated(e);
    }

    protected override void OnPreviewKeyDown(KeyEventArgs e) {
      if(e.Key == Key.Enter) {
        Close();
        e.Handled = true;
      }
      // The tip closes on Enter and the key is marked handled, but the base OnPreviewKeyDown is still
      // called.
      base.OnPreviewKeyDown(e);
    }

    private void window_Loaded(object sender, RoutedEventArgs e) {
      SetAvailabilityOfControls();
    }

    private void btnOk_Click(object sender, RoutedEventArgs e) {
      Close();
    }

    private void SetAvailabilityOfControls() {
      WpfUtil.SetVisibility(DontShowAgainCheckedCallback != null, chkDontShowAgain);
      WpfUtil.SetVisibility(DownDirection, polDown);
      WpfUtil.SetVisibility(!DownDirection, polUp);
    }

    /// <summary>
    /// Отображает всплывающую подсказку над заданным элементом интерфейса.
    /// </summary>
    /// <param name="tip">Текст подсказки.</param>
    /// <param name="owner">Владелец всплывающей подсказки. Это окно должно быть родителем указанного элемента <paramref name="target"/> в дереве логической иерархии.</param>
    /// <param name="target">Элемент интерфейса, над которым показывается подсказка.</param>
    /// <param name="controlToFocus">Элемент управления, получающий фокус ввода после показа всплывающей подсказки</param>
    /// <param name="x">Смещение по левой границе окна подсказки, относительно указанного элемента <paramref name="target"/>.</param>
    /// <param name="y">Смещение по верхней границе окна подсказки, относительно указанного элемента <paramref name="target"/>.</param>
    /// <param name="dontShowAgainCheckedCallback">Обработчик, который вызывается, когда в подсказке выбирается опция "Больше не показываь подсказку".</param>
    public static void ShowTipWindow(string tip, Window owner, FrameworkElement target, FrameworkElement controlToFocus, double x, double y,
        Action dontShowAgainCheckedCallback, Action beforeCloseCallback, bool downDirection = false) {
      // PointToScreen gives device pixels; dividing by the owner's DPI scale turns them into the
      // units used by Left and Top. For example, 300 px at 150% scale gives 200, then x is added.
      var p = target.PointToScreen(new Point(0.0, 0.0));
      var dpi = VisualTreeHelper.GetDpi(owner);
      var w = new TipWindow() { Tip = tip, Owner = owner, DownDirection = downDirection,
        Left = p.X / dpi.DpiScaleX + x, Top = p.Y / dpi.DpiScaleY + y, DontShowAgainCheckedCallback = dontShowAgainCheckedCallback,
        BeforeCloseCallback = beforeCloseCallback, TargetElement = target, ControlToFocus = controlToFocus, ShowActivated = true };
      w.Show();
    }

    private string Tip { set { tbTip.Text = value; } }
    private bool DontShowAgain { get { return chkDontShowAgain.IsChecked.GetValueOrDefault(); } set { chkDontShowAgain.IsChecked = value; } }
  }
}
