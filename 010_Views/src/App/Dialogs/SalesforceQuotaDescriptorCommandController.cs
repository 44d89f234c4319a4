/*
 * Panel that shows the Silk_comments image inside a one-pixel border with five-pixel padding,
 * coloured by the success-button background and border brush resources.
 */
namespace App.Dialogs
{
  using Morph.CSContracts.Util;

  internal sealed class
    SalesforceQuotaDescriptorCommandController
    : ImageTextPanel
  {
    public
      SalesforceQuotaDescriptorCommandController()
    {
      Image =
        ResourceKeys.GetImage(
        Morph.Resources.Silk_comments);

      // FindResource throws when the key is not found in this element's resource lookup.
      border.Background =
        (System.Windows.Media.Brush)
        FindResource(
        WpfUtil.ResourceKey_SuccessButtonBackground);

      border.BorderBrush =
        (System.Windows.Media.Brush)
        FindResource(
        WpfUtil.ResourceKey_SuccessButtonBorderBrush);

      border.BorderThickness =
        new System.Windows.Thickness(
        1);

      border.Padding =
        new System.Windows.Thickness(
        5);
    }
  }
}
