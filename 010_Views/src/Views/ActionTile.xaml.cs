/*
 * A WPF tile button for one action. Hovering shows its action buttons and toolbar, and a help
 * flyout is shown according to the configured tooltip behavior. The menu button opens the tile's
 * context menu. IsContextMenuOpen is the state shared by the menu handlers and the mouse-leave
 * handlers: while it is true, leaving the tile keeps the action buttons visible, and menu_Closed
 * hides them once the menu ends and the pointer is outside. The toolbar style follows mouse enter,
 * down, up and leave in turn.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Morph;
using Morph.Controls;
using Morph.Wpf.Common.Utils;

namespace Views
{
  internal sealed partial class ActionTile : DragInitiatingButton
  {
    /// <summary>
    /// Returned by GetHelpTopic; while it is empty, HelpButton_Click opens no help.
    /// </summary>
    private string helpKeyword = string.Empty;

    /// <summary>
    /// Backing delegate for the menu notification, managed through SubscribeMenuRequested and
    /// UnsubscribeMenuRequested instead of event syntax.
    /// </summary>
    private System.EventHandler? menuRequested;

    /// <summary>
    /// Defaults to false and is true while a context menu is open, from right-click or from
    /// MenuButton.
    /// </summary>
    public static readonly DependencyProperty IsContextMenuOpenProperty = DependencyProperty.Register("IsContextMenuOpen", typeof(bool), typeof(ActionTile), new UIPropertyMetadata(false));

    public ActionTile()
    {
      InitializeComponent();

      // Hidden from the start; SetStatus changes only the text, not the visibility.
      StatusText.Visibility = Visibility.Collapsed;
    }

    public string GetHelpTopic()
    {
      return helpKeyword;
    }

    public void SetHelpTopic(string value)
    {
      helpKeyword = value;
    }

    protected override void OnContextMenuOpening(ContextMenuEventArgs e)
    {
      WpfUtil.SetVisibility(false, ActionButtons);
      IsContextMenuOpen = true;
      base.OnContextMenuOpening(e);
    }

    protected override void OnContextMenuClosing(ContextMenuEventArgs e)
    {
      IsContextMenuOpen = false;
      base.OnContextMenuClosing(e);
    }

    protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
    {
      Toolbar.ApplyNormalStyle();
      WpfUtil.SetVisibility(true, ActionButtons, Toolbar);

      // Only display tooltip help if the user has selected to have tooltips available
      if (Global.Configuration.WorkflowEditorConfiguration.GetToolTipBehavior() == HoverMode.StandardToolTips)
      {
        ExpandSideBarFlyout.Show((ActionInfo)Tag, this, null, ArrowPlacement.Left);
      }
      else
      {
        ExpandSideBarFlyout.Hide();
      }

      base.OnMouseEnter(e);
    }

    protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
    {
      Toolbar.ApplyReleasedStyle();

      // While a menu is open the buttons stay visible; menu_Closed hides them later if the pointer
      // has left by then.
      if (IsContextMenuOpen == false)
      {
        WpfUtil.SetVisibility(false, ActionButtons);
      }

      // With the left button still held, as when a drag leaves the tile, the toolbar stays
      // visible.
      if (e.LeftButton != MouseButtonState.Pressed)
      {
        WpfUtil.SetVisibility(false, Toolbar);
      }

      base.OnMouseLeave(e);
    }

    protected override void OnMouseDown(MouseButtonEventArgs e)
    {
      Toolbar.ApplyActiveStyle();
      base.OnMouseDown(e);
    }

    protected override void OnMouseUp(MouseButtonEventArgs e)
    {
      Toolbar.ResetStyle();
      base.OnMouseUp(e);
    }

    protected override void OnGiveFeedback(GiveFeedbackEventArgs e)
    {
      Mouse.SetCursor(Global.DraggingCursor);
      // Marking the event handled and skipping the base call keeps WPF from applying its default
      // drag cursors over Global.DraggingCursor.
      e.Handled = true;
    }

    private void Img_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      // A disabled tile dims both images to 0.3 opacity.
      IconImage.Opacity = IsEnabled ? 1 : 0.3;
      DisabledImage.Opacity = IconImage.Opacity;

      TitleText.Foreground = IsEnabled ? (Brush)FindResource("MorphBlueBrush") : (Brush)FindResource("BlackBrush");
      DescriptionText.Foreground = TitleText.Foreground;
    }

    private void HelpButton_Click(object sender, RoutedEventArgs e)
    {
      if (string.IsNullOrEmpty(GetHelpTopic()) == false)
      {
        ExpandSideBarFlyout.Hide();
        Global.OpenActionHelp(GetHelpTopic());
      }

      // Handled even when no topic is set, so the click never reaches the tile button itself.
      e.Handled = true;
    }

    private void Button_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
    {
      if (Global.Configuration.WorkflowEditorConfiguration.GetToolTipBehavior() == HoverMode.HoverHelpButton)
      {
        // In this mode the flyout is anchored at HelpButton after a delay; in standard mode
        // OnMouseEnter shows it instead.
        ExpandSideBarFlyout.ShowDelayedAsync((ActionInfo)Tag, this, HelpButton, ArrowPlacement.Left);
      }
    }

    private void MenuButton_Click(object sender, RoutedEventArgs e)
    {
      ContextMenu? menu = ContextMenu;
      if (menu != null)
      {
        // Set before the menu opens, so a mouse leave during the menu keeps the action buttons
        // visible.
        IsContextMenuOpen = true;
        menu.PlacementTarget = MenuButton;
        menu.Placement = PlacementMode.Bottom;
        // Subscribers are called after placement is set and before the menu opens, so they can
        // still change the menu.
        OnMenuRequested(e);
        // Attached on each opening and removed again in menu_Closed, so one opening runs the
        // handler once.
        menu.Closed += menu_Closed;
        menu.IsOpen = true;
      }
      e.Handled = true;
    }

    private void menu_Closed(object sender, RoutedEventArgs e)
    {
      IsContextMenuOpen = false;
      if (IsMouseOver == false)
      {
        WpfUtil.SetVisibility(false, ActionButtons);
      }

      ContextMenu!.Closed -= menu_Closed;
    }

    private void ActionTile_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
    {
      RaiseDragMoved(e);
    }

    public void ResetCursor()
    {
      Toolbar.ApplyGrayIcon();
      // Clears the application-wide cursor override.
      Mouse.OverrideCursor = null;
    }

    public ImageSource Image
    {
      get => IconImage.Source;
      set => IconImage.Source = value;
    }

    public string Title
    {
      get => TitleText.Text;
      set => TitleText.Text = value;
    }

    public string Description
    {
      get => DescriptionText.Text;
      set => DescriptionText.Text = value;
    }

    public void SetStatus(string value)
    {
      StatusText.Text = value;
    }

    public bool GetDescriptionVisible()
    {
      return DescriptionText.Visibility == Visibility.Visible;
    }

    public void SetDescriptionVisible(bool value)
    {
      WpfUtil.SetVisibility(value, DescriptionText);
      // The bottom margin is 5 only when the description is hidden, keeping the title spaced from
      // the tile edge.
      TextPanel.Margin = value ? new Thickness(10, 5, 0, 0) : new Thickness(10, 5, 0, 5);
    }

    public bool GetDisabledImageVisible()
    {
      return DisabledImage.Visibility == Visibility.Visible;
    }

    public void SetDisabledImageVisible(bool value)
    {
      WpfUtil.SetVisibility(value, DisabledImage);
    }

    public bool GetHoverImageVisible()
    {
      return HoverImage.Visibility == Visibility.Visible;
    }

    public void SetHoverImageVisible(bool value)
    {
      WpfUtil.SetVisibility(value, HoverImage);
    }

    public bool IsContextMenuOpen
    {
      get { return (bool)GetValue(IsContextMenuOpenProperty); }
      set { SetValue(IsContextMenuOpenProperty, value); }
    }

    public void SubscribeMenuRequested(System.EventHandler handler)
    {
      menuRequested += handler;
    }

    public void UnsubscribeMenuRequested(System.EventHandler handler)
    {
      menuRequested -= handler;
    }

    protected void OnMenuRequested(System.EventArgs e)
    {
      menuRequested?.Invoke(this, e);
    }
  }
}
