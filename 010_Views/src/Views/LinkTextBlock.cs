/*
 * Hosts a single hyperlink, whose one run shows the text, and adds click, key and drag
 * notifications on top of it. The LinkText dependency property writes each new value into the run
 * through its change callback. Clicking the link and pressing Space on it both raise Clicked.
 * Other keys go to the handlers added with AddKeyDown. A left press records a start point and any
 * release clears it. Moving with the button held past a 20 by 20 threshold raises MouseMoved once
 * and clears the start point, so a press yields at most one drag notification.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using Hyperlink = System.Windows.Documents.Hyperlink;
using MouseEventHandler = System.Windows.Input.MouseEventHandler;

namespace Views;

/// <summary>
/// Text block which exposes further events and allows to drag a link.
/// </summary>
internal sealed class LinkTextBlock : EllipsisTextBlock
{
   /// <summary>
   /// The default is null and two-way binding is on by default. Every change runs
   /// OnLinkTextChanged, which copies the value into the run, but SetText writes only the run and
   /// leaves this property as it was.
   /// </summary>
   public static readonly DependencyProperty LinkTextProperty = DependencyProperty.Register(
      ResourceStrings.ResolveString(548577267), typeof(string), typeof(LinkTextBlock),
      new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnLinkTextChanged));

   private readonly Hyperlink link;
   private readonly Run linkRun;
   /// <summary>
   /// Set on each left press and cleared on release or once a drag is reported; null means no drag
   /// can be reported.
   /// </summary>
   private Point? dragStart;

   /// <summary>
   /// These are private events, so outside code attaches only through the Add and Remove methods
   /// below.
   /// </summary>
   private event MouseEventHandler MouseMovedHandlers;
   private event KeyEventHandler KeyDownHandlers;

   public event RoutedEventHandler Clicked;

   /// <summary>
   /// The Clicked event under the name most pages wire (Click=).
   /// </summary>
   public event RoutedEventHandler Click
   {
      add => Clicked += value;
      remove => Clicked -= value;
   }

   public LinkTextBlock()
   {
      Padding = new Thickness(0);
      link = new Hyperlink();
      link.Click += OnLinkClick;
      link.KeyDown += OnLinkKeyDown;
      link.PreviewMouseDown += OnLinkPreviewMouseDown;
      link.PreviewMouseUp += OnLinkPreviewMouseUp;
      // The handler fires only while the left button is held and a start point exists. Clearing
      // dragStart before raising means later moves in the same press raise nothing.
      link.PreviewMouseMove += (sender, e) =>
      {
         if (e.LeftButton == MouseButtonState.Pressed && dragStart.HasValue &&
             WpfHelpers.IsDragBeyondThreshold(dragStart.Value, e.GetPosition(this), 20, 20))
         {
            dragStart = null;
            RaiseMouseMoved(e);
         }
      };
      linkRun = new Run();
      link.Inlines.Add(linkRun);
      Inlines.Add(link);
   }

   public void FocusLink()
   {
      link.Focus();
   }

   public Style LinkStyle
   {
      get { return link.Style; }
      set { link.Style = value; }
   }

   public string LinkText
   {
      get { return (string)GetValue(LinkTextProperty); }
      set { SetValue(LinkTextProperty, value); }
   }

   public void AddMouseMoved(MouseEventHandler handler)
   {
      MouseMovedHandlers += handler;
   }

   public void RemoveMouseMoved(MouseEventHandler handler)
   {
      MouseMovedHandlers -= handler;
   }

   public void AddKeyDown(KeyEventHandler handler)
   {
      KeyDownHandlers += handler;
   }

   public void RemoveKeyDown(KeyEventHandler handler)
   {
      KeyDownHandlers -= handler;
   }

   public void SetText(string text)
   {
      linkRun.Text = text;
   }

   public string GetText()
   {
      return linkRun.Text;
   }

   protected void RaiseMouseMoved(MouseEventArgs e)
   {
      MouseMovedHandlers?.Invoke(this, e);
   }

   protected void OnClicked(RoutedEventArgs e)
   {
      Clicked?.Invoke(this, e);
   }

   /// <summary>
   /// Space acts as a click: it raises Clicked, marks the key handled and returns, so the KeyDown
   /// handlers never see it. Every other key is passed to those handlers.
   /// </summary>
   protected void OnAltKeyDown(KeyEventArgs e)
   {
      if (e.Key == Key.Space)
      {
         OnClicked(e);
         e.Handled = true;
         return;
      }

      KeyDownHandlers?.Invoke(this, e);
   }

   /// <summary>
   /// The cast holds because the property is registered with this type as its owner. A null new
   /// value sets the run text to null.
   /// </summary>
   private static void OnLinkTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
   {
      ((LinkTextBlock)d).SetText((string)e.NewValue);
   }

   private void OnLinkPreviewMouseDown(object sender, MouseButtonEventArgs e)
   {
      if (e.LeftButton == MouseButtonState.Pressed)
      {
         dragStart = e.GetPosition(link);
      }
   }

   /// <summary>
   /// Any button release clears the start point, so a later move without a fresh left press raises
   /// no drag.
   /// </summary>
   private void OnLinkPreviewMouseUp(object sender, MouseButtonEventArgs e)
   {
      dragStart = null;
   }

   private void OnLinkClick(object sender, RoutedEventArgs e)
   {
      OnClicked(e);
   }

   private void OnLinkKeyDown(object sender, KeyEventArgs e)
   {
      OnAltKeyDown(e);
   }
}
