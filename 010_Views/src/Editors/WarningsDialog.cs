using Morph.CSContracts.Util;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Editors
{
   /// <summary>
   /// Window to show a list of exception messages.
   /// </summary>
   internal sealed partial class WarningsDialog : Window
   {
      private List<string> _messages;

      public WarningsDialog()
      {
         InitializeComponent();

         Owner = Morph.Global.MainWindow;
         Icon = Morph.Global.Icon;

         this.Loaded += new System.Windows.RoutedEventHandler(this.Window_Loaded);
         this.SizeChanged += new System.Windows.SizeChangedEventHandler(this.Window_SizeChanged);
      }

      #region Properties

      public List<string> GetMessages()
      {
         return _messages;
      }

      public void SetMessages(List<string> value)
      {
         _messages = value;
      }

      #endregion

      #region Event handlers

      /// <summary>
      /// Window loaded event handler - hides the window menu box.
      /// </summary>
      private void Window_Loaded(object sender, RoutedEventArgs e)
      {
         // Messages are laid out on load, after SetMessages has been called by ShowMessages.
         WpfUtil.RemoveWindowMinimizeButton(this);
         FillGrid();
      }

      /// <summary>
      /// Window Size changed event handler - changes the maximum width of the messages depending on the size of the window.
      /// </summary>
      private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
      {
         UpdateMessageMaxWidth();
      }

      #endregion

      #region Methods

      /// <summary>
      /// Fills the internal grid with image icons and exception messages.
      /// </summary>
      private void FillGrid()
      {
         // Clearing first makes refilling idempotent: one auto-height row per message with an icon
         // in column 0 and text in column 1.
         messageGrid.RowDefinitions.Clear();
         messageGrid.Children.Clear();

         // Assumes messages were set; an empty list gives an empty grid.
         for (int i = 0; i <= GetMessages().Count - 1; ++i)
         {
            messageGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            WpfUtil.AddToGrid(
               new Image { Source = Morph.Global.WarningImageSource, Width = 16, Height = 16, Margin = new Thickness(5), VerticalAlignment = System.Windows.VerticalAlignment.Top },
               messageGrid, 0, i, 1, 1);

            WpfUtil.AddToGrid(
               new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(5), Text = GetMessages()[i], VerticalAlignment = System.Windows.VerticalAlignment.Top },
               messageGrid, 1, i, 1, 1);
         }

         UpdateMessageMaxWidth();
      }

      /// <summary>
      /// Calculates the maximum widths of the messages based on the ActualWidth of the grid.
      /// </summary>
      private void UpdateMessageMaxWidth()
      {
         foreach (var item in messageGrid.Children.OfType<TextBlock>())
         {
            // Leaves 40 units for the icon column, e.g. a 400 wide grid limits text to 360. Before
            // the first layout ActualWidth may be 0, giving a negative value, which SizeChanged
            // later replaces.
            item.MaxWidth = messageGrid.ActualWidth - 40;
         }
      }

      private void BtnCopyToClipboard_Click(object sender, RoutedEventArgs e)
      {
         System.Text.StringBuilder sb = new System.Text.StringBuilder();
         foreach (string message in GetMessages())
         {
            sb.AppendLine(message);
         }

         // Each message goes on its own line, ending with a newline.
         Morph.Util.ClipboardHelper.Copy(sb.ToString(), this);
      }

      private void BtnClose_Click(object sender, RoutedEventArgs e)
      {
         this.Close();
      }

      /// <summary>
      /// Static method to show a window with a list of message strings.
      /// </summary>
      /// <param name="aExceptionMessages">List of message strings</param>
      public static void ShowMessages(List<string> aExceptionMessages)
      {
         WarningsDialog window = new WarningsDialog();
         window.SetMessages(aExceptionMessages);
         window.ShowDialog();
      }
      #endregion
   }
}
