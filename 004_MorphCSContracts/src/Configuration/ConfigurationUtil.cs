using Morph.CSContracts.Configuration;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Morph.CSContracts.Configuration
{
    /// <summary>
    /// Static class with methods for processing the configuration.
    /// </summary>
    public static class ConfigurationUtil
    {
        /// <summary>
        /// Reads the main window size and location from the configuration.
        /// </summary>
        /// <param name="wnd">
        /// The window to set the size and position for.
        /// </param>
        /// <param name="locationAndSize">
        /// Location and size of the window.
        /// </param>
        public static void ReadWindowLocationAndSize(Window wnd, LocationAndSize locationAndSize)
        {
            // The size is applied first because the location clamping below reads wnd.Width and
            // wnd.Height, so it must see the restored size rather than the window's default.
            ReadWindowSize(wnd, locationAndSize.Width, locationAndSize.Height);
            ReadWindowLocation(wnd, locationAndSize.Left, locationAndSize.Top, false);
        }

        /// <summary>
        /// Reads the main window location from the configuration.
        /// </summary>
        /// <param name="wnd">
        /// The window to set the position for.
        /// </param>
        /// <param name="location">
        /// The left-top position of the window.
        /// </param>
        public static void ReadWindowLocation(Window wnd, Location location)
        {
            ReadWindowLocation(wnd, location.Left, location.Top, false);
        }

        /// <summary>
        /// Reads the main window location from the configuration.
        /// </summary>
        /// <param name="wnd">
        /// The window to set the position for.
        /// </param>
        /// <param name="left">
        /// Left offset.
        /// </param>
        /// <param name="top">
        /// Top offset.
        /// </param>
        /// <param name="centerOwner">
        /// Center the window when left and top values are not known.
        /// </param>
        public static void ReadWindowLocation(Window wnd, int? left, int? top, bool centerOwner = false)
        {
            if (left == null || top == null)
            {
                // With no saved position the window is centered, on its owner when centerOwner is
                // set and on the screen otherwise.
                wnd.WindowStartupLocation = !centerOwner ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner;
            }
            else
            {
                wnd.WindowStartupLocation = WindowStartupLocation.Manual;
                // A left edge at or past the virtual screen width would open the window off
                // screen, so it is pulled back until its right edge meets that width. For example,
                // with a width of 1920 and a window width of 800, left becomes 1120.
                if (left.Value >= SystemParameters.VirtualScreenWidth)
                {
                    left = (int)(SystemParameters.VirtualScreenWidth - wnd.Width);
                }

                // If the window would lie entirely left of the virtual screen, it is moved back to
                // 0.
                if (left <= SystemParameters.VirtualScreenLeft - wnd.Width)
                {
                    left = 0;
                }
                wnd.Left = left.Value;

                // This is the same clamping as for left, applied to the vertical axis. With a
                // height of 1080 and a window height of 600, top becomes 480.
                if (top.Value >= SystemParameters.VirtualScreenHeight)
                {
                    top = (int)(SystemParameters.VirtualScreenHeight - wnd.Height);
                }

                if (top <= SystemParameters.VirtualScreenTop - wnd.Height)
                {
                    top = 0;
                }
                wnd.Top = top.Value;
            }
        }

        /// <summary>
        /// Reads the main window size from the configuration.
        /// </summary>
        /// <param name="wnd">
        /// The window to set the size for.
        /// </param>
        /// <param name="width">
        /// Width of the window.
        /// </param>
        /// <param name="height">
        /// Height of the window.
        /// </param>
        public static void ReadWindowSize(Window wnd, int?width, int? height)
        {
            // A missing width, or one wider than the whole virtual screen, is replaced by the
            // virtual screen width.
            if (width == null || width.Value > SystemParameters.VirtualScreenWidth)
            {
                width = (int)SystemParameters.VirtualScreenWidth;
            }

            // Zero or a negative value leaves the window's current width unchanged.
            if (width.Value > 0)
            {
                wnd.Width = width.Value;
            }

            if (height == null || height.Value > SystemParameters.VirtualScreenHeight)
            {
                height = (int)SystemParameters.VirtualScreenHeight;
            }

            // Zero or a negative value leaves the window's current height unchanged.
            if (height.Value > 0)
            {
                wnd.Height = height.Value;
            }
        }

        /// <summary>
        /// Saves the current window size to the object.
        /// </summary>
        /// <param name="wnd">
        /// The window whose size to save.
        /// </param>
        /// <param name="locationAndSize">
        /// The object in which to save the size and position.
        /// </param>
        public static void SaveWindowLocationAndSize(Window wnd, LocationAndSize locationAndSize)
        {
            // The values are truncated to whole pixels, so fractional positions and sizes are not
            // kept exactly between save and restore.
            locationAndSize.Left = (int)wnd.Left;
            locationAndSize.Top = (int)wnd.Top;
            locationAndSize.Width = (int)wnd.Width;
            locationAndSize.Height = (int)wnd.Height;
        }

        /// <summary>
        /// Saves the current window location to the object.
        /// </summary>
        /// <param name="wnd">
        /// The window whose location to save.
        /// </param>
        /// <param name="location">
        /// The object in which to save the position.
        /// </param>
        public static void SaveWindowLocation(Window wnd, Location location)
        {
            location.Left = (int)wnd.Left;
            location.Top = (int)wnd.Top;
        }

        /// <summary>
        /// Creates <see cref="GridLength"/> from string.
        /// </summary>
        /// <param name="str">
        /// String to create <see cref="GridLength"/> object from.
        /// </param>
        /// <returns>
        /// <see cref="GridLength"/> object created from the string.
        /// </returns>
        public static GridLength? GridLengthFromString(string str)
        {
            try
            {
                // Null, empty or blank text yields null instead of reaching the converter. The
                // invariant culture keeps the stored text independent of the user's locale.
                return !string.IsNullOrWhiteSpace(str)
                    ? (GridLength?)new GridLengthConverter().ConvertFromString(null, CultureInfo.InvariantCulture, str)
                    : null;
            }
            catch
            {
                // Text the converter cannot parse also yields null, so a malformed setting is
                // treated the same as a missing one.
                return null;
            }
        }

        /// <summary>
        /// Sets <see cref="GridLength"/> created from string through the passed action.
        /// </summary>
        /// <param name="str">
        /// String to create <see cref="GridLength"/> object from.
        /// </param>
        /// <param name="action">
        /// Action that sets the value.
        /// </param>
        public static void SetGridLengthFromString(string str, Action<GridLength> action)
        {
            GridLength? gridLength = GridLengthFromString(str);
            // The action only runs when the text parsed, so the target keeps its current value
            // otherwise.
            if (gridLength != null)
            {
                action.Invoke(gridLength.Value);
            }
        }

        /// <summary>
        /// Converts <see cref="GridLength"/> to string.
        /// </summary>
        /// <param name="gridLength">
        /// <see cref="GridLength"/> to be converted to string.
        /// </param>
        /// <returns>
        /// <see cref="GridLength"/> converted to string.
        /// </returns>
        public static string GridLengthToString(GridLength gridLength)
        {
            // The invariant culture matches GridLengthFromString, so this output can be read back
            // by it. For example, a star length of 2 becomes "2*".
            return new GridLengthConverter().ConvertToString(null, CultureInfo.InvariantCulture, gridLength);
        }
    }
}
