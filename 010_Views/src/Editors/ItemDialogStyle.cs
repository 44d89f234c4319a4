/*
 * Configures an ActionTypeDisplay with an image and a bordered, padded content area. Both the
 * image and the brushes are found through localized resource keys.
 */
using System.Windows.Media;
using Morph.CSContracts.Util;

namespace Editors
{
  internal sealed class ItemDialogStyle : ActionTypeDisplay
  {
    /// <summary>CTOR</summary>
    public ItemDialogStyle()
    {
      Image = ImageLoader.GetImageSource(LocalizedStrings.GetString(977438247));
      // FindResource throws if the key is missing.
      contentBorder.Background = (Brush)this.FindResource(LocalizedStrings.GetString(977433596));
      contentBorder.BorderBrush = (Brush)this.FindResource(LocalizedStrings.GetString(977433562));
      contentBorder.BorderThickness = new System.Windows.Thickness(1.0);
      contentBorder.Padding = new System.Windows.Thickness(5.0);
    }
  }
}
