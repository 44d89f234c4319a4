/*
 * Shows one location as an icon, a bold-capable name line and a path line, or shows a placeholder
 * text in place of a location.
 */
using Morph.DataDrivers.FileManager;
using Morph.DataDrivers.FileManager.Locations;
using Morph.Wpf.Common.Utils;
using System.Windows;
using System.Windows.Controls;

namespace Views
{
    /// <summary>
    /// Custom <see cref="UserControl"/> for representing a bound individual <see cref="ILocation"/> within the UI.
    /// </summary>
    internal sealed partial class LocationItemView : UserControl
    {
        public LocationItemView()
        {
            InitializeComponent();
        }

        #region Public Methods
        public void ShowLocation(ILocation location)
        {
            LocationIcon.Source = ActionIcons.GetLocationIcon(location.LocationType);
            LocationName.Text = location.DisplayName;
            LocationPath.Text = location.DisplayPath;
        }

        /// <summary>
        /// Uses the icon for the default LocationType, normal font weight and a hidden path.
        /// ShowLocation does not restore the weight or the path visibility changed here.
        /// </summary>
        public void ShowPlaceholder(string text)
        {
            LocationIcon.Source = ActionIcons.GetLocationIcon(default(LocationType));
            LocationName.Text = text;
            LocationName.FontWeight = FontWeights.Normal;
            WpfUtil.SetVisibility(false, LocationPath);
        }
        #endregion
    }
}
