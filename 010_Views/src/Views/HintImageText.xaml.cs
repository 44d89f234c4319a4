/*
 * Shows a title, an icon, an action button and a secondary panel, and raises one Clicked event.
 * Both the button and the panel raise that same event, so a handler cannot tell which was clicked.
 */
namespace Views
{
   using System;
   using System.Windows;
   using System.Windows.Controls;
   using System.Windows.Media;

   using Morph.CSContracts;
   using Morph.CSContracts.Localization;
   using Morph.FileBrowser;

   /// <summary>
   /// Interaction logic for HintImageText.xaml
   /// </summary>
   internal sealed partial class ImageTitleControl : UserControl
   {
      /// <summary>
      /// Raised with EventArgs.Empty, and the sender is always this control, never the clicked
      /// element.
      /// </summary>
      public event EventHandler Clicked;

      public ImageTitleControl()
      {
         this.InitializeComponent();
      }

      private void ActionButton_Click(object sender, RoutedEventArgs e)
      {
         this.OnClicked(EventArgs.Empty);
      }

      private void SecondaryPanel_Click(object sender, RoutedEventArgs e)
      {
         this.OnClicked(EventArgs.Empty);
      }

      public string Title
      {
         get => this.titleTextBox.Text;

         set => this.titleTextBox.Text = value;
      }

      public ImageSource GetIcon() => this.iconImage.Source;

      public void SetIcon(ImageSource value)
      {
         this.iconImage.Source = value;
      }

      /// <summary>
      /// Only Visible counts, so Hidden and Collapsed both read as false.
      /// </summary>
      public bool GetActionButtonVisible() => this.actionButton.Visibility == Visibility.Visible;

      public void SetActionButtonVisible(bool value)
      {
         Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(value, this.actionButton);
      }

      public bool GetSecondaryPanelVisible() => this.secondaryPanel.Visibility == Visibility.Visible;

      public void SetSecondaryPanelVisible(bool value)
      {
         Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(value, this.secondaryPanel);
      }

      protected void OnClicked(EventArgs e)
      {
         // With no subscribers, nothing happens.
         this.Clicked?.Invoke(this, e);
      }
   }
}
