/*
 * Moves a WPF window's placement between the window and configuration objects, and converts
 * GridLength values to and from strings. The read methods clamp stored coordinates and sizes to
 * the virtual screen, so a window saved on a monitor that is gone still opens somewhere reachable.
 * The save methods copy the window's values back, truncated to integers. When both are restored,
 * size must be applied before location, because the location clamp uses the window's current Width
 * and Height.
 */
using Morph.CSContracts.Configuration;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using Size = Morph.CSContracts.Configuration.Size;

namespace Morph.Wpf.Common.Utils
{
    public static class ConfigurationUtil
    {
        public static void ReadWindowLocationAndSize(Window wnd, LocationAndSize locationAndSize)
        {
            // Size goes first so that the location clamp below works with the restored width and
            // height.
            ReadWindowSize(wnd, locationAndSize.Width, locationAndSize.Height);
            ReadWindowLocation(wnd, locationAndSize.Left, locationAndSize.Top);
        }

        public static void ReadWindowLocation(Window wnd, Location location)
        {
            ReadWindowLocation(wnd, location.Left, location.Top);
        }

        public static void ReadWindowSize(Window wnd, Size size)
        {
            ReadWindowSize(wnd, size.Width, size.Height);
        }
        
        /// <summary>
        /// If either coordinate is missing, the window is centred, on its owner when centerOwner is
        /// set and otherwise on the screen.
        /// </summary>
        public static void ReadWindowLocation(Window wnd, int? left, int? top, bool centerOwner = false)
        {
            if (!left.HasValue || !top.HasValue)
            {
                wnd.WindowStartupLocation = centerOwner ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
            }
            else
            {
                wnd.WindowStartupLocation = WindowStartupLocation.Manual;

                // A left edge past the virtual screen's width is moved so that the window ends at
                // that edge: with a 1920 width, a window 800 wide and left 2500, left becomes
                // 1120.
                if (left >= SystemParameters.VirtualScreenWidth)
                {
                    left = (int)(SystemParameters.VirtualScreenWidth - wnd.Width);
                }

                // A window lying wholly to the left of the virtual screen is moved to 0.
                if (left <= SystemParameters.VirtualScreenLeft - wnd.Width)
                {
                    left = 0;
                }

                wnd.Left = left.Value;

                if (top >= SystemParameters.VirtualScreenHeight)
                {
                    top = (int)(SystemParameters.VirtualScreenHeight - wnd.Height);
                }

                if(top <= SystemParameters.VirtualScreenTop - wnd.Height)
                {
                    top = 0;
                }

                wnd.Top = top.Value;
            }
        }

        /// <summary>
        /// A missing or oversized width or height is replaced by the virtual screen's extent: a
        /// width of 5000 on a 3840 virtual screen becomes 3840.
        /// </summary>
        public static void ReadWindowSize(Window wnd, int? width, int? height)
        {
            // 1. Width and Height
            if (!width.HasValue || width.Value > SystemParameters.VirtualScreenWidth)
            {
                width = (int)SystemParameters.VirtualScreenWidth;
            }
            // A zero or negative stored value leaves the window's current Width unchanged.
            if (width.Value > 0)
            {
                wnd.Width = width.Value;
            }
            if (!height.HasValue || height.Value > SystemParameters.VirtualScreenHeight)
            {
                height = (int)SystemParameters.VirtualScreenHeight;
            }
            if (height.Value > 0)
            {
                wnd.Height = height.Value;
            }

            // 2. Min Width and Min Height
            if (wnd.MinWidth > 0)
            {
                // Minimum sizes are capped at the primary work area, so the window is never forced
                // to be larger than the usable desktop.
                if (wnd.MinWidth > SystemParameters.WorkArea.Width)
                {
                    wnd.MinWidth = SystemParameters.WorkArea.Width;
                }
            }
            if (wnd.MinHeight > 0)
            {
                if (wnd.MinHeight > SystemParameters.WorkArea.Height)
                {
                    wnd.MinHeight = SystemParameters.WorkArea.Height;
                }
            }
        }

        /// <summary>
        /// Each cast truncates fractional device-independent pixels, so 100.7 is stored as 100.
        /// </summary>
        public static void SaveWindowLocationAndSize(Window wnd, LocationAndSize locationAndSize)
        {
            locationAndSize.Left = (int)wnd.Left;
            locationAndSize.Top = (int)wnd.Top;
            locationAndSize.Width = (int)wnd.Width;
            locationAndSize.Height = (int)wnd.Height;
        }

        public static void SaveWindowLocation(Window wnd, Location location)
        {
            location.Left = (int)wnd.Left;
            location.Top = (int)wnd.Top;
        }

        public static void SaveWindowSize(Window wnd, Size size)
        {
            size.Width = (int)wnd.Width;
            size.Height = (int)wnd.Height;
        }

        /// <summary>
        /// Returns null for blank text or for any text the converter rejects. Invariant culture
        /// means "1.5*" parses the same under every locale.
        /// </summary>
        public static GridLength? GridLengthFromString(string str)
        {
            if (string.IsNullOrWhiteSpace(str))
            {
                return null;
            }
            try
            {
                return (GridLength)new GridLengthConverter().ConvertFromString(null, CultureInfo.InvariantCulture, str);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// The action runs only when parsing succeeds, so bad text leaves the target's current
        /// value in place.
        /// </summary>
        public static void SetGridLengthFromString(string str, Action<GridLength> action)
        {
            GridLength? gridLength = GridLengthFromString(str);
            if (gridLength != null)
            {
                action((GridLength)gridLength);
            }
        }

        /// <summary>
        /// Uses the invariant culture so that the output parses again through GridLengthFromString.
        /// </summary>
        public static string GridLengthToString(GridLength gridLength)
        {
            return new GridLengthConverter().ConvertToString(null, System.Globalization.CultureInfo.InvariantCulture, gridLength);
        }
    }
}
