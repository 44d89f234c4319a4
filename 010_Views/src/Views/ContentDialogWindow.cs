/*
 * Hosts one DialogContent in a modal, resizable window. ShowContentDialog creates the window,
 * SetContent sizes it from the content's preferred size and places it in RootGrid, and closing
 * first asks the content to validate, so the window closes only once validation passes and then
 * reports true.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using Morph.CSContracts.Util;

namespace Views
{
  internal sealed partial class ContentDialogWindow : BaseDialogWindow
  {
    private DialogContent content;

    public ContentDialogWindow()
    {
      InitializeComponent();
      Loaded += 
        new RoutedEventHandler(OnLoaded);
    }
    protected override void OnInitialized(EventArgs e)
    {
      base.OnInitialized(e);
      SizeToContent = SizeToContent.Manual;
      ResizeMode = ResizeMode.CanResizeWithGrip;
      Icon = AppServices.GetApplicationIcon();
    }
    protected override void OnClosing(CancelEventArgs e)
    {
      // SetContent must have run before any close, because CanClose calls the content directly; a
      // false result from ValidateBeforeClose keeps the window open.
      e.Cancel = !CanClose();
      if (!e.Cancel)
      {
        DialogResult = true;
      }
    }
    protected override void OnClosed(EventArgs e)
    {
      // Removing the content from RootGrid detaches it from this window once the window has
      // closed.
      RootGrid.Children.Remove(content);
      base.OnClosed(e);
    }
    void OnLoaded(Object sender, EventArgs e)
    {
      WpfUtil.RemoveWindowMinimizeButton(this);
      WpfUtil.RemoveWindowMaximizeButton(this);
    }
    public DialogContent GetContent()
    {
      return content;
    }
    public void SetContent(DialogContent value)
    {
      content = value;
      Width = content.GetPreferredSize().Width;
      Height = content.GetPreferredSize().Height;
      // The minimum size equals the preferred size and MaxHeight is pinned to it, so the grip can
      // only widen the window and the height stays fixed.
      MinWidth = Width;
      MinHeight = Height;
      MaxHeight = Height;
      content.Margin = new Thickness(10);
      content.HorizontalAlignment = HorizontalAlignment.Stretch;
      content.VerticalAlignment = VerticalAlignment.Stretch;
      WpfUtil.AddToGrid(content, RootGrid, 0, 0, 1, 1);
      content.OnDialogAttached();
    }
    bool CanClose()
    {
      if (!GetContent().ValidateBeforeClose())
        return false;

      return true;
    }
    public static bool ShowContentDialog(DialogContent content, String title)
    {
      ContentDialogWindow window =
        new ContentDialogWindow();
      window.SetContent(content);
      if (title != null)
      {
        window.Title = title;
      }
      // OnClosing sets DialogResult to true whenever a close goes ahead, so a window that closes
      // normally returns true here.
      return window.ShowDialog().Value;
    }
  }
}
