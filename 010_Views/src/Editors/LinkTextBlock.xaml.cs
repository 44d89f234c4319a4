/*
 * Shows a list of clickable links, or an input box when there are no links, and reports which link
 * was clicked. SetItems decides which of the two is visible. A click passes from
 * Hyperlink_RequestNavigate through PerformCommand to OnItemSelected, which raises ItemSelected
 * with the link's Tag, or its text when Tag is null.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using Morph.Controls;
using Morph.CSContracts;
using Morph.CSContracts.Util;

namespace Editors
{
   /// <summary>
   ///   Interaction logic for LinkTextBlock.xaml
   /// </summary>
   internal sealed partial class HyperlinkSelector : UserControl
   {
      #region Event

      /// <summary>
      ///   指令。
      /// </summary>
      public event ObjectEventHandler ItemSelected;

      #endregion

      #region Constructor

      /// <summary>
      ///   Initializes a new instance of the <see cref="HyperlinkSelector" /> class.
      /// </summary>
      public HyperlinkSelector()
      {
         InitializeComponent();
      }

      #endregion

      #region Public

      /// <summary>
      ///   设置链接项。
      /// </summary>
      /// <param name="e">The e.</param>
      public void SetItems(IEnumerable<HyperlinkSelectorItem> e)
      {
         // A null sequence counts as empty, so ClearItems passing null hides the list.
         var b = !CollectionUtil.IsEnumerableNullOrEmpty(e);
         WpfUtil.SetVisibility(b, itemsControl);
         // The input box appears only when there are no items and it already holds text, so an
         // empty box with no items leaves both hidden.
         WpfUtil.SetVisibility(!b && !string.IsNullOrEmpty(GetInputText()), inputBox);
         itemsControl.ItemsSource = e;
      }

      /// <summary>
      ///   清空链接内容。
      /// </summary>
      public void ClearItems()
      {
         SetItems(null);
      }

      private void Hyperlink_RequestNavigate(object sender, RoutedEventArgs e)
      {
         PerformCommand(sender);
      }

      private void PerformCommand(object sender)
      {
         // The cast expects a HyperlinkTextBlock sender; any other sender throws
         // InvalidCastException.
         var link = (HyperlinkTextBlock) sender;
         var tag = link.Tag;
         // Tag takes priority; LinkText becomes the payload only when Tag is null.
         OnItemSelected(new ObjectEventArgs(tag ?? link.LinkText));
      }

      #region Text

      /// <summary>
      ///   获取 Text。
      /// </summary>
      public string GetInputText()
      {
         return inputBox.Text;
      }

      /// <summary>
      ///   设置 Text。
      /// </summary>
      public void SetInputText(string value)
      {
         inputBox.Text = value;
      }

      #endregion

      #endregion

      #region OnItemSelected

      /// <summary>
      ///   指令。
      /// </summary>
      protected void OnItemSelected(ObjectEventArgs e)
      {
         // With no subscribers nothing is raised.
         ItemSelected?.Invoke(this, e);
      }

      #endregion
   }
}
