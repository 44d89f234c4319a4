/*
 * Shows one file location as an icon, a name and a path, or shows a placeholder line instead.
 * ShowLocation fills all three from an ILocation. ShowPlaceholder uses the local-location icon,
 * sets the text in normal weight and hides the path.
 */
using System.Windows;
using Morph.DataDrivers.FileManager.Locations;

namespace Morph.Interop
{
    internal sealed partial class LocationItemView
    {
        public LocationItemView()
        {
            this.InitializeComponent();
        }

        #region Initialize

        public void ShowLocation(ILocation location)
        {
            this.imageIcon.Source = ActionIcons.GetLocationIcon(location.LocationType);
            this.nameTextBlock.Text = location.DisplayName;
            this.PathText.Text = location.DisplayPath;
        }

        public void ShowPlaceholder(string text)
        {
            // The Local icon is used whatever the placeholder text is.
            this.imageIcon.Source = ActionIcons.GetLocationIcon(Morph.DataDrivers.FileManager.LocationType.Local);
            this.nameTextBlock.Text = text;
            this.nameTextBlock.FontWeight = System.Windows.FontWeights.Normal;
            Morph.Wpf.Common.Utils.WpfUtil.SetVisibility(false, this.PathText);
        }

        #endregion Initialize
    }
}
