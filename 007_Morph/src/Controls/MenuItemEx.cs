/*
 * Extends a menu item so its icon can be given as an image source and shows dimmed while the item
 * is disabled, and so its header can be set with access-key markers removed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Morph.Wpf.Common.Utils;

namespace Morph.Controls
{
  internal class MenuItemEx : MenuItem
  {
    #region CTOR

    public MenuItemEx()
    {
      IsEnabledChanged += menuItem_IsEnabledChanged;
    }

    #endregion

    #region PUBLIC

    public ImageSource IconSource
    {
      // Both this getter and the enabled handler cast Icon to Image, so an Icon set to any other
      // object makes them throw.
      get => Icon == null ? null : ((Image) Icon).Source;
      set
      {
        if (value != null)
          Icon = new Image {Source = value, Width = value.Width, Height = value.Height};
        else
          Icon = null;
      }
    }

    #endregion

    #region PRIVATE

    private void menuItem_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      if (Icon != null)
        ((Image) Icon).Opacity = IsEnabled ? 1.0 : 0.3;
    }

    public void SetHeader(string header, bool useMnemonic = true)
    {
      if (!useMnemonic)
        Header = WpfUtil.RemoveMnemonic(header);
      else
        Header = header;
    }

    #endregion
  }
}
